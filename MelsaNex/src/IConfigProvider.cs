/*
 * The firmware manifest's URL, and the base URL that firmware filenames are appended to.
 */
namespace MelsaNex {
	public interface IConfigProvider {
		string FirmwareManifestUrl { get; }
		string FirmwareBaseUrl { get; }
	}
}
