// Stand-in for Unity's immediate-mode GUI. Nothing is drawn: GUI keeps what the last OnGUI pass drew
// so that the host can print the screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        private static readonly List<GUIDrawing> Drawn = new List<GUIDrawing>();

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>Host: what the last OnGUI pass drew, in order.</summary>
        public static IReadOnlyList<GUIDrawing> screen => Drawn;

        public static void DrawTexture(Rect position, Texture image)
        {
            Drawn.Add(new GUIDrawing { rect = position, texture = image, color = color });
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Drawn.Add(new GUIDrawing { rect = position, text = text, color = color });
        }

        internal static void BeginPass()
        {
            Drawn.Clear();
            color = Color.white;
        }
    }

    /// <summary>Host: one label (text) or texture, with its rect and the GUI.color it was drawn with.</summary>
    public sealed class GUIDrawing
    {
        public Rect rect;
        public string text;
        public Texture texture;
        public Color color;
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
        }

        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }
}
