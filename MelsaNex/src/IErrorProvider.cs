/*
 * Loads the error names and gives a machine error id's readable text.
 */
using System.Threading.Tasks;

namespace MelsaNex {
	public interface IErrorProvider {
		Task Load();
		string GetMachineErrorText(int errorId);
	}
}
