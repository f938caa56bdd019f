/*
 * Collects log messages for an entity in memory and tells registered listeners, with no arguments,
 * each time a message is added. Exception messages are first turned into text that holds the
 * message, stack trace and type. A listener exception is reported to the error manager without
 * stopping the loop, and serialize writes none of the collected messages.
 */
using App;
using App.Processing;
using Collections;
using Core;
using ni.utils.log;
using ni.utils.str;
using UnityEngine;

namespace Spots
{
    public class LogComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(LogComponent)).getIndex();
        private readonly ItemList<string> myLogs = new ItemList<string>(8);
        private readonly ItemList<ActionHandler> myListeners = new ItemList<ActionHandler>(8);

        public void RemoveListener(ActionHandler listener) {
            this.myListeners.Remove(listener);
        }

        public void AddListener(ActionHandler listener) {
            this.myListeners.add(listener);
        }

        public EntityList<string> GetLogs() {
            return this.myLogs;
        }

        /// <summary>
        /// message must be a string, or an Exception when severity is Exception, because it is cast
        /// to string before being stored.
        /// </summary>
        public void Log(string category, Str channel, Object context, LogSeverity severity, object message, params object[] par) {
            if (severity == LogSeverity.Exception) {
                System.Exception exception = (System.Exception) message;
                message = (object) ("Exception = " + exception.Message + "\n" + "stackTrace = " + exception.StackTrace + "\n" + "type = " + ((object) exception.GetType()).ToString() + "\n");
                severity = LogSeverity.Error;
            }
            this.myLogs.add((string) message);
            // Listeners run from the highest index down and must read GetLogs themselves to see
            // the new entry.
            for (int index = this.myListeners.GetCount() - 1; index >= 0; --index) {
                try {
                    this.myListeners.get(index)();
                } catch (System.Exception ex) {
                    GameContext.errorManager.registerException(ex, "");
                }
            }
        }

        public void ClearLogs() {
            this.myLogs.clear();
        }

        public override void Reset() {
            this.ClearLogs();
        }

        public override void serialize(ni.serialization.JsonSerializer json) {
            base.serialize(json);
        }

        public override void unSerialize(ni.serialization.JsonSerializer json) {
            base.unSerialize(json);
        }
    }
}
