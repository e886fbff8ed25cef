/*
 * Holds three visibility flags for data grid columns (first name, last name, first address line).
 * Each flag starts true and calls OnPropertyChanged only when its value actually changes, so
 * anything bound to it is told just once per real change.
 */
using BusinessSystemExternalControlsLibrary;
using Himsa.Noah.BusinessAPI;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;


namespace PatientManagerControlsLibrary.ViewModel
{
    public class DataGridColumnsViewModel : ViewModelBase
    {
        private bool _showFirstName = true;
        public bool ShowFirstName
        {
            get { return _showFirstName; }
            set
            {
                // Skipping the assignment when the value is unchanged keeps a repeated set from
                // raising a change notification; the other two setters follow the same rule.
                if (_showFirstName != value)
                {
                    _showFirstName = value;
                    OnPropertyChanged("ShowFirstName");
                }
            }
        }

        private bool _showLastName = true;
        public bool ShowLastName
        {
            get { return _showLastName; }
            set
            {
                if (_showLastName != value)
                {
                    _showLastName = value;
                    OnPropertyChanged("ShowLastName");
                }
            }

        }

        private bool _showAddress1 = true;
        public bool ShowAddress1
        {
            get { return _showAddress1; }
            set
            {
                if (_showAddress1 != value)
                {
                    _showAddress1 = value;
                    OnPropertyChanged("ShowAddress1");
                }
            }
        }
    }
}
