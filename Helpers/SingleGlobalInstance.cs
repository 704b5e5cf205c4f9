using System;
using System.Threading;

namespace MachineManager.Helpers
{
    /// <summary>
    /// Holds a named system mutex until disposed, so that only one copy of the program runs.
    /// Throws when another copy holds it past the timeout.
    /// </summary>
    public class SingleGlobalInstance : IDisposable
    {
        public bool _hasHandle = false;
        private readonly Mutex mutex;

        public SingleGlobalInstance(int timeoutMs)
        {
            mutex = new Mutex(false, @"Global\MachineManager.SingleGlobalInstance");
            try
            {
                _hasHandle = mutex.WaitOne(timeoutMs, false);
            }
            catch (AbandonedMutexException)
            {
                // The copy that held it ended without releasing it; the handle is ours now.
                _hasHandle = true;
            }
            if (!_hasHandle)
                throw new TimeoutException("Another instance holds the global handle.");
        }

        public void Dispose()
        {
            if (_hasHandle)
            {
                mutex.ReleaseMutex();
                _hasHandle = false;
            }
            mutex.Dispose();
        }
    }
}
