/*
 * Sends three checked events to the PatientResolutionControlViewModel found in DataContext,
 * passing the DataContext of the element that was checked. Those three calls select a patient,
 * show its details or show its sessions. Each handler reads the view model again, and a check is
 * ignored when DataContext is another type.
 */
using System.Windows.Controls;
using System.Windows;
using PatientManagerControlsLibrary.ViewModel;

namespace PatientManagerControlsLibrary.Controls
{
    /// <summary>
    /// Interaction logic for PatientResolutionControl.xaml
    /// </summary>
    public partial class PatientResolutionControl : UserControl
    {
        public PatientResolutionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Refreshed from DataContext by every handler, so it follows DataContext changes; it is
        /// null whenever DataContext is not this view-model type.
        /// </summary>
        private PatientResolutionControlViewModel _viewModel;

        private void SelectPatient_Checked(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as PatientResolutionControlViewModel;
            if (_viewModel != null)
            {
                // The sender is cast without a type check, so these handlers expect
                // FrameworkElement senders.
                _viewModel.SelectPatientCheckedAction(((FrameworkElement)sender).DataContext);
            }
        }

        private void ShowPatientDetails_Checked(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as PatientResolutionControlViewModel;
            if (_viewModel != null)
            {
                _viewModel.ShowPatientDetailsCheckedAction(((FrameworkElement)sender).DataContext);
            }
        }

        private void ShowSessions_Checked(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as PatientResolutionControlViewModel;
            if (_viewModel != null)
            {
                _viewModel.ShowSessionsCheckedAction(((FrameworkElement)sender).DataContext);
            }
        }
    }
}
