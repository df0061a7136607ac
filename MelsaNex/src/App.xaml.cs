using System.Windows;

namespace MelsaNex {
    public partial class App : Application {
    }
}
