// Stand-in for Unity's immediate-mode GUI (UnityEngine.IMGUIModule): GUI, GUIContent, GUIStyle, GUIStyleState, GUISkin,
// GUIUtility. Nothing is drawn; windows run their window function; the copy buffer keeps its text. A button answers
// true once after GUI.Click with its label (the user's click), a toggle flips then, and the texts of the labels and
// buttons drawn in the current frame can be read (what the user sees).
namespace UnityEngine
{
    public partial class GUIContent
    {
        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public string text { get; set; } = "";

        public string tooltip { get; set; } = "";
    }

    public sealed partial class GUIStyleState
    {
    }

    public sealed partial class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal;
            hover = other.hover;
            richText = other.richText;
            fontSize = other.fontSize;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public GUIStyleState hover { get; set; } = new GUIStyleState();

        public bool richText { get; set; }

        public int fontSize { get; set; }

        /// <summary>The size the content would take: about 7 pixels a character plus padding, 21 pixels high.</summary>
        public Vector2 CalcSize(GUIContent content) => new Vector2((content?.text?.Length ?? 0) * 7f + 12f, 21f);
    }

    public sealed partial class GUISkin : Object
    {
        public GUIStyle button { get; set; } = new GUIStyle();

        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public partial class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Label(Rect position, string text) => Draw(text);

        public static void Label(Rect position, GUIContent content) => Draw(content?.text);

        public static void Label(Rect position, string text, GUIStyle style) => Draw(text);

        public static void Label(Rect position, GUIContent content, GUIStyle style) => Draw(content?.text);

        public static void Box(Rect position, string text)
        {
        }

        public static bool Button(Rect position, string text) => Press(text);

        public static bool Button(Rect position, GUIContent content) => Press(content?.text);

        public static bool Toggle(Rect position, bool value, string text) => Press(text) ? !value : value;

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            func(id);
            return clientRect;
        }

        public static void DragWindow(Rect position)
        {
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;

        public static void EndScrollView()
        {
        }

        public static void BeginGroup(Rect position)
        {
        }

        public static void EndGroup()
        {
        }
    }

    public partial class GUIUtility
    {
        /// <summary>The system clipboard; the headless stand-in keeps it in memory.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
