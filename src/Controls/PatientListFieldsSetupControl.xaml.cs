/*
 * User control defined wholly in XAML; its code-behind only loads the markup and adds no behavior
 * of its own.
 */
using System.Windows.Controls;
using System.Windows;
using PatientManagerControlsLibrary.ViewModel;

namespace PatientManagerControlsLibrary.Controls
{
    /// <summary>
    /// Interaction logic for PatientListFieldsSetupControl.xaml
    /// </summary>
    public partial class PatientListFieldsSetupControl : UserControl
    {
        public PatientListFieldsSetupControl()
        {
            InitializeComponent();
        }
    }
}
