// Stand-in for the engine's immediate-mode GUI (GUI, GUILayout, styles, events): not the real
// engine. A control prints one line when drawn in a Repaint pass, and takes the host's input in a
// MouseUp pass.
using System;

namespace UnityEngine
{
    public enum EventType { MouseUp, Repaint }

    public class Event
    {
        public static readonly Event current = new() { type = EventType.Repaint };
        public EventType type;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIStyle
    {
        public RectOffset border = new(0, 0, 0, 0);
        public bool wordWrap;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { border = other.border; wordWrap = other.wordWrap; }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) => this.text = text;
    }

    public class GUISkin
    {
        public GUIStyle box = new();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new();
        public static bool changed { get; set; }

        /// <summary>Prints a control's line in the Repaint pass only.</summary>
        internal static void Draw(string line)
        {
            if (Event.current.type == EventType.Repaint) Console.WriteLine("  " + line);
        }
    }

    public static class GUILayout
    {
        /// <summary>The text of the button that the user clicks in the next MouseUp pass.</summary>
        public static string click;

        public static bool Button(string text)
        {
            GUI.Draw($"[{text}]");
            if (Event.current.type != EventType.MouseUp || click != text) return false;
            click = null;
            GUI.changed = true;
            return true;
        }
    }
}
