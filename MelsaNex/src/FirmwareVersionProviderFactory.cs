/*
 * Creates the web-based firmware version provider, filling in the default notifier and
 * configuration when callers pass null.
 */
using LorneDor.instrumentation.Logging;

namespace MelsaNex {
	public class FirmwareVersionProviderFactory {
		public static IFirmwareVersionProvider GetProvider(INotifier notifier = null, IConfigProvider config = null){
			return new WebFirmwareVersionProvider(notifier ?? NotifierFactory.GetProvider(), config ?? ConfigProviderFactory.GetProvider());
		}
	}
}
