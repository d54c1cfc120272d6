/*
 * Event data for one received mDNS message: arrival time, sender endpoint, the parsed DNSMessage,
 * and a broadcast flag where null means unknown.
 */
using System;
using System.Net.Sockets;
using System.Net;
using NorvoRo.Loadbank.MDNS;

namespace NorvoRo.Loadbank
{
    public class UDPMDNSMessageEventArgs : EventArgs
    {
        public DateTime Timestamp = DateTime.MinValue;
        public bool? CameOverTheBroadcast = null;
        public IPEndPoint EndPoint = null;
        public DNSMessage Message = new DNSMessage();
    }
}
