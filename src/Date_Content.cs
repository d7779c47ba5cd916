/*
 * Holds a single date string on a UI object for other scripts.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class Date_Content : MonoBehaviour
{
    public string date;
}
