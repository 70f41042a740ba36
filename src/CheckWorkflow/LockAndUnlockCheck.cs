/*
 * Brackets work on one check in a using block: when doLock is true the constructor calls
 * BeginGetCheck for the check on this terminal and Dispose calls EndGetCheck, and when it is false
 * neither call is made.
 */
using Interop.AlohaFOHLib;
using System;

namespace AlohaSatelliteListener.CheckWorkflow
{
    /// <summary>
    /// Provides a way to lock and unlock a check using try-with-resources pattern.
    /// </summary>
    class LockAndUnlockCheck : IDisposable
    {
        IIberFuncs12 iberFuncsClient;
        int checkId;
        bool doLock;
        private bool disposed = false;

        internal LockAndUnlockCheck(int CheckId, IIberFuncs12 IberFuncsClient, bool DoLock)
        {
            checkId = CheckId;
            iberFuncsClient = IberFuncsClient;
            doLock = DoLock;
            if (doLock)
            {
                IberFuncsClient.BeginGetCheck(Constants.MyTermId, CheckId);
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // Set before EndGetCheck so a second Dispose does nothing, even if the first call
                // threw.
                disposed = true;
                if (doLock)
                {
                    iberFuncsClient.EndGetCheck(Constants.MyTermId);
                }
            }
        }
    }
}
