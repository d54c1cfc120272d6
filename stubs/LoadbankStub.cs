// Stand-in for the loadbank device (its controller board on TCP port 5767), which
// LoadbankTCPThreadConnection talks to. Not the device's code: it listens on 127.0.0.1, frames
// messages as MsgSys32 does ([u32 cmd][u32 len][payload], little-endian), answers every request
// once with reply command = request + 1, and keeps what it is told (load, IO, config, storage,
// clock, diagnostics mode, emulator config, flash bytes, logs, relay counts) to report it back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NorvoRo.Loadbank;
using NorvoRo.Loadbank.Extracted;

namespace NorvoRo.Stubs {
	public class LoadbankStub : IDisposable {
		// Settings: set before Start.
		public int Port = LoadbankTCPThreadConnection.LOADBANK_SOFTWARE_PORT;
		public int Model = (int)SupportedHWConfigs.LPH100;
		public string Serial = "STUB0001";
		public string Version = "2.0.8";
		/// <summary>Null sends the 74-byte model data of boards that don't report a generation.</summary>
		public uint? BoardGeneration = (uint)BoardRevision.GEN5;
		public byte[] MAC = { 0x02, 0x00, 0x5E, 0x00, 0x00, 0x01 };
		public float BoardTemperatureF = 98.5f;
		public ushort PalVersion = 7;
		public string BootloaderVersion = "BL 1.2.3";
		public uint DirectInputs = 0xA5, ExtendedInputs = 0, WriteFailCount = 3, ReadFailCount = 1;
		public int LogChunk = 4;
		public const uint FlashBlockSize = 1024;

		// State the device keeps.
		public uint IO, Alarms, ExtendedOutputs, DirectOutputs, DiagMode, PageSeconds, LouverSeconds, FlashCrc;
		public int Watts, VARs, Reboots;
		public ushort OperatingVoltage;
		public float Volts = 480f;
		public bool LouversOpening, Flashing;
		public TimeSpan ClockOffset = TimeSpan.Zero;
		public LoadbankConfig Config;
		public ArbitraryStorage Storage;
		public LoadbankSensorConfig SensorConfig = new LoadbankSensorConfig();
		public EmulatorConfigTCP EmuConfig = new EmulatorConfigTCP() { NominalVoltage = 480f, TapPositionWhenNotFromIO = 1 };
		public readonly List<uint> RelayCounts = new List<uint>(new uint[16]);
		public readonly SortedDictionary<uint, byte> Flash = new SortedDictionary<uint, byte>();
		/// <summary>One entry of a log: seconds since 1970 (UTC), and a text (system log) or a reading.</summary>
		public class Rec { public uint Time; public string Text = ""; public float Value; }
		public readonly List<Rec> SysLog = new List<Rec>(), MeterLog = new List<Rec>(), PeriphLog = new List<Rec>();
		/// <summary>Every request command received, in order.</summary>
		public readonly List<uint> Received = new List<uint>();

		readonly object gate = new object();
		readonly Dictionary<uint, Tuple<uint, byte[]>> forced = new Dictionary<uint, Tuple<uint, byte[]>>();
		readonly List<Socket> clients = new List<Socket>();
		TcpListener listener;

		public DateTime Clock { get { return DateTime.UtcNow + ClockOffset; } }
		public int ClientCount { get { lock (clients) return clients.Count(c => c.Connected); } }
		public uint[] ReceivedCopy() { lock (gate) return Received.ToArray(); }

		/// <summary>The next reply to <paramref name="request"/> is this command and payload, once.</summary>
		public void ForceReply(uint request, uint replyCmd, byte[] payload) { lock (gate) forced[request] = Tuple.Create(replyCmd, payload); }

		public byte[] ReadFlash(uint address, int length) {
			lock (gate) return Enumerable.Range(0, length).Select(i => Flash.TryGetValue(address + (uint)i, out byte b) ? b : (byte)0xFF).ToArray();
		}

		public LoadbankStub Start() {
			lock (gate) {
				if (Config == null) Config = new LoadbankConfig() { ConfigVersion = 11, Model = Model, RxSerialNumber = Serial };
				if (Storage == null) Storage = aHardwareConfig.GetAConfigFromModelIndex(Model).tnsDefaultType ?? new ArbitraryStorage();
			}
			listener = new TcpListener(IPAddress.Loopback, Port);
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			TcpListener l = listener;
			new Thread(() => AcceptLoop(l)) { IsBackground = true }.Start();
			return this;
		}

