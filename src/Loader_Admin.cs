/*
 * Keeps cached event data in PlayerPrefs current. On start it sends the stored version, or 0 when
 * nothing is cached, and the server's reply decides whether the cache is replaced.
 */
using UnityEngine;
using UnityEngine.UI;

using PelveTro.API;

public class Loader_Admin : MonoBehaviour
{
    public Image testImage;

    /// <summary>
    /// When set, all PlayerPrefs are wiped first, which forces a full download.
    /// </summary>
    public bool ResetData;

    // Start is called before the first frame update
    void Start()
    {
        if (ResetData)
        {
            PlayerPrefs.DeleteAll();
        }

        retrieveInfo();
    }
    public void retrieveInfo()
    {
        bool infoExists = playerPrefsJson.checkPlayerPrefs("eventInfo");
        if (infoExists)
        {
            getMenu((int)playerPrefsJson.getInfo("eventInfo").infoData_Json["version"]);
        }
        else
        {
            getMenu(0);
        }
        
    }

    public void getMenu(int version)
    {
        WWWForm _sendFields = new WWWForm();

        _sendFields.AddField("version", version);

        StartCoroutine(Sender.getJsonRoutine(getMenuCallback, Enviroment.param_getMenu, _sendFields, false));
    }

    public void getMenuCallback(string jsonCallback)
    {
        // A reply of exactly "true" means the cached version is current; any other reply is stored
        // whole as the new eventInfo JSON.
        if (jsonCallback == "true")
        {
            if (Sender.DebugMode)
            {
                Debug.Log("Up to date.");
            }
        }
        else
        {
            if (Sender.DebugMode)
            {
                Debug.Log("New version found! Updating database...");
            }

            playerPrefsJson.savePlayerPrefs("eventInfo", jsonCallback);
        }
    }
}
