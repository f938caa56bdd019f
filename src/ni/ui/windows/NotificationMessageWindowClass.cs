/*
 * Creates a notification window of type T from its registry entry by name, or returns null when no
 * entry with that name exists.
 */
using ni.animation;
using ni.utils.str;
using ni.animation.mesh;

namespace ni.ui.windows
{
    public abstract class NotificationMessageWindowClass<T> where T : MeshAnimator, INotificationMessageWindow
    {
        public static T create(Str windowName)
        {
            T dialogWindow = null;

            if (AnimatorRegistry.isObjectExists(windowName))
            {
                dialogWindow = AnimatorRegistry.createFromJson<T>(windowName);
            }

            return dialogWindow;
        }
    }
}
