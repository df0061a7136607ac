using System.Windows.Controls;

namespace MelsaNex {
    /// <summary>
    /// Interaction logic for BotList.xaml
    /// </summary>
    public partial class BotList : UserControl {
        /// <summary>
        /// Code-behind holds no logic; the list is driven entirely by bindings.
        /// </summary>
        public BotList(){
            InitializeComponent();
        }
    }
}
