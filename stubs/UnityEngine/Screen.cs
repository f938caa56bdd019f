// Stand-in for Unity's UnityEngine.Screen (Unity can't be had here): a window of a fixed size,
// 1280 x 720, unless SetResolution changes it.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }

        public static void SetResolution(int newWidth, int newHeight, bool newFullScreen)
        {
            width = newWidth;
            height = newHeight;
            fullScreen = newFullScreen;
        }
    }
}