		/// <summary>Stops listening and drops every connection, as a device that loses power.</summary>
		public void Stop() {
			listener?.Stop();
			listener = null;
			lock (clients) { foreach (Socket c in clients) c.Close(); clients.Clear(); }
		}

		public void Dispose() { Stop(); }

		void AcceptLoop(TcpListener l) {
			try {
				while (true) {
					Socket c = l.AcceptSocket();
					c.NoDelay = true;
					lock (clients) clients.Add(c);
					new Thread(() => Serve(c)) { IsBackground = true }.Start();
				}
			} catch (SocketException) { } catch (ObjectDisposedException) { } catch (InvalidOperationException) { }
		}

		void Serve(Socket c) {
			try {
				byte[] hdr;
				while ((hdr = ReadAll(c, 8)) != null) {
					uint cmd = BitConverter.ToUInt32(hdr, 0);
					byte[] data = ReadAll(c, (int)BitConverter.ToUInt32(hdr, 4));
					if (data == null) break;
					uint replyCmd = cmd + 1;
					byte[] reply;
					lock (gate) {
						Received.Add(cmd);
						if (forced.TryGetValue(cmd, out var f)) { forced.Remove(cmd); replyCmd = f.Item1; reply = f.Item2; }
						else reply = Handle(cmd, data);
					}
					c.Send(new MsgSys32().BuildMessage(replyCmd, reply));
				}
			} catch (SocketException) { } catch (ObjectDisposedException) { }
			lock (clients) clients.Remove(c);
			c.Close();
		}

		static byte[] ReadAll(Socket c, int n) {
			byte[] b = new byte[n];
			for (int got = 0, r; got < n; got += r)
				if ((r = c.Receive(b, got, n - got, SocketFlags.None)) <= 0) return null;
			return b;
		}

		static byte[] Cat(params object[] parts) {
			var l = new List<byte>();
			foreach (object p in parts) {
				switch (p) {
					case byte[] b: l.AddRange(b); break;
					case int i: l.AddRange(BitConverter.GetBytes(i)); break;
					case uint u: l.AddRange(BitConverter.GetBytes(u)); break;
					case ushort s: l.AddRange(BitConverter.GetBytes(s)); break;
					case float f: l.AddRange(BitConverter.GetBytes(f)); break;
					case string t: l.AddRange(ByteManip.StringToFixedSizeByteArray(t, 16)); break;
				}
			}
			return l.ToArray();
		}

		static byte[] Text(string t, int size) { return ByteManip.StringToFixedSizeByteArray(t, size); }
		const int OK = (int)ResultStatus.CALL_IS_OK, FAIL = (int)ResultStatus.CALL_IS_FAIL;

