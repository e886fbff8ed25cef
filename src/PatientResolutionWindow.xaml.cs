using System.Windows;

namespace PatientManagerControlsLibrary
{
    public partial class PatientResolutionWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; behavior comes from markup and the assigned DataContext.
        /// </summary>
        public PatientResolutionWindow()
        {
            InitializeComponent();
        }
    }
}
