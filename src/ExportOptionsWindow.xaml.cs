using System.Windows;

namespace PatientManagerControlsLibrary
{
    public partial class ExportOptionsWindow : Window
    {
        /// <summary>
        /// Only loads the XAML; behavior comes from markup and the assigned DataContext.
        /// </summary>
        public ExportOptionsWindow()
        {
            InitializeComponent();
        }
    }
}
