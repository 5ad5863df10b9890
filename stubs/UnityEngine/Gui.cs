// Stand-in for the Unity engine: the immediate-mode GUI. One pass a frame; nothing is painted, but every
// label, button, text area and texture is kept with its screen rect for the host to print.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize = 16;

        /// <summary>Lines of wrapped text at half the font size a character, one and a quarter font sizes a line.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            int perLine = Mathf.Max(1, (int)(width / (fontSize * 0.5f)));
            int lines = 0;
            foreach (string part in (content.text ?? string.Empty).Split('\n'))
                lines += Mathf.Max(1, (part.Length + perLine - 1) / perLine);
            return lines * fontSize * 1.25f;
        }
    }

    /// <summary>One style per name, made on first use, so a change to a style is seen by every user of it.</summary>
    public class GUISkin : Object
    {
        readonly Dictionary<string, GUIStyle> m_Styles = new Dictionary<string, GUIStyle>();

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s;
            if (!m_Styles.TryGetValue(styleName, out s)) m_Styles[styleName] = s = new GUIStyle();
            return s;
        }

        public GUIStyle button { get { return GetStyle("button"); } }
        public GUIStyle label { get { return GetStyle("label"); } }
        public GUIStyle textArea { get { return GetStyle("textarea"); } }
    }

    /// <summary>What a GUI call drew this frame: kind, text or texture name, rect in screen pixels from the top-left.</summary>
    public class GUIDrawn
    {
        public string kind;
        public string text;
        public Rect rect;
        public float alpha;
        public bool enabled;
    }

    public static class GUI
    {
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white;
        public static bool enabled = true;
        public static int depth;

        static readonly List<Vector2> s_Groups = new List<Vector2>();
        static List<GUIDrawn> s_Drawing = new List<GUIDrawn>();
        static List<GUIDrawn> s_Drawn = new List<GUIDrawn>();
        static bool s_ClickUsed;
        static int s_TextAreaIndex;
        static string s_NextControlName;
        static string s_Focus;
        static bool s_FocusTaken;

        /// <summary>What the last frame's GUI pass drew, in call order.</summary>
        public static IList<GUIDrawn> Drawn { get { return s_Drawn.AsReadOnly(); } }

        internal static void ResetAll()
        {
            s_Drawing = new List<GUIDrawn>();
            s_Drawn = new List<GUIDrawn>();
            s_Focus = null;
            BeginFrame();
        }

        internal static void BeginFrame()
        {
            s_Drawing = new List<GUIDrawn>();
            s_ClickUsed = false;
            s_TextAreaIndex = 0;
            s_FocusTaken = false;
            BeginBehaviour();
        }

        internal static void BeginBehaviour()
        {
            matrix = Matrix4x4.identity;
            color = Color.white;
            enabled = true;
            s_Groups.Clear();
            s_NextControlName = null;
        }

        internal static void EndFrame()
        {
            if (Input.GetMouseButtonDown(0) && !s_FocusTaken) s_Focus = null;
            s_Drawn = s_Drawing;
            Input.s_Typed = string.Empty;
        }

        /// <summary>The screen rect (pixels from the top-left) of a GUI rect under the groups and the matrix.</summary>
        static Rect ToScreen(Rect r)
        {
            Vector2 offset = s_Groups.Count > 0 ? s_Groups[s_Groups.Count - 1] : Vector2.zero;
            float x0 = r.x + offset.x, y0 = r.y + offset.y;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = matrix.MultiplyPoint3x4(new Vector3(x0 + (i % 2) * r.width, y0 + (i / 2) * r.height, 0));
                minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
                minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        static Rect Record(string kind, string text, Rect r)
        {
            Rect screen = ToScreen(r);
            s_Drawing.Add(new GUIDrawn { kind = kind, text = text, rect = screen, alpha = color.a, enabled = enabled });
            return screen;
        }

        static Vector2 MouseGui(Vector3 mouse) { return new Vector2(mouse.x, Screen.height - mouse.y); }

        public static void DrawTexture(Rect position, Texture image)
        {
            Record("texture", image == null ? "(none)" : image.name, position);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Record("label", text, position);
        }

        /// <summary>True on the frame a click is released inside the rect, when it was also pressed there.</summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Rect screen = Record("button", text, position);
            if (!enabled || s_ClickUsed || !Input.GetMouseButtonUp(0)) return false;
            if (!screen.Contains(MouseGui(Input.mousePosition)) || !screen.Contains(MouseGui(Input.s_PressPosition))) return false;
            s_ClickUsed = true;
            return true;
        }

        public static void BeginGroup(Rect position)
        {
            Vector2 offset = s_Groups.Count > 0 ? s_Groups[s_Groups.Count - 1] : Vector2.zero;
            s_Groups.Add(new Vector2(offset.x + position.x, offset.y + position.y));
        }

        public static void EndGroup()
        {
            if (s_Groups.Count > 0) s_Groups.RemoveAt(s_Groups.Count - 1);
        }

        public static void SetNextControlName(string name) { s_NextControlName = name; }

        /// <summary>A click inside gives the area focus; typed text goes to the focused area, cut at its length.</summary>
        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style)
        {
            string id = s_NextControlName ?? "TextArea" + s_TextAreaIndex;
            s_NextControlName = null;
            s_TextAreaIndex++;
            Rect screen = ToScreen(position);
            if (enabled && Input.GetMouseButtonDown(0) && screen.Contains(MouseGui(Input.mousePosition)))
            {
                s_Focus = id;
                s_FocusTaken = true;
            }
            if (enabled && s_Focus == id)
            {
                if (Input.GetKeyDown(KeyCode.Backspace) && text.Length > 0) text = text.Substring(0, text.Length - 1);
                text += Input.s_Typed;
                if (maxLength >= 0 && text.Length > maxLength) text = text.Substring(0, maxLength);
            }
            Record("textarea", text, position);
            return text;
        }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Matrix4x4 m = Matrix4x4.TRS(pivotPoint, Quaternion.Euler(0, 0, angle), Vector3.one) *
                          Matrix4x4.TRS(-pivotPoint, Quaternion.identity, Vector3.one);
            GUI.matrix = m * GUI.matrix;
        }
    }
}
