using System;
using System.IO;

namespace NorvoRo.Loadbank
{
	public static class Firmware
	{
		/// <summary>
		/// Reads the whole firmware file; null when it can't be read.
		/// </summary>
		public static FirmwareInfo GetInfoForFirmware(string path)
		{
			try
			{
				return new FirmwareInfo() { Filename = path, FileBytes = File.ReadAllBytes(path) };
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
