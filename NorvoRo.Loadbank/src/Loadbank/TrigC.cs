/*
 * Tracks one trigger through the Allowed, Requested and Processing states, stamping the time each
 * state is entered and holding a data payload. SetState changes state under a lock, and
 * CheckForFailure returns a trigger stuck in Requested or Processing past a timeout to Allowed.
 */
using System;

namespace NorvoRo.Loadbank
{
    public class TrigC
    {
        public TrigState TriggerState
        {
            get
            {
                TrigState tsRet = TrigState.Allowed;
                lock (lock_t)
                {
                    tsRet = _TriggerState;
                }
                return tsRet;
            }
            // Not locked itself; SetState assigns it while holding lock_t.
            private set { _TriggerState = value; }
        }
        private TrigState     _TriggerState = TrigState.Allowed;
        private object        lock_t = new object();
        private byte[]        _data = new byte[0];
        public byte[]   Data
        {
            get { return _data; }
            private set { _data = value; }
        }
        public  string   FriendlyName = "";
        public  DateTime dtRequested  = DateTime.MinValue;
        public  DateTime dtProcessing = DateTime.MinValue;
        public  DateTime dtCompleted  = DateTime.MinValue;

        public TrigC()
        { }
        public TrigC(string strFriendlyName)
        {
            FriendlyName = strFriendlyName;
        }
        /// <summary>
        /// A null newData keeps the previous payload; the result is always true.
        /// </summary>
        public bool SetState(TrigState newState, byte[] newData = null)
        {
            bool bRet = true;
            lock (lock_t)
            {
                TriggerState = newState;
                if (newData != null)
                {
                    Data = newData;
                }
                if(newState == TrigState.Allowed)
                {
                    dtCompleted = DateTime.Now;
                }
                else if(newState == TrigState.Requested)
                {
                    dtRequested = DateTime.Now;
                }
                else if (newState == TrigState.Processing)
                {
                    dtProcessing = DateTime.Now;
                }
            }
            return bRet;
        }
        /// <summary>
        /// Times Processing from dtProcessing and Requested from dtRequested; e.g. with TimeoutMS
        /// 500 and a request made 800 ms ago it resets the state and returns true.
        /// </summary>
        public bool CheckForFailure(double TimeoutMS)
        {
            bool bRet = false;
            TrigC thePulse = this;
            DateTime date1 = thePulse.TriggerState == TrigState.Processing ? thePulse.dtProcessing : thePulse.dtRequested;
            TimeSpan dif = DateTime.Now - date1;
            if ((thePulse.TriggerState == TrigState.Processing || thePulse.TriggerState == TrigState.Requested) && dif.TotalMilliseconds > TimeoutMS)
            {
                bRet = true;
                DateTime dtTrig = thePulse.dtCompleted;
                thePulse.SetState(TrigState.Allowed);
                // Restores the prior completion time so that a timeout reset is not recorded as a
                // completion.
                thePulse.dtCompleted = dtTrig;
            }
            return bRet;
        }
    }
}
