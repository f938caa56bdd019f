// Stand-in for Unity's UnityEngine.GUILayout (Unity can't be had here): the immediate-mode GUI
// draws nothing and lays nothing out. A button reads as pressed in the frame the host presses its
// caption (press), once; a toggle keeps its value, and a text field its text but in the frame the
// host types into it (type): the first field after a label of that text returns the host's text.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUILayout
    {
        private static readonly List<string> ourPressed = new List<string>();
        private static readonly Dictionary<string, string> ourTyped = new Dictionary<string, string>();
        private static string ourLabel;

        /// <summary>For the host: the button of that caption is pressed this frame.</summary>
        public static void press(string caption)
        {
            ourPressed.Add(caption);
        }

        /// <summary>For the host: the text field after the label of that text (trimmed) gets that text this frame.</summary>
        public static void type(string label, string text)
        {
            ourTyped[label] = text;
        }

        /// <summary>Whether the host pressed this caption this frame; a press reaches one button.</summary>
        internal static bool pressed(string caption)
        {
            if (!ourPressed.Remove(caption)) return false;
            Debug.Log("GUI button pressed: " + caption);
            return true;
        }

        /// <summary>Called by EngineLoop after OnGUI: a press that no button took is reported and dropped.</summary>
        internal static void endFrame()
        {
            foreach (string caption in ourPressed)
            {
                Debug.LogWarning("no GUI button captioned: " + caption);
            }
            ourPressed.Clear();
            foreach (string label in ourTyped.Keys)
            {
                Debug.LogWarning("no GUI text field after the label: " + label);
            }
            ourTyped.Clear();
            ourLabel = null;
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            ourLabel = text.Trim();
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            ourLabel = text.Trim();
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return pressed(text);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return pressed(text);
        }

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return value;
        }

        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return value;
        }

        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            string label = ourLabel;
            ourLabel = null;
            if (label == null || !ourTyped.Remove(label, out string typed)) return text;
            Debug.Log("GUI text field typed: " + label + " " + typed);
            return typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
        }

        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static GUILayoutOption MaxWidth(float maxWidth)
        {
            return new GUILayoutOption();
        }
    }
}
