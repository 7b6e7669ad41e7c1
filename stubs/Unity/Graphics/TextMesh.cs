// Stand-in for the Unity engine: TextMesh (3D text) and its enums; it keeps its text and style, its MeshRenderer comes with it.
namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3,
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "Hello World";

        public Color color { get; set; } = Color.white;

        public int fontSize { get; set; }

        public float characterSize { get; set; } = 1f;

        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;

        public TextAlignment alignment { get; set; } = TextAlignment.Left;

        public FontStyle fontStyle { get; set; } = FontStyle.Normal;
    }
}
