/*
 * Reads and writes a temperature device's configuration over TCP port 6606. Each call opens its
 * own socket through Communication, connects with a 2000 timeout, exchanges one MsgSys32 message
 * carrying a TEMPCMD code, then shuts the socket down. Return codes are -1 for an unparsable IP
 * string, -10 when the connection fails or an exception is thrown, and otherwise a result taken
 * from the reply; exceptions are recorded in LastError.
 */
using NorvoRo.Loadbank.Extracted;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace NorvoRo.Loadbank.TemperatureDevice
{
    public static class API
    {
        public const ushort TemperatureDevice_Eth_Port = 6606;

        public enum TEMPCMD : int
        {
            GET_CONFIG = 20000,
            SET_CONFIG = 20002,
        }


        /// <summary>
        /// Holds the latest error message with its timestamp; a successful call does not clear it.
        /// </summary>
        private static string _LastErrorString = "";
        public static string LastError { get { return _LastErrorString; } }

        public static void ReportError(string whatMSG, Exception ee)
        {
            _LastErrorString = string.Format(DateTime.Now.ToString() + " ::: Error {0} threw {1}", whatMSG, ee);
            Debug.WriteLine(_LastErrorString);
        }

        /// <summary>
        /// Returns -1 without any network traffic when strIP is not a valid IP address.
        /// </summary>
        public static int SetConfig(string strIP, TemperatureDeviceConfig config)
        {
            int iRETVAL = -1;
            IPAddress ip = IPAddress.None;
            if (IPAddress.TryParse(strIP, out ip))
            {
                iRETVAL = SetConfig(ip, config);
            }
            return iRETVAL;
        }

        /// <summary>
        /// Sends ProbeID and BroadcastIntervalSeconds as an 8-byte payload; the return value is the
        /// Int32 in the first four bytes of the reply data, read in machine byte order.
        /// </summary>
        public static int SetConfig(IPAddress ip, TemperatureDeviceConfig config)
        {
            int iRETVAL = -10;

            try
            {
                Socket s = Communication.CreateSocket(-1, false);
                int iErr = Communication.TimeoutConnectWithErrorCode(s, ip, TemperatureDevice_Eth_Port, 2000);
                // A nonzero connect result leaves iRETVAL at -10.
                if (iErr == 0)
                {
                    uint uiCommand = (uint)TEMPCMD.SET_CONFIG;
                    List<byte> aryMSG = new List<byte>();
                    config.ToBytes(aryMSG);
                    MsgSys32 msgsys = new MsgSys32();
                    byte[] aryRETDATA = msgsys.WriteReadMessage(s, uiCommand, aryMSG.ToArray(), 1);
                    uint uiReturnedCMD = msgsys.GetCommand(aryRETDATA);
                    byte[] aryTheData = msgsys.GetData(aryRETDATA);
                    iRETVAL = BitConverter.ToInt32(aryTheData, 0);
                }

                s.Shutdown(SocketShutdown.Both);
                s.Close();
                s.Dispose();
            }
            catch (Exception ee)
            {
                ReportError("SetConfig()", ee);
            }
            return iRETVAL;
        }

        /// <summary>
        /// config is null when strIP does not parse.
        /// </summary>
        public static int GetConfig(string strIP, out TemperatureDeviceConfig config)
        {
            int iRETVAL = -1;
            IPAddress ip = IPAddress.None;
            config = null;
            if (IPAddress.TryParse(strIP, out ip))
            {
                iRETVAL = GetConfig(ip, out config);
            }
            return iRETVAL;
        }

        /// <summary>
        /// config is always a new object, so on failure the caller gets default values rather than
        /// null. 0 means the reply parsed and -1 means its data was too short. The request payload
        /// is empty, and the reply data is expected to begin with the 32-byte version text.
        /// </summary>
        public static int GetConfig(IPAddress ip, out TemperatureDeviceConfig config)
        {
            int iRETVAL = -10;
            config = new TemperatureDeviceConfig();

            try
            {
                Socket s = Communication.CreateSocket(-1, false);
                int iErr = Communication.TimeoutConnectWithErrorCode(s, ip, TemperatureDevice_Eth_Port, 2000);
                if (iErr == 0)
                {
                    uint uiCommand = (uint)TEMPCMD.GET_CONFIG;
                    List<byte> aryMSG = new List<byte>();
                    MsgSys32 msgsys = new MsgSys32();
                    byte[] aryRETDATA = msgsys.WriteReadMessage(s, uiCommand, aryMSG.ToArray(), 1);
                    uint uiReturnedCMD = msgsys.GetCommand(aryRETDATA);
                    byte[] aryTheData = msgsys.GetData(aryRETDATA);
                    iRETVAL = config.TryParse(aryTheData, 0, true) ? 0 : -1;
                }

                s.Shutdown(SocketShutdown.Both);
                s.Close();
                s.Dispose();
            }
            catch (Exception ee)
            {
                ReportError("GetConfig()", ee);
            }
            return iRETVAL;
        }
    }
}
