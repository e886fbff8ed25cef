/*
 * User control defined wholly in XAML; its code-behind only loads the markup and adds nothing.
 */
using System.Windows.Controls;
using System.Windows;
using PatientManagerControlsLibrary.ViewModel;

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
