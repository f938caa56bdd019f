/*
 * Builds the missing-requirements popup once, from the "infopopup" resource, on first request. It
 * names the popup, parks it with the WindowManager and hides it. Later requests return that same
 * stored instance.
 */
using ni.animation;
using ni.events;
using ni.ui;
using ni.utils.str;

namespace rescueteam.ui
{
    public class RTMapMissingRequirementsPopupClass : RTMapMissingRequirementsPopup
    {
        private static RTMapMissingRequirementsPopup windowInstance;
        private static readonly Str str_name = Str.create("RTMapMissingRequirementsPopup");
        private static readonly Str str_resname = Str.create("infopopup");
        
        /// <summary>
        /// Lazy singleton: the first call builds, parks and hides the popup, and each later call
        /// returns the cached object.
        /// </summary>
        public static RTMapMissingRequirementsPopup getInstance()
        {
            if (windowInstance == null)
            {
                windowInstance = build();
                WindowManager.park(windowInstance);
                windowInstance.hideNow();
            }
            return windowInstance;
        }
        
        private static RTMapMissingRequirementsPopup build()
        {
            // The popup is created as RTMapMissingRequirementsPopup from the shared "infopopup"
            // resource; this subclass only adds the static factory.
            var window = AnimatorRegistry.createFromJson<RTMapMissingRequirementsPopup>(str_resname);
            construct(window);
            return window;
        }
        
        private static void construct(RTMapMissingRequirementsPopup levelInfoPopup)
        {
            levelInfoPopup.name = str_name.String;
        }
    }
}
