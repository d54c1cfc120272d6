using System;
using System.Net;
using NorvoRo.BOOTP;
using NorvoRo.TFTP;

namespace NorvoRo.Loadbank.Emulator
{
    // Common data of all server event messages
    public abstract class baseEventArgs : EventArgs
    {
        public object Tag = null;
        public DateTime Timestamp = DateTime.MinValue;
        public IPEndPoint RemoteEP = null;
    }

    // Provides any and all relevant to a magic packet message
    public class MagicPacketMessageEventArgs : baseEventArgs
    {
    }

    // Provides any and all relevant to a BOOTP message
    public class BOOTPMessageEventArgs : baseEventArgs
    {
        public int InSizeBytes = 0;
        public BOOTPPacket packet = null;
    }

    // Provides the information and source of a TFTP Status Message
    public class TFTPStatusUpdateEventArgs : baseEventArgs
    {
        /// <summary>
        /// Good only when the done report's block number equals the total, i.e. the last block was
        /// acknowledged.
        /// </summary>
        public bool itFinishedGood
        {
            get { return this.FLAG_Done && this.TotalBlocks > 0 && TotalBlocks == BlockNumber; }
        }

        public int BlockNumber = 0;
        public int TotalBlocks = 0;
        public bool FLAG_Done = false;
    }

    // Provides any and all relevant to an error message
    public class ErrorMessageEventArgs : baseEventArgs
    {
        public Exception Error = null;
        public string Message = "";
    }
}
