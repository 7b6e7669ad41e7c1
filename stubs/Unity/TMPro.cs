// Stand-in for TextMesh Pro (namespace TMPro): text components as data holders; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Text : Behaviour
    {
        public string text { get; set; } = "";

        public Color color { get; set; } = Color.white;

        public float fontSize { get; set; } = 36f;
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
