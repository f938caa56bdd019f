// Stand-in for Unity's UnityEngine.Input (Unity can't be had here): the device's state for the
// current frame, as the host feeds it (feedMove, feedDown, feedUp, feedClick, feedKey, feedText).
// The pointer stays where it was last put; a button goes down on feedDown and stays held until
// feedUp, as Unity reports it (GetMouseButtonDown only on the press frame, GetMouseButtonUp only on
// the release frame). A click or key press holds for its frame and reads as released on the next one.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> ourKeys = new HashSet<KeyCode>();
        private static readonly bool[] ourButtons = new bool[3];
        private static readonly bool[] ourButtonsDown = new bool[3];
        private static readonly bool[] ourButtonsUp = new bool[3];
        private static readonly bool[] ourClicked = new bool[3];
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

        /// <summary>For the host: the pointer moves to a screen point and the button goes down this frame, to be released on the next.</summary>
        public static void feedClick(float x, float y, int button = 0)
        {
            feedDown(x, y, button);
            ourClicked[button] = true;
        }

        /// <summary>For the host: the pointer moves to a screen point.</summary>
        public static void feedMove(float x, float y)
        {
            mousePosition = new Vector3(x, y, 0f);
        }

        /// <summary>For the host: the pointer moves to a screen point and the button goes down and stays held.</summary>
        public static void feedDown(float x, float y, int button = 0)
        {
            feedMove(x, y);
            ourButtons[button] = true;
            ourButtonsDown[button] = true;
        }

        /// <summary>For the host: the pointer moves to a screen point and the held button is released this frame.</summary>
        public static void feedUp(float x, float y, int button = 0)
        {
            feedMove(x, y);
            ourButtons[button] = false;
            ourButtonsUp[button] = true;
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

        /// <summary>Called by EngineLoop after each frame: keys and clicked buttons are released, held buttons stay held.</summary>
        internal static void endFrame()
        {
            for (int i = 0; i < ourButtons.Length; i++)
            {
                ourButtonsUp[i] = ourClicked[i];
                ourButtons[i] = ourButtons[i] && !ourClicked[i];
                ourButtonsDown[i] = false;
                ourClicked[i] = false;
            }
            ourKeys.Clear();
            inputString = "";
            ourScroll = 0f;
        }
    }
}
