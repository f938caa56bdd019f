/*
 * Keeps one buy-worker window built from the base window resource and calls its initialize on
 * every getInstance call, not only the first.
 */
using App;
using ni.animation;

namespace rescueteam.ui
{
    public abstract class BuyWorkerWindowClass : BuyWorkerWindow
    {
        private static BuyWorkerWindow windowInstance;

        public static BuyWorkerWindow getInstance()
        {
            if (windowInstance == null)
            {
                windowInstance = build();
            }

            windowInstance.initialize();

            return windowInstance;
        }

        private static BuyWorkerWindow build()
        {
            return AnimatorRegistry.createFromJson<BuyWorkerWindow>(ConfigConstants.BaseWindowName());
        }
    }
}
