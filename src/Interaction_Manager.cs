/*
 * Switches between full-screen panels and toggles a menu animation. Awake registers each direct
 * child of Pannels as a panel by name, except the one named WaitPanel, which is kept apart and
 * moved up to the parent of Pannels. changePanelWithAnim then shows one panel by name. The panel
 * state is static so other components can switch panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using PelveTro.API;

public class Interaction_Manager : MonoBehaviour
{
    public Animator Menu_Animator;

    public static GameObject actualPanel;
    public static GameObject waitPanel;

    private User_Info user_info;

    private bool expanded;

    public GameObject Pannels;

    public static List<GameObject> ExistentPanels = new List<GameObject>();

    public bool DebugMode;
    private void Awake()
    {
        Application.targetFrameRate = 60;

        Sender.DebugMode = DebugMode;
        user_info = FindObjectOfType<User_Info>();

        // This array includes inactive children and Pannels itself; only direct children pass the
        // parent checks below.
        Transform[] _panels = Pannels.GetComponentsInChildren<Transform>(true);

        foreach (Transform T in _panels)
        {
            if(T.parent != null)
            {
                if(T.parent.gameObject == Pannels && T.name != "WaitPanel")
                {
                    ExistentPanels.Add(T.gameObject);
                }
                else if(T.parent.gameObject == Pannels && T.name == "WaitPanel")
                {
                    waitPanel = T.gameObject;
                    waitPanel.transform.SetParent(Pannels.transform.parent);
                }
            }
        }
    }

    public void Handle_Panel()
    {
        expanded = !expanded;

        if (expanded)
        {
            Menu_Animator.Play("Fade_In");
        }
        else
        {
            Menu_Animator.Play("Fade_Out");
        }
    }

    public void changePanelWithAnim_NoStatic(string newPanel_string)
    {
        StartCoroutine(changePanelWithAnim(newPanel_string));
        if (expanded)
        {
            expanded = !expanded;
            Menu_Animator.Play("Fade_Out");
        }
    }

    /// <summary>
    /// Static so other scripts can run it with their own StartCoroutine. The name must match a
    /// registered panel. The old panel is hidden, and the new one is moved last so it draws on top,
    /// then faded in.
    /// </summary>
    public static IEnumerator changePanelWithAnim(string newPanel_string)
    {
        GameObject newPanel = null;

        foreach(GameObject obj in ExistentPanels)
        {
            if(newPanel_string == obj.name)
            {
                newPanel = obj;
                break;
            }
        }

        if(actualPanel != null)
        {
            actualPanel.SetActive(false);
        }

        actualPanel = newPanel;

        actualPanel.SetActive(true);

        actualPanel.transform.SetAsLastSibling();

        actualPanel.GetComponent<Animator>().Play("Fade_In");

        yield return null;
    }
}
