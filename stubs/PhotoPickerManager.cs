// Stand-in for the device's photo gallery plug-in: GetPhoto loads the file chosen last (the start's
// `pick` command sets PhotoPickerManager.file) and calls back with its name and its picture.
using System;
using System.IO;
using UnityEngine;

public class PhotoPickerManager : MonoBehaviour
{
    /// <summary>The photo that the user chose in the gallery; null when none was.</summary>
    public static string file;

    public void GetPhoto(Action<string, Texture2D> callback)
    {
        if (file == null)
            return;
        var tex = new Texture2D(8, 8);
        tex.LoadImage(File.ReadAllBytes(file));
        callback(Path.GetFileName(file), tex);
    }
}
