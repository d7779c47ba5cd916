/*
 * Fills one chat bubble with the sender's name, the date and the message body.
 */
using UnityEngine;

using TMPro;

using System;

public class ChatMessage_Content : MonoBehaviour
{
    public TextMeshProUGUI Name_Text;

    public TextMeshProUGUI Date_Text;

    public TextMeshProUGUI MessageBody_Text;

    public void populateMessage(string recievedName, string recievedDate, string recievedMessageBody)
    {
        Name_Text.text = recievedName;
        Date_Text.text = recievedDate;
        // The raw date string is shown first and stays if parsing fails; otherwise it is read as
        // UTC, converted to the device's local time and shown as day/month with 24-hour time.
        try
        {
            DateTime dt = DateTime.SpecifyKind(DateTime.Parse(recievedDate), DateTimeKind.Utc);
            DateTime dt2 = dt.ToLocalTime();
            string result = dt2.ToString("dd/MM - HH:mm");
            Date_Text.text = result;
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
        MessageBody_Text.text = recievedMessageBody;
    }
}
