/*
 * Empties every listed input field each time the object is enabled, so forms reopen blank.
 */
using System.Collections.Generic;
using UnityEngine;

using TMPro;

public class Fields_Clearers : MonoBehaviour
{
    public List<TMP_InputField> TextsToClear = new List<TMP_InputField>();
    private void OnEnable()
    {
        foreach(TMP_InputField field in TextsToClear)
        {
            field.text = string.Empty;
        }
    }
}
