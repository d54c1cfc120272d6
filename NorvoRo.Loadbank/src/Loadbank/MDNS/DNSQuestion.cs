/*
 * Reads one entry of a DNS question section: the name, which may be compressed, via ParseL, then
 * the big-endian QTYPE and QCLASS, moving the shared index four bytes past the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvoRo.Loadbank.MDNS
{
    public class DNSQuestion : aMDNSbase
    {
        public List<string> aryDomainParts = new List<string>();
        public UInt16 QTYPE = 0;
        public UInt16 QCLASS = 0;

        public DnsRecordTypes RecordType { get { return (DnsRecordTypes)QTYPE; } }
        public DNSClassTypes RecordClass { get { return (DNSClassTypes)QCLASS; } }

        /// <summary>
        /// Joins the labels with dots, e.g. "_http", "_tcp", "local" gives "_http._tcp.local".
        /// </summary>
        public string strDomain => string.Join(".", aryDomainParts.ToArray());

        public void Parse(byte[] buff, ref int idx, int MaxLength)
        {
            DNSQuestion question = this;

            question.aryDomainParts.AddRange(ParseL(buff, ref idx, MaxLength));

            question.QTYPE = aMDNSbase.BUI16(buff, idx);
            idx = idx + 2;
            question.QCLASS = aMDNSbase.BUI16(buff, idx);
            idx = idx + 2;

        }

        public override string ToString()
        {
            return string.Format("[{0}]  [{1}]  [{2}]", strDomain, RecordClass, RecordType);
        }
    }
}
