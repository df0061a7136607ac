/*
 * Loads machine and toolhead error names from the errors.json application resource and looks those
 * names up by numeric id. Load must run before any lookup. Until it has run, or if the resource is
 * missing, lookups return null.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using LorneDor.instrumentation.Logging;
using Newtonsoft.Json;

namespace MelsaNex {
	public class JsonErrorProvider : IErrorProvider {
		private ErrorTables _errorTables;
		private INotifier _notifier;

		public JsonErrorProvider(INotifier notifier){
			_notifier = notifier;
		}

		public async Task Load(){
			var resourceUri = new System.Uri("pack://application:,,,/json/errors.json");
			var resourceInfo = Application.GetResourceStream(resourceUri);
			// A missing resource is reported through the notifier and leaves the tables unset.
			if (resourceInfo == null)
			{
			    _notifier.Notify(this, "Unable to load error data.");
			    return;
			}

			using (var s = resourceInfo.Stream){
				using (var sr = new StreamReader(s)){
					var json = sr.ReadToEnd();
					_errorTables = JsonConvert.DeserializeObject<ErrorTables>(json);
				}
			}
		}

		public string GetMachineErrorText(int errorId){
			if (_errorTables == null || _errorTables.machine_errors == null){
				return null;
			}

			// Machine errors take priority, and the toolhead table is searched only when no
			// machine error has the id.
			var error = _errorTables.machine_errors.FirstOrDefault(x => x.id == errorId);
			if (error != null){
				return error.pretty_name;
			}

			var toolhead = _errorTables.toolhead_errors.FirstOrDefault(x => x.id == errorId);
			return toolhead != null ? toolhead.pretty_name : null;
		}
	}
}
