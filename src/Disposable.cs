/*
 * Wraps an Action as an IDisposable so a using block can run it on exit; the disposed flag lets
 * the action run at most once, and Dispose(false) does nothing.
 */
using System;

namespace AlohaSatelliteListener
{
    class Disposable : IDisposable
    {
        private bool disposed = false;
        private Action onDispose;

        internal Disposable(Action onDispose)
        {
            this.onDispose = onDispose;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                disposed = true;
                onDispose();
            }
        }
    }
}
