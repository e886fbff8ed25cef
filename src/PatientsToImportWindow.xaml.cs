using System.Windows;

namespace PatientManagerControlsLibrary
{
    public partial class PatientsToImportWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; behavior comes from markup and the assigned DataContext.
        /// </summary>
        public PatientsToImportWindow()
        {
            InitializeComponent();
        }
    }
}
