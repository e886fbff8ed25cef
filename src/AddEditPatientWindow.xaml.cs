/*
 * Shows the two grids that an AddEditPatientViewModel from DataContext builds, placing
 * NormalViewGrid and AdvancedViewGrid into the window's two host panels. On Loaded it subscribes
 * to the view model's patient-field and category-field change events. Either event repeats that
 * copy, so the panels follow the view model's current grids. Closing asks the view model whether
 * to cancel, and expanding the advanced area writes a usage log entry.
 */
using PatientManagerControlsLibrary.ViewModel;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using Privevex.Noah.EQATECLog;

namespace PatientManagerControlsLibrary
{
    /// <summary>
    /// Interaction logic for AddEditPatientWindow.xaml
    /// </summary>
    public partial class AddEditPatientWindow : Window
    {
        public AddEditPatientWindow()
        {
            InitializeComponent();
        }

        private AddEditPatientViewModel _vm;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a view model of this type nothing is subscribed and both panels stay empty.
            _vm = DataContext as AddEditPatientViewModel;

            if (_vm != null)
            {
                _vm.PatientFieldsChangedEvent += PatientFieldsChangedEvent;
                _vm.CategoryFieldsChangedEvent += CategoryFieldsChangedEvent;

                LoadData();
            }
        }

        private void LoadData()
        {
            // A UIElement can have only one parent, so both panels are emptied before a grid,
            // possibly the same instance, is added again.
            normalViewGrid.Children.Clear();
            advancedViewGrid.Children.Clear();

            if (_vm.NormalViewGrid != null)
            {
                normalViewGrid.Children.Add(_vm.NormalViewGrid);
            }

            if (_vm.AdvancedViewGrid != null)
            {
                advancedViewGrid.Children.Add(_vm.AdvancedViewGrid);
            }
        }

        private void PatientFieldsChangedEvent(object sender)
        {
            // Each handler adopts the sender as the current view model before rebuilding the
            // panels.
            _vm = sender as AddEditPatientViewModel;
            LoadData();
        }

        private void CategoryFieldsChangedEvent(object sender)
        {
            _vm = sender as AddEditPatientViewModel;
            LoadData();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // DataContext is read again here. Closing goes ahead unless OnWindowClosing returns
            // true.
            _vm = DataContext as AddEditPatientViewModel;

            e.Cancel = false;

            if (_vm != null)
            {
                e.Cancel = _vm.OnWindowClosing(sender);
            }
        }

        private void OnExpanded(object sender, RoutedEventArgs e)
        {
            EQATECLog.NoahGUILog(DataCollectorFeatureLog.PatientAdvancedEditor, null);
        }
    }
}
