/*
 * Defines an event that carries a ResourceGroup locale. Publish builds one from the current
 * GameContext.locale value and fires it through the shared event router to every listener
 * registered with AddListener.
 */
using ni.events;
using App;

namespace Events
{
    public class LocaleChangedEvent : AbstractEvent
    {
        public readonly ResourceGroup locale;

        public LocaleChangedEvent(ResourceGroup locale) {
            { this.locale = locale; }
        }
        
        public static void AddListener(EventCallback<LocaleChangedEvent> listener) {
            GameContext.eventRouter.registerListener(listener);
        }

        public static void Publish() {
            GameContext.eventRouter.fireEvent<LocaleChangedEvent>(new LocaleChangedEvent(GameContext.locale.GetValue()));
        }
    }

}
