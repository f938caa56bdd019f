/*
 * Keeps the window resolution and camera aspect in step with the chosen monitor.
 * CheckDisplayChanges is polled; it compares the display size and fullscreen flag with the last
 * seen values and fires an event through GameContext.eventRouter when either changes. This
 * instance's handlers respond by calling ApplyDisplayMode, which sets a new resolution when the
 * target differs from the last one requested. Setting it fires SerializerEventOne, whose handler
 * adjusts the camera, so the camera is always adjusted after a change is applied.
 */
using ni.events;
using Events;

namespace App
{
    public class DisplayManager
    {
        /// <summary>
        /// Last polled values, starting at zero and false. The first poll therefore reports a size
        /// change whenever the display reports a nonzero size.
        /// </summary>
        private int myDisplaySystemWidth;
        private int myDisplaySystemHeight;
        private bool myFullscreen;
        /// <summary>
        /// −1 means no resolution has been requested yet, so the first ApplyDisplayMode cannot
        /// match and requests one.
        /// </summary>
        private int mySetWidth = -1;
        private int mySetHeight = -1;
        /// <summary>
        /// Static and shared by all instances; ApplyDisplayMode replaces it with the selected
        /// monitor.
        /// </summary>
        private static UnityEngine.Display myCurrentDisplay = UnityEngine.Display.main;

        private void OnResolutionApplied(SerializerEventOne evt) {
            this.AdjustAspectRatio();
        }

        private void OnDisplaySizeChanged(SerializerEventTwo evt) {
            // Reapplies using the current fullscreen state; passing false keeps this path from
            // firing SerializerEventOne itself.
            this.ApplyDisplayMode(UnityEngine.Screen.fullScreen, false);
        }

        private void OnFullscreenChanged(SerializerEventThree evt) {
            this.ApplyDisplayMode(UnityEngine.Screen.fullScreen, false);
        }

        public DisplayManager() {
            GameContext.eventRouter.registerListener<SerializerEventOne>(new EventCallback<SerializerEventOne>(this.OnResolutionApplied));
            GameContext.eventRouter.registerListener<SerializerEventTwo>(new EventCallback<SerializerEventTwo>(this.OnDisplaySizeChanged));
            GameContext.eventRouter.registerListener<SerializerEventThree>(new EventCallback<SerializerEventThree>(this.OnFullscreenChanged));
        }

        private void SetResolution(bool fullscreen, int width, int height) {
            // Recorded before the call so that a later ApplyDisplayMode with the same size only
            // adjusts the camera.
            this.mySetWidth = width;
            this.mySetHeight = height;
            UnityEngine.Screen.SetResolution(width, height, fullscreen);
            GameContext.eventRouter.fireEvent<SerializerEventOne>(new SerializerEventOne());
        }

        public void CheckDisplayChanges() {
            int width = DisplayManager.myCurrentDisplay.systemWidth;
            int height = DisplayManager.myCurrentDisplay.systemHeight;
            // The event is fired before the stored size is updated.
            if (width != this.myDisplaySystemWidth || height != this.myDisplaySystemHeight) {
                GameContext.eventRouter.fireEvent<SerializerEventTwo>(new SerializerEventTwo());
                this.myDisplaySystemWidth = width;
                this.myDisplaySystemHeight = height;
            }
            bool fullscreen = UnityEngine.Screen.fullScreen;
            if (fullscreen != this.myFullscreen) {
                GameContext.eventRouter.fireEvent<SerializerEventThree>(new SerializerEventThree());
                this.myFullscreen = fullscreen;
            }
        }

        public static UnityEngine.Display GetCurrentDisplay() {
            return DisplayManager.myCurrentDisplay;
        }

        public void ApplyDisplayMode(bool fullscreen, bool fireEvent = false) {
            int monitor = UnityEngine.PlayerPrefs.GetInt("UnitySelectMonitor");
            // A saved monitor index outside the connected displays falls back to display 0.
            if (monitor < 0 || monitor >= UnityEngine.Display.displays.Length) {
                monitor = 0;
            }
            DisplayManager.myCurrentDisplay = UnityEngine.Display.displays[monitor];
            // Windowed size is the system size divided by 1.15 and truncated: 1920×1080 gives
            // 1669×939.
            int width = fullscreen ? DisplayManager.myCurrentDisplay.systemWidth : (int)(DisplayManager.myCurrentDisplay.systemWidth / 1.15f);
            int height = fullscreen ? DisplayManager.myCurrentDisplay.systemHeight : (int)(DisplayManager.myCurrentDisplay.systemHeight / 1.15f);
            // When the target was already requested and the fullscreen state matches, only the
            // camera is adjusted; SerializerEventOne is fired only on request.
            if (this.mySetHeight == height && this.mySetWidth == width && UnityEngine.Screen.fullScreen == fullscreen) {
                this.AdjustAspectRatio();
                if (fireEvent) {
                    GameContext.eventRouter.fireEvent<SerializerEventOne>(new SerializerEventOne());
                }
            } else if (GameContext.GetBootManager() != null) {
                this.SetResolution(fullscreen, width, height);
            }
        }

        /// <summary>
        /// The camera is adjusted only when configuration allows it and GameContext.EditorMode is false.
        /// </summary>
        public void AdjustAspectRatio()
        {
            if (ConfigConstants.AdjustCamera() && !GameContext.EditorMode)
            {
                ni.camera.CameraUtils.adjustBetween_21x9_And_4x3(GameContext.MainCamera, 5.4f);
            }
        }
    }
}
