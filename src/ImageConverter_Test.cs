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
        byte[] _txtBytes = tex.EncodeToJPG();

        string T = Convert.ToBase64String(_txtBytes);

        if (Sender.DebugMode)
        {
            Debug.Log("\n" + T + "\n");
        }

        string path = Application.dataPath + "/voting-results.txt";

        StreamWriter writer = new StreamWriter(path, true);

        writer.WriteLine(T);

        writer.Close();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
