/*
 * Thin wrappers around System.Threading.Monitor. SyncLock uses its own instance as the monitor and
 * gives the processors Enter, Exit, Wait and PulseAll. DualLock acquires two monitors in a fixed
 * order when constructed and releases them on Dispose, so it fits a using block.
 */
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
        private object _first;
        private object _second;
        private static readonly object _tieLock = new object();

        public DualLock(object obj1, object obj2) {
            if (obj1.GetHashCode() < obj2.GetHashCode()) {
                _first = obj1;
                _second = obj2;
            } else {
                _second = obj1;
                _first = obj2;
            }
            // With equal codes, the order chosen above depends on argument order, so the tie lock
            // keeps two such acquisitions from interleaving.
            if (_first.GetHashCode() == _second.GetHashCode()) {
                lock (_tieLock) {
                    Monitor.Enter(_first);
                    Monitor.Enter(_second);
                }
            } else {
                Monitor.Enter(_first);
                Monitor.Enter(_second);
            }
        }

        public void Dispose() {
            // Releases in the reverse order of acquisition.
            Monitor.Exit(_second);
            Monitor.Exit(_first);
        }
    }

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

        /// <summary>
        /// As with Monitor.Wait, the caller must hold the lock, which is released while waiting and
        /// retaken before returning.
        /// </summary>
        public void Wait() {
            Monitor.Wait(this);
        }

        /// <summary>
        /// Returns after a pulse or after the given milliseconds, with the lock retaken either way.
        /// </summary>
        public void WaitFor(int milliseconds) {
            Monitor.Wait(this, milliseconds);
        }
    }
}
