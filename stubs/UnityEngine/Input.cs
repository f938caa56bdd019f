// Stand-in for Unity's UnityEngine.Input (Unity can't be had here): the device's state for the
// current frame, as the host feeds it (feedClick, feedKey, feedText). A click or key press holds
// for its frame and reads as released on the next one.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> ourKeys = new HashSet<KeyCode>();
        private static readonly bool[] ourButtons = new bool[3];
        private static readonly bool[] ourButtonsDown = new bool[3];
        private static readonly bool[] ourButtonsUp = new bool[3];
        private static float ourScroll;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>Text typed this frame.</summary>
        public static string inputString { get; private set; } = "";

        public static bool GetKey(KeyCode key)
        {
            return ourKeys.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return ourButtons[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return ourButtonsDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return ourButtonsUp[button];
        }

        /// <summary>"Mouse ScrollWheel" is the only axis fed; any other reads 0.</summary>
        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse ScrollWheel" ? ourScroll : 0f;
        }

        /// <summary>For the host: the pointer moves to a screen point and the button goes down this frame.</summary>
        public static void feedClick(float x, float y, int button = 0)
        {
            mousePosition = new Vector3(x, y, 0f);
            ourButtons[button] = true;
            ourButtonsDown[button] = true;
        }

        /// <summary>For the host: the key is held this frame.</summary>
        public static void feedKey(KeyCode key)
        {
            ourKeys.Add(key);
        }

        /// <summary>For the host: the text is typed this frame.</summary>
        public static void feedText(string text)
        {
            inputString += text;
        }

        /// <summary>For the host: the wheel turns this frame.</summary>
        public static void feedScroll(float amount)
        {
            ourScroll = amount;
        }

        /// <summary>Called by EngineLoop after each frame: what was pressed is released.</summary>
        internal static void endFrame()
        {
            for (int i = 0; i < ourButtons.Length; i++)
            {
                ourButtonsUp[i] = ourButtons[i];
                ourButtons[i] = false;
                ourButtonsDown[i] = false;
            }
            ourKeys.Clear();
            inputString = "";
            ourScroll = 0f;
        }
    }
}
