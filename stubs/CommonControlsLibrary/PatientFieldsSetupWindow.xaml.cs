// Stand-in for the host's CommonControlsLibrary: code-behind of the patient form fields setup window.
using System.Windows;

namespace CommonControlsLibrary
{
    public partial class PatientFieldsSetupWindow : Window
    {
        public PatientFieldsSetupWindow()
        {
            InitializeComponent();
        }
    }
}
