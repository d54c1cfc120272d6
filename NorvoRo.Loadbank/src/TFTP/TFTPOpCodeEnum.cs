/*
 * Opcodes 1 to 5 for TFTP packets, as in the TFTP standard.
 */
namespace NorvoRo.TFTP
{
    public enum TFTPOpCodeEnum
    {
        RRQ = 1,
        WRQ = 2,
        DATA = 3,
        ACK = 4,
        ERROR = 5
    }
}
