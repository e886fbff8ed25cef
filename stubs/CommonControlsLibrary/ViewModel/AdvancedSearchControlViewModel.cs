// Stand-in for the host's CommonControlsLibrary: AdvancedSearchControlViewModel searches the host's patients on
// several criteria at once and reports the IDs found (or a cleared search) through the AdvancedSearch event.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using BusinessSystemExternalControlsLibrary;
using Himsa.Noah.BusinessAPI;
using NoahSystemCS_SharedLib;
using PatientManagerServer;

namespace CommonControlsLibrary.ViewModel
{
    public class AdvancedSearchControlViewModel : ViewModelBase
    {
        #region Fields

        private readonly BusinessAPI _businessApi;
        private string _patientNo;
        private string _firstName;
        private string _lastName;
        private string _birthDate;
        private string _address;
        private string _zipCode;
        private string _city;
        private ICommand _searchCommand;
        private ICommand _clearButtonCommand;
        private ICommand _closeSearchCommand;

        #endregion

        #region Events

        public event EventHandler<PatientManagerEventArgs> AdvancedSearch;

        #endregion

        #region Constructors

        public AdvancedSearchControlViewModel(BusinessAPI businessApi)
        {
            _businessApi = businessApi;
        }

        #endregion

        #region Properties

        public string PatientNo
        {
            get { return _patientNo; }
            set
            {
                if (_patientNo != value)
                {
                    _patientNo = value;
                    OnPropertyChanged("PatientNo");
                }
            }
        }

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged("FirstName");
                }
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged("LastName");
                }
            }
        }

        /// <summary>
        /// A date (matches that birth date) or part of a date as the current culture writes it.
        /// </summary>
        public string BirthDate
        {
            get { return _birthDate; }
            set
            {
                if (_birthDate != value)
                {
                    _birthDate = value;
                    OnPropertyChanged("BirthDate");
                }
            }
        }

        /// <summary>
        /// Matches any of the three address lines.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set
            {
                if (_address != value)
                {
                    _address = value;
                    OnPropertyChanged("Address");
                }
            }
        }

        public string ZipCode
        {
            get { return _zipCode; }
            set
            {
                if (_zipCode != value)
                {
                    _zipCode = value;
                    OnPropertyChanged("ZipCode");
                }
            }
        }

        public string City
        {
            get { return _city; }
            set
            {
                if (_city != value)
                {
                    _city = value;
                    OnPropertyChanged("City");
                }
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                if (_searchCommand == null)
                {
                    _searchCommand = new DelegateCommand<object>(OnSearchCommand);
                }
                return _searchCommand;
            }
        }

        /// <summary>
        /// Clears every criterion and reports a cleared search (parameter "all").
        /// </summary>
        public ICommand ClearButtonCommand
        {
            get
            {
                if (_clearButtonCommand == null)
                {
                    _clearButtonCommand = new DelegateCommand<object>(OnClearButtonCommand);
                }
                return _clearButtonCommand;
            }
        }

        /// <summary>
        /// Set by the owner of the search popup; the Close button invokes it.
        /// </summary>
        public ICommand CloseSearchCommand
        {
            get { return _closeSearchCommand; }
            set
            {
                if (_closeSearchCommand != value)
                {
                    _closeSearchCommand = value;
                    OnPropertyChanged("CloseSearchCommand");
                }
            }
        }

        #endregion

        #region Methods

        private void OnSearchCommand(object obj)
        {
            try
            {
                if (!HasCriteria())
                {
                    InvokeAdvancedSearch(null);
                    return;
                }

                Noah4Patient[] patients;
                new PatientManager(_businessApi).GetAllNoah4Patients(out patients, null);

                var ids = new List<int>();
                foreach (Noah4Patient patient in patients)
                {
                    if (Matches(patient))
                    {
                        ids.Add(patient.ID);
                    }
                }

                InvokeAdvancedSearch(ids);
                CloseSearchCommand.Execute(obj);
            }
            catch (Exception ex)
            {
                log.Error("CommonControlsLibrary.ViewModel.AdvancedSearchControlViewModel.OnSearchCommand() " + ex);
                throw;
            }
        }

        private void OnClearButtonCommand(object obj)
        {
            PatientNo = null;
            FirstName = null;
            LastName = null;
            BirthDate = null;
            Address = null;
            ZipCode = null;
            City = null;

            InvokeAdvancedSearch(null);
        }

        private void InvokeAdvancedSearch(List<int> patientIDs)
        {
            AdvancedSearch(this, new PatientManagerEventArgs(patientIDs));
        }

        private bool HasCriteria()
        {
            foreach (string criterion in new[] { PatientNo, FirstName, LastName, BirthDate, Address, ZipCode, City })
            {
                if (!string.IsNullOrWhiteSpace(criterion))
                {
                    return true;
                }
            }
            return false;
        }

        private bool Matches(Noah4Patient patient)
        {
            return Contains(patient.PatientNo, PatientNo)
                   && Contains(patient.FirstName, FirstName)
                   && Contains(patient.LastName, LastName)
                   && (Contains(patient.Address1, Address) || Contains(patient.Address2, Address) || Contains(patient.Address3, Address))
                   && Contains(patient.Zip, ZipCode)
                   && Contains(patient.City, City)
                   && MatchesBirthDate(patient.BirthDate, BirthDate);
        }

        private static bool Contains(string value, string criterion)
        {
            if (string.IsNullOrWhiteSpace(criterion))
            {
                return true;
            }
            return value != null && value.IndexOf(criterion.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool MatchesBirthDate(DateTime birthDate, string criterion)
        {
            if (string.IsNullOrWhiteSpace(criterion))
            {
                return true;
            }
            if (birthDate == DateTime.MinValue)
            {
                return false;
            }

            DateTime date;
            if (DateTime.TryParse(criterion.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                return birthDate.Date == date.Date;
            }
            return Contains(birthDate.ToString("d", CultureInfo.CurrentCulture), criterion);
        }

        #endregion
    }
}
