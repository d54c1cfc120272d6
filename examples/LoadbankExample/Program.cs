// Connects to a loadbank, prints its model and payload, sets a load, prints the payload that
// follows, and disconnects.
// Usage: LoadbankExample.exe [address=127.0.0.1] [watts=10000] [vars=0] [port=5767]
using System;
using System.Threading;
using NorvoRo.Loadbank;
using NorvoRo.Loadbank.Extracted;

namespace LoadbankExample {
	static class Program {
		static int Main(string[] args) {
			// The arguments are positional, so giving a port also means giving the address, watts
			// and vars. A value that is not a number makes Parse throw.
			string address = args.Length > 0 ? args[0] : "127.0.0.1";
			int watts = args.Length > 1 ? int.Parse(args[1]) : 10000;
			int vars = args.Length > 2 ? int.Parse(args[2]) : 0;
			ushort port = args.Length > 3 ? ushort.Parse(args[3]) : (ushort)LoadbankTCPThreadConnection.LOADBANK_SOFTWARE_PORT;

			var setupDone = new AutoResetEvent(false);
			var lb = new LoadbankTCPThreadConnection(null, address, port, true, setupDone);
			try {
				// A signal within 10 s is not enough on its own: the socket must also be
				// connected. Otherwise the program reports that no loadbank was found.
				if (!setupDone.WaitOne(10000) || !lb.SocketConnected) {
					Console.Error.WriteLine("No loadbank at " + address + ":" + port);
					return 1;
				}
				Console.WriteLine("== Model");
				Console.Write(lb.LastModel.eToString());
				Console.WriteLine("== Payload");
				Print(lb.LastPayload);

				var setResult = new ManualResetEventSlim();
				var nextPayload = new ManualResetEventSlim();
				object status = null;
				LoadbankPayloadData after = null;
				// Payload events that arrive before the SetLoadPower reply fail the IsSet test and
				// are ignored. Only a payload read after the load was set is printed as "after".
				lb.AsyncResult += (o, e) => {
					if (e.EventType == lbCMDS.LBCMD_SETLOAD_POWER) { status = e.EventObject; setResult.Set(); }
					else if (e.EventType == lbCMDS.LBCMD_GET_PAYLOADDATA && setResult.IsSet) { after = (LoadbankPayloadData)e.EventObject; nextPayload.Set(); }
				};
				var cde = new CountdownEvent(1);
				// The countdown event is passed to SetLoadPower. The program waits up to 5 s for
				// it, and then up to 5 s more for the reply event.
				Console.WriteLine("== SetLoadPower(" + watts + " W, " + vars + " VAR) => " + lb.SetLoadPower(watts, vars, 0, cde));
				if (!cde.Wait(5000) || !setResult.Wait(5000)) { Console.Error.WriteLine("No reply to SetLoadPower"); return 1; }
				Console.WriteLine("   device returned " + status);

				// Asks for a fresh payload. The out value is discarded because the result comes
				// back through AsyncResult.
				lb.GetPayloadData(out _);
				if (!nextPayload.Wait(5000)) { Console.Error.WriteLine("No payload after SetLoadPower"); return 1; }
				Console.WriteLine("== Payload after");
				Print(after);
				return 0;
			} finally {
				lb.Disconnect(true);
				lb.StopThread();
				Console.WriteLine("== Disconnected");
			}
		}

		static void Print(LoadbankPayloadData p) {
			Console.Write(p.eToString());
			// The same payload object is printed twice: once in full through eToString, then as a
			// one-line summary of applied and commanded power and board temperature.
			Console.WriteLine("applied {0} W / {1} VAR, commanded {2} W / {3} VAR, board {4} F", p.appwatts, p.appvars, p.cmdwatts, p.cmdvars, p.TemperatureF);
		}
	}
}
