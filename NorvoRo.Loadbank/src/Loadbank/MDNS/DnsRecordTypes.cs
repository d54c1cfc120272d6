//https://docs.microsoft.com/en-us/windows/desktop/DNS/dns-constants

namespace NorvoRo.Loadbank.MDNS
{
    /// <summary>
    /// Values match the 16-bit DNS record type field; only the types listed here can be named,
    /// others stay plain numbers.
    /// </summary>
    public enum DnsRecordTypes : ushort
    {
        DNS_TYPE_A =    0x01, //A host address.
        DNS_TYPE_NS =   0x02, //An authoritative name server.
        /// <summary>
        /// Leading zeros make these decimal literals, not octal, so CNAME is 5 and SOA is 6.
        /// </summary>
        DNS_TYPE_CNAME =05, //The canonical name for an alias.
        DNS_TYPE_SOA =   06, //The start of a zone of authority.
        DNS_TYPE_WKS =   11, //A well known service description.
        DNS_TYPE_PTR =   12, //A domain name pointer.
        DNS_TYPE_MX =    15, //Mail exchange.
        DNS_TYPE_TXT =   16, //Text strings.
        DNS_TYPE_AAAA =  28, //An IPv6 host address.
        DNS_TYPE_SRV =   33, //Server selection.
    }
}
