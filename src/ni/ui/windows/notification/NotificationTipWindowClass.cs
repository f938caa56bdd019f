/*
 * Creates the single NotificationTipWindow on the first request from its JSON description, parks
 * it hidden at the origin, and returns that same instance on every later call.
 */
#region

using ni.animation;
using ni.utils.str;
using UnityEngine;

#endregion

namespace ni.ui.windows.notification {
    public abstract class NotificationTipWindowClass {
        private static readonly Str str_windowName = Str.create("tutorial.with.head.window");

        private static NotificationTipWindow windowInstance;

        public static NotificationTipWindow getInstance() {
            if (windowInstance == null) {
                windowInstance = AnimatorRegistry.createFromJson<NotificationTipWindow>(str_windowName);
                WindowManager.park(windowInstance, Vector3.zero);
                windowInstance.setActive(false);
            }
            return windowInstance;
        }
    }
}
