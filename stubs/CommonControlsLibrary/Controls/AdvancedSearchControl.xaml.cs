// Stand-in for the host's CommonControlsLibrary: code-behind of the advanced patient search popup.
using System.Windows.Controls;

namespace CommonControlsLibrary.Controls
{
    public partial class AdvancedSearchControl : UserControl
    {
        public AdvancedSearchControl()
        {
            InitializeComponent();
        }
    }
}
