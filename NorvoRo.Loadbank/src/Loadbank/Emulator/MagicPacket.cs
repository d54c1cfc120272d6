/*
 * Builds the 30-byte wake datagram that EmuUpdateServer sends to port 9. It holds six 0xAA marker
 * bytes followed by the target MAC written four times in a row.
 */
namespace NorvoRo.Loadbank.Emulator
{
    public class MagicPacket
    {
        const byte MPACKET_MARKER = 0xAA;
        static int MPACKET_LEN
        {
            get
            {
                return MPACKET_HEADER_LEN + MPACKET_MAC_REP * MPACKET_MAC_LEN;
            }
        }

        const int MPACKET_HEADER_LEN = 6;

        const int MPACKET_MAC_REP = 4;
        const int MPACKET_MAC_LEN = 6;

        /// <summary>
        /// Copies only the first 6 bytes of the MAC, so an array shorter than 6 bytes throws. Total
        /// length is 6 + 4 × 6 = 30.
        /// </summary>
        public static byte[] Build(byte[] pui8MACAddr)
        {
            byte[] pui8Buffer = new byte[MPACKET_LEN];
            int i = 0;
            int j;

            for (i = 0; i < MPACKET_HEADER_LEN; i++)
            {
                pui8Buffer[i] = MPACKET_MARKER;
            }

            int iIndex = MPACKET_HEADER_LEN;
            for (i = 0; i < MPACKET_MAC_REP; i++)
            {
                for (j = 0; j < MPACKET_MAC_LEN; j++)
                {
                    pui8Buffer[iIndex] = pui8MACAddr[j];
                    iIndex++;
                }
            }
            return pui8Buffer;
        }

    }
}
