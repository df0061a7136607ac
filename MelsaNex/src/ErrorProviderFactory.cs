/*
 * Builds a JSON-backed error provider, and uses the default notifier when none is passed.
 */
using LorneDor.instrumentation.Logging;

namespace MelsaNex {
	public class ErrorProviderFactory {
		public static IErrorProvider GetProvider(INotifier notifier = null){
			return new JsonErrorProvider(notifier ?? NotifierFactory.GetProvider());
		}
	}
}
