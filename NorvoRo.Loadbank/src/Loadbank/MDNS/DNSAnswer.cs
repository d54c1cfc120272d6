/*
 * Holds one parsed DNS resource record. Parse reads the owner name into aryDomainParts and the
 * TYPE, then fills only the PTR, SRV or TXT holder that matches the type; the other holders keep
 * their defaults. The caller passes idx by reference and gets it back just past this record, ready
 * for the next one in the same buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvoRo.Loadbank.MDNS
{
    /// <summary>
    /// Filled only for PTR records: the name the record points to, joined with dots.
    /// </summary>
    public class DNSRecordPTR
    {
        public string strLabel = "";
    }

    public class DNSRecordSRV
    {
        /// <summary>
        /// Filled only for SRV records; stays 0 for every other type.
        /// </summary>
        public UInt16 Port = 0;
    }

    public class DNSRecordTXT
    {
        /// <summary>
        /// Filled only for TXT records, with one entry for each length-prefixed string in the
        /// RDATA.
        /// </summary>
        public List<string> aryLabels = new List<string>();
    }

    /// <summary>
    /// One resource record (RFC 1035 4.1.3): name, type, class, TTL, RDLENGTH and RDATA.
    /// </summary>
    public class DNSAnswer : aMDNSbase
    {
        public List<string> aryDomainParts = new List<string>();
        public UInt16 TYPE = 0;

        public DNSRecordPTR recPTR = new DNSRecordPTR();
        public DNSRecordSRV recSRV = new DNSRecordSRV();
        public DNSRecordTXT recTXT = new DNSRecordTXT();

        public DnsRecordTypes RecordType { get { return (DnsRecordTypes)TYPE; } }

        /// <summary>
        /// For example, parts "a", "b" and "local" give "a.b.local"; no parts give an empty string.
        /// </summary>
        public string strDomain => string.Join(".", aryDomainParts.ToArray());

        /// <summary>
        /// Advances idx past the name, the 10 fixed bytes and the RDATA.
        /// </summary>
        public void Parse(byte[] buff, ref int idx, int MaxLength)
        {
            aryDomainParts.AddRange(ParseL(buff, ref idx, MaxLength));

            // TYPE is read at idx before idx moves. The next step then skips TYPE (2), class (2)
            // and TTL (4), which is 8 bytes.
            TYPE = aMDNSbase.BUI16(buff, idx);
            // Class (2) and TTL (4) are not kept.
            idx = idx + 8;
            // For example, with TYPE at 20, the class is at 22, the TTL at 24..27, RDLENGTH at
            // 28..29, and rdStart is 30.
            int rdLength = aMDNSbase.BUI16(buff, idx);
            idx = idx + 2;
            int rdStart = idx;

            switch (RecordType)
            {
                case DnsRecordTypes.DNS_TYPE_PTR:
                    recPTR.strLabel = string.Join(".", ParseL(buff, ref idx, MaxLength));
                    break;
                case DnsRecordTypes.DNS_TYPE_SRV:
                    // Priority (2) and weight (2) come before the port.
                    recSRV.Port = aMDNSbase.BUI16(buff, rdStart + 4);
                    break;
                case DnsRecordTypes.DNS_TYPE_TXT:
                    // Each TXT string is one length byte followed by that many ASCII bytes. For
                    // example, 03 'a' 'b' 'c' adds "abc" and moves idx on by 4.
                    while (idx < rdStart + rdLength)
                    {
                        int len = buff[idx];
                        idx = idx + 1;
                        recTXT.aryLabels.Add(System.Text.Encoding.ASCII.GetString(buff, idx, len));
                        idx = idx + len;
                    }
                    break;
            }
            // Sets idx from RDLENGTH, whatever the case read. This also skips the SRV case, which
            // never moves idx, and record types with no case.
            idx = rdStart + rdLength;
        }

        public override string ToString()
        {
            return string.Format("[{0}]  [{1}]", strDomain, RecordType);
        }
    }
}
