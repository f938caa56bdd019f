// Stand-in for Unity's UnityEngine.Display (Unity can't be had here): a single monitor of 1920 x 1080.
namespace UnityEngine
{
    public class Display
    {
        public static readonly Display[] displays = { new Display(1920, 1080) };

        public static Display main
        {
            get { return displays[0]; }
        }

        private Display(int width, int height)
        {
            systemWidth = width;
            systemHeight = height;
        }

        /// <summary>The monitor's own resolution, whatever the window's size.</summary>
        public int systemWidth { get; private set; }

        public int systemHeight { get; private set; }
    }
}
