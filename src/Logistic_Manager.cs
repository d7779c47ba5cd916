/*
 * Shows the current user's two flight texts from User_Info, refreshed every time the panel is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class Logistic_Manager : MonoBehaviour
{
    public User_Info user_info;

    public TextMeshProUGUI flight1;
    public TextMeshProUGUI flight2;

    private void Awake()
    {
        user_info = FindObjectOfType<User_Info>();
    }

    private void OnEnable()
    {
        flight1.text = user_info.flight1;
        flight2.text = user_info.flight2;
    }
}
