/*
 * Supplies configuration, and always returns the fixed production settings.
 */
namespace MelsaNex {
	public class ConfigProviderFactory {
		public static IConfigProvider GetProvider(){
			return new StaticProdConfigProvider();
		}
	}
}
