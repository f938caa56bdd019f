// Stand-in for Unity's UnityEngine.Screen (Unity can't be had here): a window of a fixed size,
// 1280 x 720, unless SetResolution changes it. The screen mode is kept between runs, as Unity keeps
// it, in the player's preferences ("Screenmanager Is Fullscreen mode").
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        public static bool fullScreen
        {
            get { return PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", 0) == 1; }
            set { PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", value ? 1 : 0); }
        }

        public static void SetResolution(int newWidth, int newHeight, bool newFullScreen)
        {
            width = newWidth;
            height = newHeight;
            fullScreen = newFullScreen;
        }
    }
}
