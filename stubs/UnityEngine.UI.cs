// Stand-in for Unity's UnityEngine.UI: the UI components that the app's scripts use, with their
// values and no drawing.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Button : Component
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class ScrollRect : Component
    {
        /// <summary>1 is the top.</summary>
        public float verticalNormalizedPosition;
    }

    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect) { }

        public static void ForceRebuildLayoutImmediate(RectTransform rect) { }
    }
}
