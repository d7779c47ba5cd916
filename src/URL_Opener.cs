/*
 * Opens the configured url with the platform's default handler when openURL is called.
 */
using UnityEngine;

public class URL_Opener : MonoBehaviour
{
    public string url;

    public void openURL()
    {
        Application.OpenURL(url);
    }
}
