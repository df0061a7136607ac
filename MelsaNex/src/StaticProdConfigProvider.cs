/*
 * Supplies fixed firmware download locations: the manifest URL listing available versions, and the
 * base URL for firmware files.
 */
namespace MelsaNex {
	public class StaticProdConfigProvider : IConfigProvider {
		private const string _firmwareManifestUrl = "https://firmware.example/bwfw/list.json";
		private const string _firmwareBaseUrl = "https://firmware.example/bwfw/";

		public string FirmwareManifestUrl{
			get { return _firmwareManifestUrl; }
		}

		public string FirmwareBaseUrl{
			get { return _firmwareBaseUrl; }
		}
	}
}
