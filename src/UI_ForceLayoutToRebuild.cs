/*
 * Schedules a layout rebuild of this RectTransform after a delay counted in frames at an assumed
 * 60 per second. When the timer fires, it either marks the rect for the next layout pass or
 * rebuilds it at once.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class UI_ForceLayoutToRebuild : MonoBehaviour
{
    RectTransform myTransform;

    public bool executeOnEnable = true;

    private void Awake()
    {
        myTransform = GetComponent<RectTransform>();
    }

    public void OnEnable()
    {
        if(executeOnEnable)
        {
            ForceUpdate(0);
        }
    }

    public void ForceUpdate(int frames = 0)
    {
        // Converts frames to seconds, e.g. 6 frames give a 0.1 s Invoke delay whatever the real
        // frame rate.
        Invoke("ForceUpdateOfLayout", ((1.0f / 60.0f) * frames));
    }

    void ForceUpdateOfLayout()
    {
        LayoutRebuilder.MarkLayoutForRebuild(myTransform);
        Debug.Log("updated layout");
    }
    public void ForceUpdateImmediate(int frames)
    {
        Invoke("ForceUpdateOfLayoutImmediate", ((1.0f / 60.0f) * frames));
    }

    void ForceUpdateOfLayoutImmediate()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(myTransform);
        Debug.Log("updated layout immediate");
    }
}
