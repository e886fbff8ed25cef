/*
 * Lists the patients waiting in the WSI helper to be resolved, and lets the user resolve one of
 * them or all of them in a modal resolution dialog. The constructor loads the pending list
 * straight away. Each resolve reuses a one-time snapshot of every Noah4 patient in the database,
 * shows PatientResolutionWindow, and then reloads the pending list. When the reloaded list is
 * empty, the hosting window is closed, so the commands must receive that Window as their
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using BusinessSystemExternalControlsLibrary;
using CommonControlsLibrary.Model;
using PatientManagerControlsLibrary.Implementation;
using PatientManagerServer;
using log4net;
using NoahSystemCS_SharedLib;
using CommonControlsLibrary;

namespace PatientManagerControlsLibrary.ViewModel
{
    public class PatientsToImportControlViewModel : ViewModelBase
    {
        #region Private Members
        /// <summary>
        /// Replaced as a whole on every reload from the WSI helper, which raises one change
        /// notification rather than per-item updates.
        /// </summary>
        private List<BindablePatientData> _patients;
        private BindablePatientData _selectedPatient;
        private Himsa.Noah.BusinessAPI.BusinessAPI _businessApi;
        private PatientManager _patientManager;
        /// <summary>
        /// Database patient snapshot handed to each resolution dialog. It is filled only on the
        /// first Resolve, guarded by _allPatientsLoaded, so later resolves in the same view model
        /// get the same array.
        /// </summary>
        private Noah4Patient[] _existingDbPatients;
        private bool _allPatientsLoaded;
        /// <summary>
        /// Copied once from the patient manager in the constructor; a later change there does not
        /// reach this view model.
        /// </summary>
        private bool _isAutomaticNumbering;
        private bool _isResolveButtonEnabled;
        private GPDPForWSI _wsiHelper;
        private bool _isResolveAllButtonEnabled;

        #endregion

        #region Public Properties
        public bool IsResolveButtonEnabled
        {
            get
            {
                return _isResolveButtonEnabled;
            }
            set
            {
                if (_isResolveButtonEnabled != value)
                {
                    _isResolveButtonEnabled = value;
                    OnPropertyChanged("IsResolveButtonEnabled");
                }
            }
        }

        public bool IsResolveAllButtonEnabled
        {
            get
            {
                return _isResolveAllButtonEnabled;
            }
            set
            {
                if (_isResolveAllButtonEnabled != value)
                {
                    _isResolveAllButtonEnabled = value;
                    OnPropertyChanged("IsResolveAllButtonEnabled");
                }
            }
        }
        public List<BindablePatientData> Patients
        {
            get 
            {
                return _patients;
            }
            set
            {
                if (_patients != value)
                {
                    _patients = value;
                    OnPropertyChanged("Patients");
                }
            }
        }

        public BindablePatientData SelectedPatient
        {
            get
            {
                return _selectedPatient;
            }
            set
            {
                // Any change of selection, including a change to null, enables Resolve;
                // OnResolveCommand does nothing while no patient is selected.
                if (_selectedPatient != value)
                {
                    IsResolveButtonEnabled = true;
                    _selectedPatient = value;
                    OnPropertyChanged("SelectedPatient");
                }
            }
        }

        #region Commands
        private ICommand _resolveCommand;
        public ICommand ResolveCommand
        {
            get
            {
                if (_resolveCommand == null)
                    _resolveCommand = new DelegateCommand<Object>(OnResolveCommand);

                return _resolveCommand;
            }
        }

        private ICommand _resolveAllCommand;
        public ICommand ResolveAllCommand
        {
            get
            {
                if (_resolveAllCommand == null)
                    _resolveAllCommand = new DelegateCommand<Object>(OnResolveAllCommand);

                return _resolveAllCommand;
            }
        }

        private ICommand _cancelButtonCommand;
        public ICommand CancelButtonCommand
        {
            get
            {
                if (_cancelButtonCommand == null)
                    _cancelButtonCommand = new DelegateCommand<Object>(OnCancelButtonCommand);

                return _cancelButtonCommand;
            }
        }
        #endregion
        #endregion

        #region Constructors
        public PatientsToImportControlViewModel(Himsa.Noah.BusinessAPI.BusinessAPI businessApi, PatientManager patientManager, GPDPForWSI wsiHelper)
        {
            this._businessApi = businessApi;
            this._patientManager = patientManager;
            this._isAutomaticNumbering = _patientManager.isAutomaticNumbering;

            _wsiHelper = wsiHelper;
            // Resolve All starts enabled and is turned off only once no pending patients remain.
            IsResolveAllButtonEnabled = true;
            GetPatientsFromWsiDb();
        }

        private void GetPatientsFromWsiDb()
        {
            List<BindablePatientData> patients = new List<BindablePatientData>();
            BindablePatientData patient;
            // Each pending WSI entry becomes one BindablePatientData, in the order the helper
            // returns them; an empty result gives an empty list, not null.
            List<Noah4WSIPatientActions> wsiPatients =  _wsiHelper.GetPatientToResolve();
            foreach(Noah4WSIPatientActions wsiPatient in wsiPatients)
            {
                patient = new BindablePatientData(wsiPatient);
                patients.Add(patient);
            }
            Patients = patients;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Resolves the given patients through the modal dialog, then refreshes the pending list
        /// and decides whether the host window stays open. sender is the command parameter and is
        /// used only to close that window.
        /// </summary>
        private void Resolve(List<BindablePatientData> patientsToResolve,object sender)
        {
            //Prepare for resolving.
            if (!_allPatientsLoaded)
            {
                // Loaded before the dialog is built because the dialog view model takes the array
                // in its constructor.
                _patientManager.GetAllNoah4Patients(out _existingDbPatients, null);
                _allPatientsLoaded = true;
            }

            PatientResolutionWindow window = new PatientResolutionWindow();
            PatientResolutionControlViewModel resolveControlViewModel = new PatientResolutionControlViewModel(window, patientsToResolve, _existingDbPatients, _isAutomaticNumbering, _businessApi);
            window.DataContext = resolveControlViewModel;
            // ShowDialog blocks until the dialog closes, so the reload below reads the pending set
            // as the resolution step left it.
            window.ShowDialog();
            GetPatientsFromWsiDb();

            // Example: resolving the last of 1 pending patient leaves 0 after the reload, so
            // Resolve All is disabled and the host window closes with DialogResult false. With 3
            // left, only the single-patient Resolve is disabled, until a new selection re-enables
            // it.
            if (Patients.Count == 0)
            {
                IsResolveAllButtonEnabled = false;
                CloseWindow(sender);
                return;
            }
            IsResolveButtonEnabled = false;
        }

        private void CloseWindow(object sender)
        {
            // Setting DialogResult closes a window opened with ShowDialog; sender must be that
            // Window.
            var w = sender as Window;
            w.DialogResult = false;
        }
        #endregion

        #region Private Methods

        private void OnResolveCommand(object sender)
        {
            try
            {
                List<BindablePatientData> patientsToResolve = new List<BindablePatientData>();
                // Wraps the single selection in a list so it goes through the same Resolve path as
                // Resolve All.
                if (SelectedPatient != null)
                {
                    patientsToResolve.Add(SelectedPatient);
                    Resolve(patientsToResolve, sender);
                }
            }
            catch (Exception ex)
            {
                // Logged with the full exception text and rethrown so the caller still sees the
                // failure.
                l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListFieldsSetupControlViewModel::OnResolveCommand() " + ex.ToString());
                throw;
            }
        }
        private void OnResolveAllCommand(object sender)
        {
            try
            {
                // Passes the bound Patients list itself, not a copy, to the resolution dialog.
                Resolve(Patients, sender);
            }
            catch (Exception ex)
            {
                l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListFieldsSetupControlViewModel::OnResolveAllCommand() " + ex.ToString());
                throw;
            }
        }

        private void OnCancelButtonCommand(object sender)
        {
            try
            {
                //Close the window       
                var w = sender as Window;
                // Cancel closes with DialogResult false, the same result CloseWindow gives after
                // the last patient is resolved.
                w.DialogResult = false;
            }
            catch (Exception ex)
            {
                l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListFieldsSetupControlViewModel::OnCancelButtonCommand() " + ex.ToString());
                throw;
            }
        }
        #endregion
    }
}
