/*
 * Loads the firmware versions and gives a product's most recent one.
 */
using System.Threading.Tasks;

namespace MelsaNex {
	public interface IFirmwareVersionProvider {
		Task Load();
		FirmwareVersion GetMostRecentFirmwareInfo(string product);
	}
}
