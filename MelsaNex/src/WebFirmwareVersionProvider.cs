/*
 * Downloads the firmware manifest and reports the newest version for a product. The list lives in
 * a static field, so every instance shares the first successful download. Once that download
 * succeeds, later Load calls return immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LorneDor.instrumentation.Logging;
using Newtonsoft.Json;

namespace MelsaNex {
	public class WebFirmwareVersionProvider : IFirmwareVersionProvider{
		private INotifier _notifier;
		private IConfigProvider _config;
	    private static List<FirmwareVersion> _firmwareVersions;

		public WebFirmwareVersionProvider(INotifier notifier = null, IConfigProvider config = null){
			_notifier = notifier ?? NotifierFactory.GetProvider();
			_config = config;
		}

		public async Task Load(){
			if (_firmwareVersions != null){
				return;
			}

			try{
				using (var client = new HttpClient())
				using (var response = await client.GetAsync(_config.FirmwareManifestUrl)){
					response.EnsureSuccessStatusCode();
					var responseString = await response.Content.ReadAsStringAsync();
					_firmwareVersions = JsonConvert.DeserializeObject<List<FirmwareVersion>>(responseString);
				}
			}
			catch (Exception ex){
				_notifier.Notify(this, "Error getting newest firmware versions");
                _notifier.Error("could not download firmware versions", ex);
			}
		}

		public FirmwareVersion GetMostRecentFirmwareInfo(string product){
			if (_firmwareVersions == null){
				return null;
			}

			// Sorts all entries newest first, then takes the first one that matches the product,
			// returning null when none match.
			return _firmwareVersions.OrderByDescending(x => x.manifest.Version).FirstOrDefault(x => x.manifest.product == product);
		}
	}
}
