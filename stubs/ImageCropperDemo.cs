// Stand-in for the crop screen plug-in: Crop() sets texCropped, a frame later, to a new texture that
// holds tex2Crop's pixels, as when the user accepts the selection that the screen opens with.
using System.Collections;
using UnityEngine;

public class ImageCropperDemo : MonoBehaviour
{
    public Texture2D tex2Crop;
    public Texture2D texCropped;

    public void Crop() => StartCoroutine(CropRoutine());

    private IEnumerator CropRoutine()
    {
        yield return null;
        var cropped = new Texture2D(tex2Crop.width, tex2Crop.height);
        cropped.SetPixels(0, 0, tex2Crop.width, tex2Crop.height, tex2Crop.GetPixels());
        cropped.Apply();
        texCropped = cropped;
    }
}
