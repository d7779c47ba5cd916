using System;
using UnityEngine;
using System.IO;

using PelveTro.API;

using UnityEngine.UI;

public class ImageConverter_Test : MonoBehaviour
{
    public Texture2D tex;
    
    // Start is called before the first frame update
    void Start()
    {
        byte[] _jpgBytes = tex.EncodeToJPG();

        string base64 = Convert.ToBase64String(_jpgBytes);

        if (Sender.DebugMode)
        {
            Debug.Log("\n" + base64 + "\n");
        }

        string path = Application.dataPath + "/voting-results.txt";

        // Append mode is on, so each run adds another base64 line to the file in the data folder.
        StreamWriter writer = new StreamWriter(path, true);

        writer.WriteLine(base64);

        writer.Close();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
