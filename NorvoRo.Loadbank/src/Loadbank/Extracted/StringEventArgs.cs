/*
 * Event arguments carrying one message string, empty unless set through the constructor or the
 * public field.
 */
using System;

namespace NorvoRo.Loadbank.Extracted
{
    public class StringEventArgs : EventArgs
    {
        public string Message = "";

        public StringEventArgs() : base()
        {
        }

        public StringEventArgs(string msg)
            : this()
        {
            this.Message = msg;
        }
    }
}
