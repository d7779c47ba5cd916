// Stand-in for TextMeshPro (TMPro): a text and an input field that hold their text.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text = string.Empty;
    }

    public class TMP_InputField : Component
    {
        public string text = string.Empty;
    }
}
