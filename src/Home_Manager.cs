/*
 * Shows a welcome title with the current user's name, refreshed on every enable.
 */
using UnityEngine;

using TMPro;

public class Home_Manager : MonoBehaviour
{
    private User_Info user_info;

    public TextMeshProUGUI Title;

    private void Awake()
    {
        user_info = FindObjectOfType<User_Info>();
    }

    private void OnEnable()
    {
        Title.text = "Bem vindo\n" + user_info.Name + "!";
    }
}
