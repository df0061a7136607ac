using System.Collections.Generic;

namespace MelsaNex {
	/// <summary>
	/// The readable names of the printers' error codes, as json/errors.json holds them.
	/// </summary>
	public class ErrorTables {
		public List<ErrorTableEntry> machine_errors { get; set; }
		public List<ErrorTableEntry> toolhead_errors { get; set; }
	}

	public class ErrorTableEntry {
		public int id { get; set; }
		public string pretty_name { get; set; }
	}
}