		byte[] Handle(uint cmd, byte[] d) {
			uint U(int i) => d.Length >= i + 4 ? BitConverter.ToUInt32(d, i) : 0;
			int I(int i) => (int)U(i);
			switch ((lbCMDS)cmd) {
				case lbCMDS.LBCMD_GET_MODELDATA:
					byte[] lmd = Cat(Model, Serial, MAC, Text(Version, 32), new byte[16]);
					return BoardGeneration.HasValue ? Cat(lmd, BoardGeneration.Value) : lmd;
				case lbCMDS.LBCMD_GET_PAYLOADDATA: return Payload();
				case lbCMDS.LBCMD_GET_CONFIG: return LoadbankConfig.ToBytes(Config);
				case lbCMDS.LBCMD_SET_CONFIG: {
						var c = new LoadbankConfig();
						if (!c.TryParse(d)) return Cat(FAIL);
						Config = c; return Cat(OK);
					}
				case lbCMDS.LBCMD_GET_ARBITRARYSTORAGE: return Cat(OK, Storage.ToBytes());
				case lbCMDS.LBCMD_SET_ARBITRARYSTORAGE: {
						var s = new ArbitraryStorage();
						if (!s.TryParse(d, 0)) return Cat(FAIL);
						Storage = s; return Cat(OK);
					}
				case lbCMDS.LBCMD_SET_DIAGMODE: DiagMode = U(0); return Cat(OK);
				case lbCMDS.LBCMD_GET_DIAGMODE: return Cat(OK, DiagMode);
				case lbCMDS.LBCMD_GET_DATETIME: return Cat(ByteManip.ConvertFromNET(Clock)[0]);
				case lbCMDS.LBCMD_SET_DATETIME: ClockOffset = ByteManip.ConvertToNET(U(0)) - DateTime.UtcNow; return Cat(OK);
				case lbCMDS.LBCMD_SET_SOFTIOSTATE:
					for (int i = 0; i < RelayCounts.Count; i++)
						if ((U(0) & ~IO & (uint)SoftIOBitMask.Switch1 << i) != 0) RelayCounts[i]++;
					IO = U(0); return Cat(OK);
				case lbCMDS.LBCMD_SETLOAD_POWER: Watts = I(0); VARs = I(4); return Cat(OK);
				case lbCMDS.LBCMD_SET_PAGEMODE: PageSeconds = U(0); return Cat(OK);
				case lbCMDS.LBCMD_SET_OPVOLTAGE: OperatingVoltage = d.Length >= 2 ? BitConverter.ToUInt16(d, 0) : (ushort)0; return Cat(OK);
				case lbCMDS.LBCMD_GET_PERIPHCONFIG: return Cat(OK, SensorConfig.ToBytes());
				case lbCMDS.LBCMD_SET_PERIPHCONFIG: SensorConfig.TryParse(Cat(OK, d), 0); return Cat(OK);
				case lbCMDS.LBCMD_GET_LOGENTRY:
					if (U(0) >= SysLog.Count) return Cat((int)ResultStatus.CALL_IS_MAXRECORD);
					return Cat(OK, SysLog[I(0)].Time, Text(SysLog[I(0)].Text, LogEntry.szMessage));
				case lbCMDS.LBCMD_GET_SYSLOGENTRIES: return Chunk(SysLog, I(0), r => Cat(r.Time, Text(r.Text, LogEntry2.szMessage)));
				case lbCMDS.LBCMD_CLEAR_LOGS: SysLog.Clear(); return Cat(OK);
				case lbCMDS.LBCMD_GET_METER_LOG: return Chunk(MeterLog, Math.Max(0, I(0)), MeterEntry);
				case lbCMDS.LBCMD_GET_METERFILE_LOG: return Chunk(Week(MeterLog, I(4), I(8)), I(0), MeterEntry);
				case lbCMDS.LBCMD_CLEAR_METER_LOG: return ClearOneWeek(MeterLog);
				case lbCMDS.LBCMD_GET_PERIPHFILE_LOG: return Chunk(Week(PeriphLog, I(4), I(8)), I(0), PeriphEntry);
				case lbCMDS.LBCMD_CLEAR_PERIPH_LOG: return ClearOneWeek(PeriphLog);
				case lbCMDS.LBCMD_GET_RELAYCOUNTS: return Cat(OK, RelayCounts.SelectMany(v => BitConverter.GetBytes(v)).ToArray());
				case lbCMDS.LBCMD_CLEAR_RELAYCOUNTS:
					if (U(0) >= RelayCounts.Count) return Cat(FAIL);
					RelayCounts[I(0)] = U(4); return Cat(OK);
				case lbCMDS.LBCMD_GET_ONBOARDTEMP: return Cat(OK, BoardTemperatureF);
				case lbCMDS.LBCMD_GET_PALVERSION: return Cat(OK, PalVersion);
				case lbCMDS.LBCMD_GET_BOOTLOADER_VER: return Cat(OK, Text(BootloaderVersion, 32));
				case lbCMDS.LBCMD_SET_DIRECTIO: DirectOutputs = U(0); return Cat(OK);
				case lbCMDS.LBCMD_GET_RELAYSTATUS: return Cat(OK, DirectOutputs);
				case lbCMDS.LBCMD_GETDIRECTINPUTS: return Cat(OK, DirectInputs);
				case lbCMDS.LBCMD_SET_EXTOUTPUTS: ExtendedOutputs = U(0); return Cat(OK);
				case lbCMDS.LBCMD_RESET_FAULT: Alarms = 0; return Cat(OK);
				case lbCMDS.LBCMD_SET_LOUVERS: LouversOpening = U(0) != 0; LouverSeconds = U(4); return Cat(OK);
				case lbCMDS.LBCMD_COMM_TEST: return d;
				case lbCMDS.LBCMD_START_FLASHER: Flashing = true; return Cat(OK);
				case lbCMDS.LBCMD_G5PROGFLASH_START: Flashing = true; FlashCrc = U(0); return Cat(OK);
				case lbCMDS.LBCMD_END_FLASHER: Flashing = false; return Cat(OK);
				case lbCMDS.LBCMD_ERASE_FLASH:
					if (!Flashing) return Cat(FAIL);
					foreach (uint a in Flash.Keys.Where(a => a / FlashBlockSize == U(0) / FlashBlockSize).ToList()) Flash.Remove(a);
					return Cat(OK);
				case lbCMDS.LBCMD_PROGRAM_FLASH:
					if (!Flashing || d.Length < 4) return Cat(FAIL);
					for (int i = 4; i < d.Length; i++) Flash[U(0) + (uint)(i - 4)] = d[i];
					return Cat(OK);
				case lbCMDS.LBCMD_REBOOT: Reboots++; Flashing = false; return Cat(OK);
				case lbCMDS.LBCMD_SET_EMU_VOLTS: Volts = BitConverter.ToSingle(d, 0); return Cat(OK);
				case lbCMDS.LBCMD_SET_EMU_TAPPOS: EmuConfig.TapPositionWhenNotFromIO = I(0); return Cat(OK);
				case lbCMDS.LBCMD_SET_EMU_RMSFUDGE: EmuConfig.useRMSFudge = I(0); EmuConfig.RMSFudge = BitConverter.ToSingle(d, 4); return Cat(OK);
				case lbCMDS.LBCMD_GET_EMU_CONFIG: return EmulatorConfigTCP.ToBytes(EmuConfig);
				case lbCMDS.LBCMD_SET_EMU_CONFIG: {
						var e = new EmulatorConfigTCP();
						if (!EmulatorConfigTCP.TryParse(d, e)) return Cat(FAIL);
						EmuConfig = e; return Cat(OK);
					}
				case lbCMDS.LBCMD_GET_FAILCOUNT: return Cat(WriteFailCount, ReadFailCount);
				default: return Cat(FAIL);
			}
		}

