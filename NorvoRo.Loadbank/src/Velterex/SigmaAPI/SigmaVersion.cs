/*
 * Holds a gateway's version block of seven 16-bit registers, 14 bytes read high byte first. In
 * order they are the software version, the Modbus map version, two unnamed registers, vendor id,
 * product id and gateway mode. The map version decides which features the gateway supports and
 * whether ToString shows the ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using NorvoRo.Modbus;
using NorvoRo.TFTP;
using NorvoRo.Loadbank;

namespace Velterex.SigmaAPI
{
	public class SigmaVersion:baseSigmaStruct
	{
		public double GatewaySoftwareVersion = 0.0;
		/// <summary>
		/// Formats with at most two decimals before parsing, so 2.13 becomes "2.13", major 2 minor
		/// 13, and 3.0 becomes "3.0".
		/// </summary>
		public System.Version vGatewaySoftwareVersion { get { return new Version(GatewaySoftwareVersion.ToString("0.0#", System.Globalization.CultureInfo.InvariantCulture)); } }
		public UInt16 ModbusMapVersion = 0;
		public UInt16 r3 = 0;
		public UInt16 r4 = 0;
		public UInt16 uiVendorID = 0;
		/// <summary>
		/// Treats the id as two ASCII characters, high byte first, with spaces trimmed; 0x4142
		/// gives "AB".
		/// </summary>
		public string strVendorID {
			get {
				byte[] ary = { 32, 32 };
				char c = (char)( (uiVendorID >> 8) & 0xff);
				char c2 = (char) (uiVendorID & 0xff);
				ary[0] = (byte)c;
				ary[1] = (byte)c2;
				return System.Text.Encoding.ASCII.GetString(ary).Trim();
			}
		}
		public UInt16 uiProductID = 0;
		public UInt16 uiGatewayMode = 0;
		public const int ExpectedBytes = 14;
        
		public bool supportsDeviceID { get { return ((ModbusMapVersion >= 4)); } }
		public bool supportsSensors { get { return ((ModbusMapVersion >=5)); } }
		public bool supportsPaging { get { return ((ModbusMapVersion >= 5)); } }
      
		/// <summary>
		/// ValidParse becomes TRUE only when at least 14 bytes remain from StartingIDX; otherwise
		/// no field changes.
		/// </summary>
		public void ParseBytes(byte[] data, int StartingIDX) {
			int idx = StartingIDX;
            if((data !=null) && ( data.Length - StartingIDX >= ExpectedBytes)) 
            {
               GatewaySoftwareVersion = gUI16(data, idx,100);
				idx += 2;
				ModbusMapVersion = abaseModbus.ToUI16(data, idx);
				idx += 2;
				r3 = abaseModbus.ToUI16(data, idx);
				idx += 2;
				r4 = abaseModbus.ToUI16(data, idx);
				idx += 2;
				uiVendorID = abaseModbus.ToUI16(data, idx);
				idx += 2;
				uiProductID = abaseModbus.ToUI16(data, idx);
				idx += 2;
				uiGatewayMode = abaseModbus.ToUI16(data, idx);
				idx += 2;
                ValidParse = ValidParseEnum.TRUE;
            }
        }
        public byte[] ToBytes() {
			List<byte> retVal = new List<byte>();
            // Stores the version as hundredths, so 1.25 is written as 125, bytes 00 7D.
            retVal.AddRange(abaseModbus.U16ToBytes((ushort)Math.Round(GatewaySoftwareVersion*100)));
            
            retVal.AddRange(abaseModbus.U16ToBytes(ModbusMapVersion));
			retVal.AddRange(abaseModbus.U16ToBytes(r3));
			retVal.AddRange(abaseModbus.U16ToBytes(r4));
			retVal.AddRange(abaseModbus.U16ToBytes(uiVendorID));
			retVal.AddRange(abaseModbus.U16ToBytes(uiProductID));
			retVal.AddRange(abaseModbus.U16ToBytes(uiGatewayMode));
            return retVal.ToArray();
        }
        public override string ToString() {
			string retVal = string.Format("Version: {0}, Map={1}", GatewaySoftwareVersion, ModbusMapVersion);
			// Same threshold as supportsDeviceID.
			if(ModbusMapVersion >= 4)
			{
				retVal += string.Format(", VendorID: 0x{0:X4}, ProductID: 0x{1:X4}",uiVendorID,uiProductID);
			}
			return retVal;
		}
	}
}
