using System.Windows.Controls;
using System.Windows;
using Microsoft.Windows.Controls;
using PatientManagerControlsLibrary.ViewModel;

namespace PatientManagerControlsLibrary.Controls
{
    /// <summary>
    /// Interaction logic for PatientResolutionControl.xaml
    /// </summary>
    public partial class PatientResolutionControl : UserControl
    {
        public PatientResolutionControl()
        {
            InitializeComponent();
        }
    }
}
