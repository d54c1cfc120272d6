/*
 * Builds and parses Modbus TCP frames: a seven-byte header (transaction ID, protocol, length, unit
 * address) followed by the message bytes held in Message. ParseBytes fills the header and Message
 * from a buffer, after which ParseMessageAsRequest or ParseMessageAsResponse hands Message to the
 * PDU parsers. ToResponse and ToErrorResponse answer a parsed frame by copying its transaction ID,
 * protocol and unit address, while the static frame factories start from scratch with protocol 0.
 * Each builder sets Length to one more than the message size, because Length counts the unit
 * address plus the message.
 */
using NorvoRo.Modbus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorvoRo.Modbus
{
	//ModbusTCP PDU
	public class ModbusTCP : NorvoRo.Modbus.abaseModbus
	{
		/// <summary>
		/// Header size: two bytes each for transaction ID, protocol and length, plus one for the
		/// unit address.
		/// </summary>
		public const int MinSize = 7;

		public ushort TransactionID = 0;
		public ushort Protocol = 0;
		public ushort Length = 0;
		public byte UnitAddress = 0x01;
		public byte[] Message = new byte[0];

		/// <summary>
		/// Length is written as stored, so callers must keep it equal to 1 + Message.Length.
		/// </summary>
		public byte[] ToBytes()
		{
			List<byte> List = new List<byte>();
			List.AddRange(NorvoRo.Modbus.ModbusTCP.U16ToBytes(this.TransactionID));
			List.AddRange(NorvoRo.Modbus.ModbusTCP.U16ToBytes(this.Protocol));
			List.AddRange(NorvoRo.Modbus.ModbusTCP.U16ToBytes(this.Length));
			List.Add(this.UnitAddress);
			List.AddRange(this.Message);
			return List.ToArray();
		}

		public bool ParseBytes(byte[] payload, int startindex = 0)
		{
			bool isOK = false;
			// Rejects null or fewer than seven bytes from startindex; header fields are assigned
			// before the message-length check, so they are already overwritten if that later check
			// fails.
			if (payload != null && !(payload.Length < startindex + MinSize ))
			{
				isOK = true;
				int index = startindex;

				this.TransactionID = NorvoRo.Modbus.abaseModbus.ToUI16(payload, index);
				index += 2;

				this.Protocol = NorvoRo.Modbus.ModbusTCP.ToUI16(payload, index);
				index += 2;

				this.Length = NorvoRo.Modbus.ModbusTCP.ToUI16(payload, index);
				index += 2;

				this.UnitAddress = payload[index];
				index += 1;

				// The message is Length - 1 bytes. Example: Length 6 at startindex 0 needs 7 + 5 =
				// 12 ≤ payload.Length. A Length of 0 or 1 leaves Message as it was.
				if (this.Length > 1)
				{
					int mlength = this.Length - 1;
					if (((mlength + index) <= payload.Length))
					{
						this.Message = new byte[mlength];
						Array.Copy(payload, index, Message, 0, this.Message.Length);
					}
					else
					{
						isOK = false;
					}
				}
			}
			return (isOK);
		}

		/// <summary>
		/// Returns null when Message is empty; otherwise parsing starts at the function-code byte.
		/// </summary>
		public NorvoRo.Modbus.RequestPDU ParseMessageAsRequest()
		{
			NorvoRo.Modbus.RequestPDU PDU = null;
			if (this.Message.Length > 0)
			{
				PDU = NorvoRo.Modbus.RequestPDU.Parse(this.Message, 0);
			}
			return (PDU);
		}
		public NorvoRo.Modbus.ResponsePDU ParseMessageAsResponse()
		{
			NorvoRo.Modbus.ResponsePDU PDU = null;
			if (this.Message.Length > 0)
			{
				PDU = NorvoRo.Modbus.ResponsePDU.Parse(this.Message, 0);
			}
			return (PDU);
		}

		public ModbusTCP ToErrorResponse(ExceptionCode ec)
		{
			ModbusTCP m = new ModbusTCP();
			m.TransactionID = this.TransactionID;

			m.Protocol = this.Protocol;

			// One byte of unit address plus the two-byte error PDU.
			m.Length = 3; 

			m.UnitAddress = this.UnitAddress;

			// An empty message yields function code 0 in the error reply.
			byte CMD = (this.Message.Length == 0) ? (byte)0 : Message[0];
			m.Message = NorvoRo.Modbus.ModbusTCP.CreateErrorPDU((NorvoRo.Modbus.Func)CMD, ec);

			return (m);
		}

		public ModbusTCP ToResponse(ResponsePDU PDU)
		{
			ModbusTCP m = new ModbusTCP();
			m.TransactionID = this.TransactionID;
			m.Protocol = this.Protocol;
			m.UnitAddress = this.UnitAddress;

			m.Message = PDU.ToBytes();
			m.Length = (ushort)(1 + m.Message.Length);

			return (m);
		}

		public static byte[] CreateErrorPDU(Func CMD, ExceptionCode ec)
		{
			// Setting the high bit marks an exception reply, so a function code of 0x03 becomes
			// 0x83.
			byte pdufunc = (byte)(0x80 | (byte)CMD);

			return (new byte[] {
				pdufunc,
				(byte)ec
			});
		}

		public static ModbusTCP CreateHoldingRegisterResponse(
			ushort TransactionID
			, byte DeviceAddress
			, byte[] msgdata)
		{
			List<byte> Message = new List<byte>();
			Message.Add((byte)NorvoRo.Modbus.Func.READ_HOLDING_REGISTERS);
			// The byte count is cast to a byte, so data longer than 255 bytes wraps. Example: 4
			// data bytes give a 6-byte message and Length 7.
			Message.Add((byte)(msgdata.Length));
			Message.AddRange(msgdata);

			NorvoRo.Modbus.ModbusTCP m = new NorvoRo.Modbus.ModbusTCP();
			m.TransactionID = TransactionID;
			m.Protocol = 0; // Modbus
			m.UnitAddress = DeviceAddress;
			m.Message = Message.ToArray();
			m.Length = (ushort)(1 + m.Message.Length);

			return (m);
		}

		public static ModbusTCP CreateInputRegisterResponse(
			ushort TransactionID
			, byte DeviceAddress
			, byte[] msgdata)
		{
			List<byte> Message = new List<byte>();
			Message.Add((byte)NorvoRo.Modbus.Func.READ_INPUT_REGISTERS);
			Message.Add((byte)(msgdata.Length));
			Message.AddRange(msgdata);

			NorvoRo.Modbus.ModbusTCP m = new NorvoRo.Modbus.ModbusTCP();
			m.TransactionID = TransactionID;
			m.Protocol = 0; // Modbus
			m.UnitAddress = DeviceAddress;
			m.Message = Message.ToArray();
			m.Length = (ushort)(1 + m.Message.Length);

			return (m);
		}

		public static ModbusTCP CreateWriteRegisterResponse(
			  ushort TransactionID
			, byte DeviceAddress
			, WriteMultipleRequestPDU reqPDU)
		{
			// The reply echoes the request's Address and Count.
			WriteMultipleResponsePDU pdu = new WriteMultipleResponsePDU(reqPDU.Address, reqPDU.Count);

			NorvoRo.Modbus.ModbusTCP m = new NorvoRo.Modbus.ModbusTCP();
			m.TransactionID = TransactionID;
			m.Protocol = 0; // Modbus
			m.UnitAddress = DeviceAddress;
			m.Message = pdu.ToBytes();
			m.Length = (ushort)(1 + m.Message.Length);

			return (m);
		}

		public static ModbusTCP CreateReadDeviceIDPDURequest(
			ushort TransactionID
			, byte DeviceAddress
			, ReadDeviceIDPDU reqPDU)
		{
			// Request factories wrap the given PDU's bytes in a header for the given transaction
			// ID and unit address.
			ReadDeviceIDPDU pdu = reqPDU;

			NorvoRo.Modbus.ModbusTCP m = new NorvoRo.Modbus.ModbusTCP();
			m.TransactionID = TransactionID;
			m.Protocol = 0; // Modbus
			m.UnitAddress = DeviceAddress;
			m.Message = pdu.ToBytes();
			m.Length = (ushort)(1 + m.Message.Length);

			return (m);
		}

		public static ModbusTCP CreateReadHoldingRequest(
			ushort TransactionID
			, byte DeviceAddress
			, ReadHoldingRequestPDU reqPDU)
		{
			ReadHoldingRequestPDU pdu = reqPDU;

			NorvoRo.Modbus.ModbusTCP m = new NorvoRo.Modbus.ModbusTCP();
			m.TransactionID = TransactionID;
			m.Protocol = 0; // Modbus
			m.UnitAddress = DeviceAddress;
			m.Message = pdu.ToBytes();
			m.Length = (ushort)(1 + m.Message.Length);

			return (m);
		}


		public static ModbusTCP CreateWriteMultipleRequest(
			ushort TransactionID
			, byte DeviceAddress
			, WriteMultipleRequestPDU reqPDU)
		{
			WriteMultipleRequestPDU pdu = reqPDU;

			NorvoRo.Modbus.ModbusTCP m = new NorvoRo.Modbus.ModbusTCP();
			m.TransactionID = TransactionID;
			m.Protocol = 0; // Modbus
			m.UnitAddress = DeviceAddress;
			m.Message = pdu.ToBytes();
			m.Length = (ushort)(1 + m.Message.Length);

			return (m);
		}

	}

}
