/*
 * Holds ActionHandler callbacks and runs them all on demand. Each call is isolated, so an
 * exception from one listener is reported to GameContext.errorManager and the remaining listeners
 * still run.
 */
namespace Events {
    using App;
    using App.Processing;
    using Collections;

    public class ListenerSet {
        private readonly ItemList<ActionHandler> myListeners = new ItemList<ActionHandler>(8);

        public void AddListener(ActionHandler listener) {
            this.myListeners.add(listener);
        }

        public void RemoveListener(ActionHandler listener) {
            this.myListeners.Remove(listener);
        }

        public void InvokeAll() {
            // Walks from the last-added listener back to the first one.
            int i = this.myListeners.GetCount() - 1;
            while (i >= 0) {
                try {
                    this.myListeners.get(i)();
                } catch (System.Exception ex) {
                    GameContext.errorManager.registerException(ex, "");
                }
                i--;
            }
        }
    }
}
