/*
 * Turns three checked events into calls on the ImportConflictSolverControlViewModel found in
 * DataContext. Each call receives the DataContext of the element that was checked, which is the
 * item bound to it. The three calls select a patient, show its details, or show its sessions. When
 * DataContext is not that view model, a check is ignored.
 */
using System.Windows.Controls;
using System.Windows;
using PatientManagerControlsLibrary.ViewModel;

namespace PatientManagerControlsLibrary.Controls
{
    public partial class ImportConflictSolverControl : UserControl
    {
        public ImportConflictSolverControl()
        {
            InitializeComponent();
        }

        private void OnSelectPatientChecked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ImportConflictSolverControlViewModel;
            if (viewModel != null)
            {
                // The sender is cast without a type check, so these handlers expect
                // FrameworkElement senders.
                viewModel.SelectPatientCheckedAction(((FrameworkElement)sender).DataContext);
            }
        }

        private void OnShowPatientDetailsChecked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ImportConflictSolverControlViewModel;
            if (viewModel != null)
            {
                viewModel.ShowPatientDetailsCheckedAction(((FrameworkElement)sender).DataContext);
            }
        }

        private void OnShowSessionsChecked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ImportConflictSolverControlViewModel;
            if (viewModel != null)
            {
                viewModel.ShowSessionsCheckedAction(((FrameworkElement)sender).DataContext);
            }
        }
    }
}
