/*
 * Generic factory for confirmation windows of type T.
 */
using App;
using ni.animation;
using ni.game.logic;
using ni.ui;
using ni.utils.str;

namespace ni.ui
{
    public abstract class ConfirmationWindowClass<T> : ConfirmationWindowBase where T : ConfirmationWindowBase
    {
        /// <summary>
        /// A null or empty name falls back to the configured confirmation window path. If no object
        /// with the resolved name exists in AnimatorRegistry, the system confirmation window is
        /// created as T instead.
        /// </summary>
        public static T create(Str windowName = null)
        {
            if (Str.isNullOrEmpty(windowName))
                windowName = ConfigConstants.ConfirmationWindowPath();
            if (AnimatorRegistry.isObjectExists(windowName, null))
                return AnimatorRegistry.createFromJson<T>(windowName);
            return AnimatorRegistry.createFromJson<T>(SystemStrings.str_sysConfirmationWindow);
        }
    }
}
