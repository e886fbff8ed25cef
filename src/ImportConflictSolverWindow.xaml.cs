using System.ComponentModel;
using System.Windows;
using PatientManagerControlsLibrary.ViewModel;

namespace PatientManagerControlsLibrary
{
    public partial class ImportConflictSolverWindow : Window
    {
        public ImportConflictSolverWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every close, however it is triggered, calls DoClose, and closing is never cancelled
        /// here.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var viewModel = DataContext as ImportConflictSolverControlViewModel;
            if (viewModel != null)
            {
                viewModel.DoClose();
            }
        }
    }
}
