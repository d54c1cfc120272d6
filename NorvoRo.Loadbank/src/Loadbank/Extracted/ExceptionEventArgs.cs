/*
 * Event arguments carrying a message and an exception; both public fields can be written directly
 * and default to an empty message and a null error.
 */
using System;

namespace NorvoRo.Loadbank.Extracted
{
    /// <summary>
    /// Simple exception event args
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Error = null;
        public string Message = "";

        public ExceptionEventArgs()
            : base()
        {
        }

        public ExceptionEventArgs(string msg, Exception ee)
            : this()
        {
            this.Message = msg;
            this.Error = ee;            
        }
    }
}
