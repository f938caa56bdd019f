/*
 * Builds the running auto-mission popup once, from the "infopopup" resource, on first request. It
 * names the popup, parks it with the WindowManager and hides it. Later requests return that same
 * stored instance.
 */
using ni.animation;
using ni.events;
using ni.ui;
using ni.utils.str;
using rescueteam.ui;
using UnityEngine;

namespace rescueteam.ui
{
    public class RunningAutoMissionInfoPopupClass : RunningAutoMissionInfoPopup
    {

        private static RunningAutoMissionInfoPopup windowInstance;
        private static readonly Str str_name = Str.create("RunningAutoMissionInfoPopup");
        private static readonly Str str_resname = Str.create("infopopup");

        /// <summary>
        /// Lazy singleton: only the first call builds, parks and hides the popup; each later call
        /// returns the cached object.
        /// </summary>
        public static RunningAutoMissionInfoPopup getInstance()
        {
            if (windowInstance == null)
            {
                windowInstance = build();
                WindowManager.park(windowInstance);
                windowInstance.hideNow();
            }
            return windowInstance;
        }

        private static RunningAutoMissionInfoPopup build()
        {
            // The popup is created as RunningAutoMissionInfoPopup from the same "infopopup"
            // resource as the map popup; this subclass only supplies the static factory.
            var window = AnimatorRegistry.createFromJson<RunningAutoMissionInfoPopup>(str_resname);
            construct(window);
            return window;
        }

        private static void construct(RunningAutoMissionInfoPopup levelInfoPopup)
        {
            levelInfoPopup.name = str_name.String;
        }
    }
}
