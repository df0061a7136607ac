using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using LorneDor;
using LorneDor.instrumentation.Logging;

namespace MelsaNex {
	/// <summary>
	/// The printers that the provider reports and the one shown in detail. The provider's events come
	/// on the connection's thread and are handed to the UI thread before the views' data is touched.
	/// </summary>
	public class PrinterViewModel : INotifyPropertyChanged {
		private readonly IPrinterProvider _provider;
		private readonly INotifier _notifier;
		private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
		private Printer _selectedPrinter;
		private byte[] _cameraFrame;

		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		public ObservableCollection<Printer> Printers { get; } = new ObservableCollection<Printer>();

		public PrinterViewModel(IPrinterProvider provider, INotifier notifier){
			_provider = provider;
			_notifier = notifier;

			_provider.PortAttachedEvent += (sender, port) => _dispatcher.InvokeAsync(LoadPrinters);
			_provider.PortDetachedEvent += (sender, port) => _dispatcher.InvokeAsync(LoadPrinters);
			_provider.PrinterUpdatedEvent += (sender, printer) => _dispatcher.InvokeAsync(() => UpdatePrinter(printer));
			_provider.CameraFrameReceivedEvent += (sender, frame) => _dispatcher.InvokeAsync(() => {
				if (frame.machine_name == _selectedPrinter?.machine_name){
					CameraFrame = frame.data;
				}
			});

			LoadPrinters();
			FirmwareVersionProviderFactory.GetProvider(_notifier).Load();
		}

		/// <summary>
		/// Null returns to the list. Choosing a printer, not an update of the one shown, requests its
		/// camera stream.
		/// </summary>
		public Printer SelectedPrinter {
			get { return _selectedPrinter; }
			set {
				bool chosen = value != null && value.machine_name != _selectedPrinter?.machine_name;
				_selectedPrinter = value;
				OnPropertyChanged(nameof(SelectedPrinter));
				if (chosen){
					CameraFrame = null;
					_ = Try("Error requesting the camera stream.", () => _provider.RequestCameraStreamAsync(value.machine_name, Path.GetTempPath()));
				}
			}
		}

		/// <summary>
		/// The latest camera frame of the printer shown, for CameraFrameConverter.
		/// </summary>
		public byte[] CameraFrame {
			get { return _cameraFrame; }
			private set {
				_cameraFrame = value;
				OnPropertyChanged(nameof(CameraFrame));
			}
		}

		/// <summary>
		/// Uploads the newest firmware for the printer's product; with download true it is first
		/// fetched into the temp folder.
		/// </summary>
		public Task UpdateSelectedPrinterFirmware(bool download){
			var printer = SelectedPrinter;
			return Try("Error updating the firmware.", async () => {
				var versions = FirmwareVersionProviderFactory.GetProvider(_notifier);
				await versions.Load();
				var product = new FirmwareUpdateVisibilityConverter().GetManifestPrinterType(printer);
				var firmware = versions.GetMostRecentFirmwareInfo(product);
				if (firmware == null){
					_notifier.Notify(this, "No firmware is known for this printer.");
					return;
				}

				var fileName = Path.Combine(Path.GetTempPath(), firmware.filename);
				if (download){
					using (var client = new HttpClient()){
						File.WriteAllBytes(fileName, await client.GetByteArrayAsync(ConfigProviderFactory.GetProvider().FirmwareBaseUrl + firmware.filename));
					}
				}
				await _provider.StartUploadFirmwareJobAsync(printer.machine_name, fileName);
			});
		}

		public Task AttachSelectedPrinterExtruder(){
			var printer = SelectedPrinter;
			return Try("Error attaching the extruder.", () => _provider.LoadToolHeadAsync(printer.machine_name, 0));
		}

		public Task DismissSelectedPrinterError(){
			var printer = SelectedPrinter;
			return Try("Error dismissing the printer error.", () => _provider.ErrorAckAsync(printer.machine_name, printer.current_process.error.code.ToString()));
		}

		private Task LoadPrinters(){
			return Try("Error loading the printers.", async () => {
				var printers = await _provider.GetPrintersAsync();
				Printers.Clear();
				foreach (var printer in printers){
					Printers.Add(printer);
				}
			});
		}

		private void UpdatePrinter(Printer printer){
			var old = Printers.FirstOrDefault(p => p.machine_name == printer.machine_name);
			if (old != null){
				Printers[Printers.IndexOf(old)] = printer;
			}
			if (printer.machine_name == _selectedPrinter?.machine_name){
				SelectedPrinter = printer;
			}
		}

		/// <summary>
		/// Failures reach the user through the notifier, as the rest of the code does.
		/// </summary>
		private async Task Try(string failure, Func<Task> action){
			try{
				await action();
			}
			catch (Exception ex){
				_notifier.Notify(this, failure);
				_notifier.Error(failure, ex);
			}
		}

		private void OnPropertyChanged(string propertyName){
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
