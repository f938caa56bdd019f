using System;
using System.Threading;

namespace Collections
{
    public static class MonitorHelper
    {
        public static void Lock(object obj) {
            Monitor.Enter(obj);
        }

        public static void Unlock(object obj) {
            Monitor.Exit(obj);
        }
    }

    /// <summary>
    /// Locks two objects in hash-code order, so two DualLocks taken over the same pair in opposite
    /// order do not deadlock. Equal hash codes are acquired under a shared tie lock.
    /// </summary>
    public class DualLock : IDisposable
    {
        private object _obj1;
        private object _obj2;
        private static readonly object _tieLock = new object();

        public DualLock(object obj1, object obj2) {
            if (obj1.GetHashCode() < obj2.GetHashCode()) {
                _obj1 = obj1;
                _obj2 = obj2;
            } else {
                _obj2 = obj1;
                _obj1 = obj2;
            }
            if (_obj1.GetHashCode() == _obj2.GetHashCode()) {
                lock (_tieLock) {
                    Monitor.Enter(_obj1);
                    Monitor.Enter(_obj2);
                }
            } else {
                Monitor.Enter(_obj1);
                Monitor.Enter(_obj2);
            }
        }

        public void Dispose() {
            // Releases in the reverse order of acquiring.
            Monitor.Exit(_obj2);
            Monitor.Exit(_obj1);
        }
    }

    /// <summary>
    /// Monitor on the instance. It is reentrant, and Wait and PulseAll must be called while holding
    /// it.
    /// </summary>
    public class SyncLock
    {
        public void Enter() {
            Monitor.Enter(this);
        }

        public void Exit() {
            Monitor.Exit(this);
        }

        public void PulseAll() {
            Monitor.PulseAll(this);
        }

        public void Wait() {
            Monitor.Wait(this);
        }

        public void WaitFor(int milliseconds) {
            // Releases the lock while waiting and reacquires it before returning, whether it was
            // pulsed or timed out.
            Monitor.Wait(this, milliseconds);
        }
    }
}
