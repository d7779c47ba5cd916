/*
 * Holds the time and title text fields of one schedule row, for other code to fill in.
 */
using UnityEngine;
using TMPro;

public class Schedule_Content : MonoBehaviour
{
    public TextMeshProUGUI Time;
    public TextMeshProUGUI Title;
}
