/*
 * Declares the base type, the identifying constant, the default device port and the shared empty
 * payload.
 */
using NorvoRo.Loadbank.Extracted;

namespace NorvoRo.Loadbank
{
    public partial class LoadbankTCPThreadConnection : aTCPThread
    {
        public const string WhatAmI = "iLB";
        public const int LOADBANK_SOFTWARE_PORT = 5767;

        private static byte[] emptyByteArray = new byte[0];
    }
}