		/// <summary>The 112-byte payload: IO, alarms, 9 meter floats, board temperature, THDs, VAR/VA,
		/// sockets, extended outputs/inputs, commanded W/VAR, operating voltage, applied W/VAR.</summary>
		byte[] Payload() {
			float va = (float)Math.Sqrt((double)Watts * Watts + (double)VARs * VARs);
			float amps = Volts > 0 ? (float)(va / (Math.Sqrt(3) * Volts)) : 0f;
			ushort active = (ushort)Enumerable.Range(0, 16).Count(i => (IO & (uint)SoftIOBitMask.Switch1 << i) != 0);
			return Cat(IO, Alarms, Volts, Volts, Volts, amps, amps, amps, (float)Watts, va > 0 ? Watts / va : 1f, 60f,
				BoardTemperatureF, new byte[24], (float)VARs, va, active, (ushort)16, ExtendedOutputs, ExtendedInputs,
				Watts, VARs, (float)OperatingVoltage, Watts, VARs);
		}

		static byte[] MeterEntry(Rec r) { return Cat(r.Time, Enumerable.Repeat(r.Value, 33).SelectMany(v => BitConverter.GetBytes(v)).ToArray()); }
		static byte[] PeriphEntry(Rec r) { return Cat(r.Time, Enumerable.Repeat((short)(r.Value * 10), 24).SelectMany(v => BitConverter.GetBytes(v)).ToArray()); }

		/// <summary>[status][next index][entries]: up to LogChunk entries from index; the next index is
		/// -1 once a request finds nothing left.</summary>
		byte[] Chunk(List<Rec> log, int index, Func<Rec, byte[]> entry) {
			if (index < 0 || index >= log.Count) return Cat(OK, -1);
			List<Rec> part = log.Skip(index).Take(LogChunk).ToList();
			return Cat(OK, index + part.Count, part.SelectMany(entry).ToArray());
		}

		static Tuple<int, int> YearWeek(uint t) {
			DateTime dt = ByteManip.ConvertToNET(t);
			return Tuple.Create(dt.Year, CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday));
		}

		static List<Rec> Week(List<Rec> log, int year, int week) { return log.Where(r => YearWeek(r.Time).Equals(Tuple.Create(year, week))).ToList(); }

		/// <summary>Deletes the oldest week's file; [status][files left, or -1 when none].</summary>
		static byte[] ClearOneWeek(List<Rec> log) {
			if (log.Count > 0) { var first = YearWeek(log.Min(r => r.Time)); log.RemoveAll(r => YearWeek(r.Time).Equals(first)); }
			int files = log.Select(r => YearWeek(r.Time)).Distinct().Count();
			return Cat(OK, files > 0 ? files : -1);
		}
	}
}
