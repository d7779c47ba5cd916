/*
 * Lets the user send a message once the server reports that messages are open. Each time the panel
 * is enabled it hides both state panels and asks the server for availability. The callback shows
 * the available or unavailable panel and hides any earlier sent or error notice. SendMessage posts
 * the user id and the typed text, and a reply containing true shows the sent notice and clears the
 * field.
 */
using System;

using TMPro;
using UnityEngine;

public class Questions_Manager : MonoBehaviour
{	
    public GameObject UnavaliablePanel;
    public GameObject AvaliablePanel;
    public GameObject messageSentPanel;
    public GameObject messageErrorPanel;

	public User_Info user_info;

	public TMP_InputField message;

    private void Awake() 
    {
        user_info = FindObjectOfType<User_Info>();
    }

    void OnEnable ()
    {
        // Both panels stay hidden until the availability reply arrives, so an earlier state is
        // never shown.
        UnavaliablePanel.SetActive(false);
        AvaliablePanel.SetActive(false);
        GetAvaliability();
    }

    public void GetAvaliability ()
    {
        WWWForm form = new WWWForm();
        StartCoroutine(PelveTro.API.Sender.getJsonRoutine(GetAvaliabilityCallback, PelveTro.API.Enviroment.param_messagesIsActive, form, false));
    }

    public void GetAvaliabilityCallback (string jsonCallback)
    {
        // A substring check, so any reply containing true opens the message panel.
        if(jsonCallback.Contains("true"))
        {
            UnavaliablePanel.SetActive(false);
            AvaliablePanel.SetActive(true);
           
        }
        else 
        {
            AvaliablePanel.SetActive(false);
            UnavaliablePanel.SetActive(true);
        }
        messageSentPanel.SetActive(false);
        messageErrorPanel.SetActive(false);
    }

     //-------------------------------------------//
    public void SendMessage ()
    {
        WWWForm form = new WWWForm();
        form.AddField("idUserSender",user_info.Id);
        form.AddField("message",message.text);
        StartCoroutine(PelveTro.API.Sender.getJsonRoutine(SendMessageCallBack, PelveTro.API.Enviroment.param_messagesAddPresentationMessage, form, false));
    }

    public void SendMessageCallBack (string jsonCallback)
    {
        if(jsonCallback.Contains("true"))
        {
            UnavaliablePanel.SetActive(false);
            AvaliablePanel.SetActive(true);
            messageSentPanel.SetActive(true);
            messageErrorPanel.SetActive(false);
            // The field is cleared only on success, so after a failure the text can be sent again.
            message.text = string.Empty;
        }
        else 
        {
            messageSentPanel.SetActive(false);
            messageErrorPanel.SetActive(true);
        }
    }

   
}
