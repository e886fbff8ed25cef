/*
 * User control whose content comes entirely from XAML; its code loads it.
 */
using System.Windows.Controls;

namespace PatientManagerControlsLibrary.Controls
{
    public partial class ProgressBarControl : UserControl
    {
        public ProgressBarControl()
        {
            InitializeComponent();
        }
    }
}
