using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelsaNex {
	/// <summary>
	/// One entry of the firmware manifest's list; filename is the firmware file's name under
	/// FirmwareBaseUrl.
	/// </summary>
	public class FirmwareVersion {
		public FirmwareManifest manifest { get; set; }
		public string filename { get; set; }
	}

	public class FirmwareManifest {
		public string product { get; set; }
		/// <summary>
		/// Compared with Printer.firmware_version, e.g. [1, 5, 0].
		/// </summary>
		public List<int> version { get; set; }

		[JsonIgnore]
		public Version Version {
			get { return new Version(string.Join(".", version)); }
		}
	}
}
