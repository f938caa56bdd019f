/*
 * IMGUI helpers that cap a button, toggle or label at the width its style measures for its
 * content, so GUILayout does not stretch it across the row. Like any GUILayout call, they work
 * only inside OnGUI.
 */
using UnityEngine;

namespace ni.ui
{
    public class BaseGUIWindow : MonoBehaviour
    {
        public bool buttonClamped(string text, GUIStyle style)
        {
            var buttonWidth = style.CalcSize(new GUIContent(text)).x;
            return GUILayout.Button(text, style, GUILayout.MaxWidth(buttonWidth));
        }

        public bool toggleClamped(bool state, string text, GUIStyle style)
        {
            return GUILayout.Toggle(state, text, style, GUILayout.MaxWidth(style.CalcSize(new GUIContent(text)).x));
        }

        public bool toggleClamped(bool state, GUIContent content, GUIStyle style, params GUILayoutOption[] par)
        {
            return GUILayout.Toggle(state, content, style, GUILayout.MaxWidth(style.CalcSize(content).x));
        }

        public void labelClamped(string text, GUIStyle style)
        {
            var _width = style.CalcSize(new GUIContent(text)).x;
            GUILayout.Label(text, style, GUILayout.MaxWidth(_width));
        }
    }
}
