/*
 * Drives login across three panels: look up the user by the text in the first field, then either
 * register a password or enter an existing one. Each step posts a form through Sender and handles
 * the reply in its callback. A successful lookup stores the user in User_Info, whose Id the later
 * steps send. Success in either of the last two steps logs the user in and switches to the Home
 * panel.
 */
using UnityEngine;

using TMPro;

using PelveTro.API;

public class Login_Manager : MonoBehaviour
{
    public TMP_InputField findUser_Inputfield;

    public TMP_InputField registerPassword_Inputfield;
    public TMP_InputField confirmRegisterPassword_Inputfield;

    public TMP_InputField authUser_Inputfield;


    public GameObject findUser_Error;
    public GameObject registerPassword_Error;
    public GameObject authUser_Error;

    public GameObject findUser_Panel;
    public GameObject registerPassword_Panel;
    public GameObject authUser_Panel;

    private User_Info user_info;

    private void Awake()
    {
        user_info = FindObjectOfType<User_Info>();
    }

    /// <summary>
    /// Each enable restarts the flow at the lookup panel.
    /// </summary>
    private void OnEnable()
    {
        findUser_Panel.SetActive(true);
        authUser_Panel.SetActive(false);
        registerPassword_Panel.SetActive(false);
    }

    public void FindUser()
    {
        WWWForm _sendFields = new WWWForm();
        _sendFields.AddField("cpf", findUser_Inputfield.text);

        StartCoroutine(Sender.getJsonRoutine(FindUserCallback,Enviroment.param_userGet, _sendFields, false));
    }

    public void FindUserCallback(string jsonCallback)
    {
        if (Sender.DebugMode)
        {
            Debug.Log(jsonCallback);
        }
        if (jsonCallback.Contains("User not found."))
        {
            findUser_Error.SetActive(true);
        }
        else
        {
            // saveUserInfo returning false counts as a failed lookup; on success, HasPwd picks
            // between the password entry panel and the password creation panel.
            if (user_info.saveUserInfo(jsonCallback))
            {
                findUser_Error.SetActive(false);

                findUser_Panel.SetActive(false);
                if (user_info.HasPwd)
                {
                    authUser_Panel.SetActive(true);
                }
                else
                {
                    registerPassword_Panel.SetActive(true);
                }
            }
            else
            {
                findUser_Error.SetActive(true);
            }

        }

    }

    public void registerPassword()
    {
        WWWForm _sendFields = new WWWForm();

        // Both fields must match before anything is sent; otherwise only the error is shown.
        if(registerPassword_Inputfield.text == confirmRegisterPassword_Inputfield.text)
        {
            _sendFields.AddField("id", user_info.Id);
            _sendFields.AddField("pwd", registerPassword_Inputfield.text);

            StartCoroutine(Sender.getJsonRoutine(registerPasswordCallback,Enviroment.param_userChange, _sendFields, false));
        }else
        {
            registerPassword_Error.SetActive(true);
        }


    }

    public void registerPasswordCallback(string jsonCallback)
    {
        if (Sender.DebugMode)
        {
            Debug.Log(jsonCallback);
        }
        // Success is any reply containing "true"; the user is then logged in locally and Home is
        // shown.
        if (jsonCallback.Contains("true"))
        {
            registerPassword_Error.SetActive(false);

            user_info.login();
            StartCoroutine(Interaction_Manager.changePanelWithAnim("Home"));
        }else
        {
            registerPassword_Error.SetActive(true);
        }
    }

    public void userAuth()
    {
        WWWForm _sendFields = new WWWForm();

        _sendFields.AddField("id", user_info.Id);
        _sendFields.AddField("pwd", authUser_Inputfield.text);

        // Sends the saved user Id with the typed password; the reply is judged by the same
        // substring test as registration.
        StartCoroutine(Sender.getJsonRoutine(userAuthCallback, Enviroment.param_userAuth, _sendFields, false));
    }

    public void userAuthCallback(string jsonCallback)
    {
        if (Sender.DebugMode)
        {
            Debug.Log(jsonCallback);
        }
        if (jsonCallback.Contains("true"))
        {

            authUser_Error.SetActive(false);

            user_info.login();
            StartCoroutine(Interaction_Manager.changePanelWithAnim("Home"));
        }
        else
        {
            authUser_Error.SetActive(true);
        }

    }

}
