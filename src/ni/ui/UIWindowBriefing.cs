using App;
using ni.events;
using ni.game.based;
using ni.utils.str;

namespace ni.ui
{
    /// <summary>
    /// A briefing window that, once a window has finished loading, runs the boot manager's foreword
    /// for a briefing named in shared static state.
    /// </summary>
    public class UIWindowBriefing : UIWindowBaseObject
    {
        /// <summary>
        /// Static, so setBriefingName must be called before the window loads; all instances share
        /// the same name.
        /// </summary>
        private static Str brifingName;
        private IListenerHolder listener;

        public UIWindowBriefing()
        {
            // The listener is registered when the object is constructed, before any loading event
            // can arrive.
            listener = GameContext.eventRouter.registerListener<UIWindowLoadedEvent>(onWindowLoadedHandler);
        }

        private void onWindowLoadedHandler(UIWindowLoadedEvent anEvent)
        {
            unSerializeScenarios();
            // On completion the stored briefing callback is invoked and then cleared, so it cannot
            // fire a second time.
            GameContext.GetBootManager().processForeword(brifingName, delegate { GameContext.GetBootManager().getBriefingCompletedDelegate()(); GameContext.GetBootManager().setBriefingCompletedDelegate(null); });
            // Unlistening makes the handler react to one load event only, whichever window that
            // event carries.
            listener.unlisten();
        }

        public static void setBriefingName(Str name)
        {
            brifingName = name;
        }

        public override Str getWindowName()
        {
            return brifingName;
        }
    }
}
