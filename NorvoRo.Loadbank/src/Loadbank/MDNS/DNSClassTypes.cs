namespace NorvoRo.Loadbank.MDNS
{
    /// <summary>
    /// Values match the DNS class field, a 16-bit word in each record.
    /// </summary>
    public enum DNSClassTypes : ushort
    {
        IN = 1, /*Internet*/
        CS = 2, /*obsolete*/
        CH = 3, /*Chaosnet*/
        HS = 4,/*Hesoid*/
    }

}
