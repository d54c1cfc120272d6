/*
 * Runs EmuUpdateServer against EmulatorStub over loopback. The stub boots with BOOTP, gets back
 * addresses and a file name, then fetches the firmware by TFTP. xUnit builds a new instance for
 * each test, so each test gets its own temp file, network choice and error handler. Dispose stops
 * the server and deletes the file.
 */
using System;
using System.IO;
using System.Net;
using NorvoRo.Loadbank;
using NorvoRo.Loadbank.Emulator;
using NorvoRo.Stubs;
using Xunit;

namespace NorvoRo.Tests {
	/// <summary>EmuUpdateServer on 67/69 (run as root) against the emulator stand-in, on the loopback network.</summary>
	public class EmulatorUpdateTests : IDisposable {
		static readonly NetworkAndIP Loopback8 = new NetworkAndIP(null, IPAddress.Loopback, IPAddress.Parse("255.0.0.0"));
		readonly string bin = Path.GetTempFileName();
		readonly Catch<ErrorMessageEventArgs> errors = new Catch<ErrorMessageEventArgs>();

		public EmulatorUpdateTests() {
			EmuUpdateServer.EmulatorBinLocation = bin;
			EmuUpdateServer.UpdateNetworkChoices(new[] { Loopback8 });
			EmuUpdateServer.ErrorMessage += errors.On;
		}

		public void Dispose() {
			EmuUpdateServer.StopThread();
			EmuUpdateServer.ErrorMessage -= errors.On;
			File.Delete(bin);
		}

		[Fact]
		public void ServesTheFirmwareToTheEmulatorByteForByte() {
			// Seed 6 makes the firmware bytes the same on every run.
			byte[] fw = new byte[1024]; // a multiple of 512: the transfer ends with an empty third block
			new Random(6).NextBytes(fw);
			File.WriteAllBytes(bin, fw);
			byte[] mac = { 0x02, 0x4C, 0x42, 0x00, 0x00, 0x05 };
			var refreshed = new Catch<EventArgs>();
			var bootp = new Catch<BOOTPMessageEventArgs>();
			var tftp = new Catch<TFTPStatusUpdateEventArgs>();
			EmuUpdateServer.FirmwareRefreshed += refreshed.On;
			EmuUpdateServer.BOOTPMessageReceived += bootp.On;
			EmuUpdateServer.TFTPStatusUpdate += tftp.On;
			try {
				using (var emu = new EmulatorStub(mac, Loopback8._Broadcast)) {
					EmuUpdateServer.Start();
					// Waiting for FirmwareRefreshed after Start makes sure the file is loaded
					// before the emulator asks for it.
					refreshed.Next(x => true);
					Assert.Equal(bin, EmuUpdateServer.GetFirmwareInfo().Filename);
					Assert.True(EmuUpdateServer.SendMagicPacket(IPAddress.Loopback, mac));
					Assert.True(emu.Done.WaitOne(10000), "emulator got no file: " + emu.Error);
					Assert.Equal(fw, emu.Received);
					BOOTPMessageEventArgs b = bootp.Next(x => true);
					Assert.Equal(300, b.InSizeBytes);
					Assert.Equal("02-4C-42-00-00-05", b.packet.MACString);
					Assert.Equal((IPAddress.Loopback, IPAddress.Loopback, "emulator.bin"), (emu.Reply.ClientIPBootP, emu.Reply.TFTPServer, emu.Reply.pcFile));
					TFTPStatusUpdateEventArgs done = tftp.Next(x => x.FLAG_Done);
					// 1024 bytes make two full blocks plus the empty end block, 3 in all.
					Assert.Equal(3, done.TotalBlocks);
					Assert.True(done.itFinishedGood);
				}
			} finally {
				EmuUpdateServer.FirmwareRefreshed -= refreshed.On;
				EmuUpdateServer.BOOTPMessageReceived -= bootp.On;
				EmuUpdateServer.TFTPStatusUpdate -= tftp.On;
			}
		}

		[Fact]
		public void BootpFromAnUnknownMacRaisesErrorMessage() {
			File.WriteAllBytes(bin, new byte[700]);
			// No magic packet is sent here, so the stub boots by itself. Its MAC ends in 0x99, and
			// the server finds no match for it.
			using (new EmulatorStub(new byte[] { 0x02, 0x4C, 0x42, 0x00, 0x00, 0x99 }, Loopback8._Broadcast, bootNow: true, sname: "tiva")) {
				EmuUpdateServer.Start();
				// Other errors may come first, so only the No IP Match message is waited for, up
				// to 8 s.
				ErrorMessageEventArgs e = errors.Next(x => x.Message.StartsWith("No IP Match"), 8000);
				Assert.Equal("No IP Match for MAC: 02-4C-42-00-00-99", e.Message);
			}
		}

		[Fact]
		public void AMissingFirmwareFileRaisesErrorMessageAndLeavesNoFirmware() {
			EmuUpdateServer.EmulatorBinLocation = bin + ".missing";
			EmuUpdateServer.RefreshFirmwareFile();
			// A timeout of 0 means the error must already be queued, so RefreshFirmwareFile raised
			// it during the call.
			Assert.Equal("RefreshFirmwareFile(" + bin + ".missing)", errors.Next(x => true, 0).Message);
			Assert.Null(EmuUpdateServer.GetFirmwareInfo());
			byte[] mac = { 0x02, 0x4C, 0x42, 0x00, 0x00, 0x07 };
			using (var emu = new EmulatorStub(mac, Loopback8._Broadcast)) {
				EmuUpdateServer.Start();
				Assert.True(EmuUpdateServer.SendMagicPacket(IPAddress.Loopback, mac));
				// The boot still reaches TFTP, where the missing firmware is reported.
				Assert.Equal("TFTPFile: no firmware loaded", errors.Next(x => x.Message.StartsWith("TFTPFile"), 10000).Message);
			}
		}
	}
}
