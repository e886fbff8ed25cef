using System.Windows.Controls;
using System.Windows;
using PatientManagerControlsLibrary.ViewModel;
using Microsoft.Windows.Controls;

namespace PatientManagerControlsLibrary.Controls
{
    /// <summary>
    /// Interaction logic for PatientsToImportControl.xaml
    /// </summary>
    public partial class PatientsToImportControl : UserControl
    {
        public PatientsToImportControl()
        {
            InitializeComponent();
        }
    }
}
