/*
 * Holds one firmware image's descriptive strings and raw bytes, formats them for display, parses
 * the build date, and clones the record with or without its bytes.
 */
using NorvoRo.Common.HybridSensors;
using System;
using System.Windows.Forms;

namespace NorvoRo.Loadbank
{
	public class FirmwareInfo
	{
		public string CPU = "";
		public string BuildDate = "";
		public string Version = "";
		public string Filename = "";

		public byte[] FileBytes = new byte[0];

		public override string ToString()
		{
			return (string.Format("[{0}]: {1} {2}", this.CPU, Version, BuildDate));
		}

		public DateTime TryParseBuildDate()
		{
			DateTime dobuild = DateTime.MinValue;
			// An unparsable or empty BuildDate gives DateTime.MinValue.
			if (!DateTime.TryParse(BuildDate, out dobuild))
			{
				dobuild = DateTime.MinValue;
			}
			return dobuild;
		}


		public FirmwareInfo MakeACopy(bool IncludeFileBytes)
		{
			FirmwareInfo copy = new FirmwareInfo();
			copy.CPU = this.CPU;
			copy.BuildDate = this.BuildDate;
			copy.Version = this.Version;
			copy.Filename = this.Filename;

			// Without IncludeFileBytes the copy keeps its own empty array rather than sharing this
			// one.
			if (IncludeFileBytes)
			{
				copy.FileBytes = new byte[this.FileBytes.Length];
				Array.Copy(this.FileBytes, 0, copy.FileBytes, 0, copy.FileBytes.Length);
			}

			return (copy);
		}
	}


}
