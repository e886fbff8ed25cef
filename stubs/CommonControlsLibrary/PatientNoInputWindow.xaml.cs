// Stand-in for the host's CommonControlsLibrary: code-behind of the patient number input window.
using System.Windows;

namespace CommonControlsLibrary
{
    public partial class PatientNoInputWindow : Window
    {
        public PatientNoInputWindow()
        {
            InitializeComponent();
        }
    }
}
