/*
 * Runs a modal patient-import dialog. The constructor starts a background thread that reads an
 * .nha, .nhax or .csv file, compares each incoming patient with every patient already in the
 * database, and then imports them. For each conflict, the thread publishes the incoming patient
 * and the ranked candidates to bound properties. It then blocks on a shared AutoResetEvent until a
 * UI command records a merge, replace, new or skip choice and signals. Merge-all and replace-all
 * flags let later conflicts pass without waiting, and chosen target patients are locked for the
 * run and unlocked at the end or on cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using BusinessSystemExternalControlsLibrary;
using System.Windows.Input;
using PatientManagerServer.ImportExport;
using System.Windows;
using Himsa.Noah.BusinessAPI;
using NoahSystemCS_SharedLib;
using CommonControlsLibrary.Controls;
using System.Windows.Threading;
using PatientManagerServer;
using CommonControlsLibrary.Model;
using System.Threading;
using System.IO;
using System.Security;
using BusinessSystemExternalControlsLibrary.Implementation;
using log4net;

namespace PatientManagerControlsLibrary.ViewModel
{
    /// <summary>
    /// This class holds both the bound dialog state and the worker logic. The import thread and the
    /// UI thread share _autoEvent, _isCancel, _isMergeAll, _isReplaceAll and
    /// _currentImportedPatient, so SetImportOption must write the option before it signals the
    /// worker.
    /// </summary>
    public class ImportConflictSolverControlViewModel : ViewModelBase
    {
        #region Properties & Variables

        /// <summary>
        /// Passed as the country code to the NHA reader and to each NHA patient import. The CSV and
        /// NHAX paths do not use it.
        /// </summary>
        internal const int DEFAULT_COUNTRY_CODE = 1033;

        /// <summary>
        /// Passed as the language code alongside DEFAULT_COUNTRY_CODE, in that argument order, to
        /// GetNoah4PatientDirectory and ImportPatient on the NHA path.
        /// </summary>
        internal const int DEFAULT_LANGUAGE_CODE = 1033;

        private List<CommonControlsLibrary.Model.BindableSessionData> _sessionList;
        /// <summary>
        /// The sessions of the candidate picked for the sessions view. The setter compares
        /// references, so each fresh list from GetSessionsData raises a change notification.
        /// </summary>
        public List<CommonControlsLibrary.Model.BindableSessionData> SessionList
        {
            get { return _sessionList; }
            set
            {
                if (_sessionList != value)
                {
                    _sessionList = value;
                    OnPropertyChanged("SessionList");
                }
            }
        }

        private bool _isSessionsVisible;
        /// <summary>
        /// The show handlers always set this opposite to IsPatientDetailsVisible, so the dialog
        /// shows either the candidate's sessions panel or its details panel.
        /// </summary>
        public bool IsSessionsVisible
        {
            get { return _isSessionsVisible; }
            set
            {
                if (_isSessionsVisible != value)
                {
                    _isSessionsVisible = value;
                    OnPropertyChanged("IsSessionsVisible");
                }
            }
        }

        private string _internalPatientDetails;
        /// <summary>
        /// All patient details eg.FirstName,MiddleName,etc
        /// </summary>
        public string InternalPatientDetails
        {
            get { return _internalPatientDetails; }
            set
            {
                if (_internalPatientDetails != value)
                {
                    _internalPatientDetails = value;
                    OnPropertyChanged("InternalPatientDetails");
                }
            }
        }

        /// <summary>
        /// Progress Bar Header And Description 
        /// </summary>
        public ProgressBarControlViewModel ProgressBarControl { get; set; }

        /// <summary>
        /// This flag allows the operator to resolve conflicts
        /// </summary>
        private bool _isConflictResolvingButtonsEnabled;
        /// <summary>
        /// PerformMergeOrReplaceAll turns this on just before the worker blocks on _autoEvent and
        /// restores the previous value afterwards. Merge-all and replace-all turn it off, and
        /// cancel turns it back on.
        /// </summary>
        public bool IsConflictResolvingButtonsEnabled
        {
            get { return _isConflictResolvingButtonsEnabled; }
            set
            {
                if (_isConflictResolvingButtonsEnabled != value)
                {
                    _isConflictResolvingButtonsEnabled = value;
                    OnPropertyChanged("IsConflictResolvingButtonsEnabled");
                }
            }
        }

        private bool _bUseNhaPatternMatch = true;
        /// <summary>
        /// NhaxImport passes this as the flag that lets LocateNhaxPatientImportConflicts fall back
        /// to name matching when an incoming GUID is not in the database. NHA and CSV imports
        /// always pass true instead.
        /// </summary>
        public bool UseNhaPatternMatch
        {
            get { return _bUseNhaPatternMatch; }
            set
            {
                if (_bUseNhaPatternMatch != value)
                {
                    _bUseNhaPatternMatch = value;
                    OnPropertyChanged("UseNhaPatternMatch");
                }
            }
        }

        private bool _isFinishImportEnable=true;
        /// <summary>
        /// Starts true, and the constructor sets it false before starting the worker. The worker's
        /// finally block and the cancel command set it true again, so the finish button becomes
        /// usable only when the worker ends or the run is cancelled.
        /// </summary>
        public bool IsFinishImportEnable
        {
            get { return _isFinishImportEnable; }
            set
            {
                if (_isFinishImportEnable != value)
                {
                    _isFinishImportEnable = value;
                    OnPropertyChanged("IsFinishImportEnable");
                }
            }
        }

        /// <summary>
        /// If a conflict was found, this will be set to true
        /// </summary>
        private bool _isConflictFound;
        /// <summary>
        /// Set true when ResolveNhaxPatientImportConflicts receives at least one conflict, and
        /// reset to false by ClearOptions after the last one.
        /// </summary>
        public bool IsConflictFound
        {
            get { return _isConflictFound; }
            set
            {
                if (_isConflictFound != value)
                {
                    _isConflictFound = value;
                    OnPropertyChanged("IsConflictFound");
                }
            }
        }

        /// <summary>
        /// This flag switches between the progress bar and the buttons under it
        /// </summary>
        private bool _showProgressBar;
        /// <summary>
        /// Callers that need the bar during a long load save this value, force it to true and then
        /// restore it, as around GetNoah4PatientDirectory and GetAllNoah4Patients.
        /// </summary>
        public bool ShowProgressBar
        {
            get { return _showProgressBar; }
            set
            {
                if (_showProgressBar != value)
                {
                    _showProgressBar = value;
                    OnPropertyChanged("ShowProgressBar");
                }
            }
        }

        /// <summary>
        /// If this flag is set, the program will import or resolve conflict.
        /// If this flag is false the buttons to resolve conflicts is enabled
        /// </summary>
        private bool _isReadyForImport;
        /// <summary>
        /// The constructor sets this true before starting the worker and false right after.
        /// LocateNhaxPatientImportConflicts sets it true once all conflicts have an option.
        /// </summary>
        public bool IsReadyForImport
        {
            get { return _isReadyForImport; }
            set
            {
                if (_isReadyForImport != value)
                {
                    _isReadyForImport = value;
                    OnPropertyChanged("IsReadyForImport");
                }
            }
        }

        /// <summary>
        /// List of patients with conslicting details to the imported patient
        /// </summary>
        private List<PatientDetail> _patientDetails;
        /// <summary>
        /// Rebuilt for each conflict from the ranked candidate list.
        /// SetImportOptionForCurrentImportedPatient takes the target ID from the entry whose
        /// IsChecked is true, and ClearOptions sets this to null after the last conflict.
        /// </summary>
        public List<PatientDetail> PatientDetails
        {
            get { return _patientDetails; }
            set
            {
                if (_patientDetails != value)
                {
                    _patientDetails = value;
                    OnPropertyChanged("PatientDetails");
                }
            }
        }

        /// <summary>
        /// Imported patient 's detail
        /// </summary>
        private string _importedPatientDetails;
        /// <summary>
        /// Multi-line text built by GetImportedPatientDetails for the patient being resolved.
        /// ClearOptions sets it to null.
        /// </summary>
        public string ImportedPatientDetails
        {
            get { return _importedPatientDetails; }
            set
            {
                if (_importedPatientDetails != value)
                {
                    _importedPatientDetails = value;
                    OnPropertyChanged("ImportedPatientDetails");
                }
            }
        }

        /// <summary>
        /// This is description to inform the operator of the number of patients,conflicts and conflicts resolved
        /// </summary>
        private string _conflictResolutionDesc;
        /// <summary>
        /// Written only through UpdateDescription, on the UI thread.
        /// ResolveNhaxPatientImportConflicts reads it once as a prefix and appends its progress
        /// text to it.
        /// </summary>
        public string ConflictResolutionDesc
        {
            get { return _conflictResolutionDesc; }
            set
            {
                if (_conflictResolutionDesc != value)
                {
                    _conflictResolutionDesc = value;
                    OnPropertyChanged("ConflictResolutionDesc");
                }
            }
        }

        /// <summary>
        /// Total patients to import
        /// </summary>
        private int _patientsToImport;
        /// <summary>
        /// Set to the number of entries read from the file, including patients that are later
        /// skipped.
        /// </summary>
        public int PatientsToImport
        {
            get { return _patientsToImport; }
            set
            {
                if (_patientsToImport != value)
                {
                    _patientsToImport = value;
                    OnPropertyChanged("PatientsToImport");
                }
            }
        }

        /// <summary>
        /// Max number of possilbe conflicts
        /// </summary>
        private int _conflictedPatients;
        /// <summary>
        /// Counts incoming patients that got at least one candidate. An incoming patient merged
        /// directly because its GUID matched a database patient is not counted.
        /// </summary>
        public int ConflictedPatients
        {
            get { return _conflictedPatients; }
            set
            {
                if (_conflictedPatients != value)
                {
                    _conflictedPatients = value;
                    OnPropertyChanged("ConflictedPatients");
                }
            }
        }

        /// <summary>
        /// Progress Description - number of conflicts resolved out of the total number of conflicts 
        /// </summary>
        private int _conflictResolvedPatients;
        /// <summary>
        /// Running count of conflicts handled, raised once per conflict whatever option was chosen.
        /// </summary>
        public int ConflictResolvedPatients
        {
            get { return _conflictResolvedPatients; }
            set
            {
                if (_conflictResolvedPatients != value)
                {
                    _conflictResolvedPatients = value;
                    OnPropertyChanged("ConflictResolvedPatients");
                }
            }
        }

        /// <summary>
        /// Total number of patients imported
        /// </summary>
        private int _patientsImported;
        /// <summary>
        /// Number of patients handed to the importer so far. Skipped patients do not raise it, so a
        /// run of 5 patients with 2 skipped ends at 3.
        /// </summary>
        public int PatientsImported
        {
            get { return _patientsImported; }
            set
            {
                if (_patientsImported != value)
                {
                    _patientsImported = value;
                    OnPropertyChanged("PatientsImported");
                }
            }
        }

        /// <summary>
        /// Total number of patients skipped
        /// </summary>
        private int _skippedPatients;
        /// <summary>
        /// Raised only during conflict resolution, for each conflicted patient whose option is SKIP
        /// after the choice, the lock prompt and the renumbering prompt. Skips made by the
        /// patient-number prompt inside the import loops are not counted.
        /// </summary>
        public int SkippedPatients
        {
            get { return _skippedPatients; }
            set
            {
                if (_skippedPatients != value)
                {
                    _skippedPatients = value;
                    OnPropertyChanged("SkippedPatients");
                }
            }
        }

        /// <summary>
        /// this is the text which appears in the cancel button. Its contents changes to 'Finish' when import is successfull
        /// </summary>
        private string _cancelButtonText;
        /// <summary>
        /// Starts as the localized cancel text set by the constructor. It becomes the localized
        /// finish text when LocateNhaxPatientImportConflicts completes.
        /// </summary>
        public string CancelButtonText
        {
            get { return _cancelButtonText; }
            set
            {
                if (_cancelButtonText != value)
                {
                    _cancelButtonText = value;
                    OnPropertyChanged("CancelButtonText");
                }
            }
        }

        private bool _isPatientDetailsVisible;
        /// <summary>
        /// Counterpart of IsSessionsVisible. GetConflictingPatientsDetail also turns it on for the
        /// first candidate of each conflict.
        /// </summary>
        public bool IsPatientDetailsVisible
        {
            get { return _isPatientDetailsVisible; }
            set
            {
                if (_isPatientDetailsVisible != value)
                {
                    _isPatientDetailsVisible = value;
                    OnPropertyChanged("IsPatientDetailsVisible");
                }
            }
        }

        /// <summary>
        /// The three action properties are assigned once in the constructor. Each handler casts the
        /// argument it receives to PatientDetail.
        /// </summary>
        public Action<object> ShowPatientDetailsCheckedAction { get; private set; }

        public Action<object> ShowSessionsCheckedAction { get; private set; }

        public Action<object> SelectPatientCheckedAction { get; private set; }
        #endregion

        #region Commands
        private ICommand _mergeButtonCommand;
        /// <summary>
        /// Each command getter creates its DelegateCommand on first access and returns that same
        /// instance afterwards. The merge, replace, new and skip handlers all end in
        /// SetImportOption, which releases the waiting worker.
        /// </summary>
        public ICommand MergeButtonCommand
        {
            get
            {
                if (_mergeButtonCommand == null)
                {
                    _mergeButtonCommand = new DelegateCommand<object>(OnMergeCommand, false);
                }

                return _mergeButtonCommand;
            }
        }

        private ICommand _mergeAllButtonCommand;
        /// <summary>
        /// Sets _isMergeAll before signalling, so PerformMergeOrReplaceAll applies NO_NEW_PATIENTID
        /// to the current conflict and every later one, and the resolution buttons are turned off.
        /// </summary>
        public ICommand MergeAllButtonCommand
        {
            get
            {
                if (_mergeAllButtonCommand == null)
                {
                    _mergeAllButtonCommand = new DelegateCommand<object>(OnMergeAllCommand, false);
                }

                return _mergeAllButtonCommand;
            }
        }

        private ICommand _replaceButtonCommand;
        public ICommand ReplaceButtonCommand
        {
            get
            {
                if (_replaceButtonCommand == null)
                {
                    _replaceButtonCommand = new DelegateCommand<object>(OnReplaceCommand, false);
                }

                return _replaceButtonCommand;
            }
        }

        private ICommand _replaceAllButtonCommand;
        /// <summary>
        /// Like merge-all, but sets _isReplaceAll, which makes PerformMergeOrReplaceAll apply
        /// NEW_PATIENTID from here on.
        /// </summary>
        public ICommand ReplaceAllButtonCommand
        {
            get
            {
                if (_replaceAllButtonCommand == null)
                {
                    _replaceAllButtonCommand = new DelegateCommand<object>(OnReplaceAllCommand, false);
                }

                return _replaceAllButtonCommand;
            }
        }

        private ICommand _newButtonCommand;
        public ICommand NewButtonCommand
        {
            get
            {
                if (_newButtonCommand == null)
                {
                    _newButtonCommand = new DelegateCommand<object>(OnNewCommand, false);
                }

                return _newButtonCommand;
            }
        }

        private ICommand _skipButtonCommand;
        public ICommand SkipButtonCommand
        {
            get
            {
                if (_skipButtonCommand == null)
                {
                    _skipButtonCommand = new DelegateCommand<object>(OnSkipCommand, false);
                }

                return _skipButtonCommand;
            }
        }

        private ICommand _cancelButtonCommand;
        /// <summary>
        /// Executed with the dialog Window as its parameter, both from the view and from the worker
        /// through the dispatcher.
        /// </summary>
        public ICommand CancelButtonCommand
        {
            get
            {
                if (_cancelButtonCommand == null)
                {
                    _cancelButtonCommand = new DelegateCommand<object>(OnCancelCommand, false);
                }

                return _cancelButtonCommand;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Marks the details of the PatientDetail passed by the view as selected.
        /// </summary>
        void OnSelectPatientCheckedAction(object obj)
        {
            var patient = obj as PatientDetail;
            patient.IsCheckedPatientDetails = true;
        }

        /// <summary>
        /// Shows the given candidate's description and hides the sessions panel.
        /// </summary>
        void OnShowPatientDetailsCheckedAction(object obj)
        {
            var patient = obj as PatientDetail;
            InternalPatientDetails = patient.Description;
            IsPatientDetailsVisible = true;
            IsSessionsVisible = false;
        }

        /// <summary>
        /// Builds the session tree for one database patient. It reads the sessions with
        /// SYS_READ_SESSIONS_BY_PATID, then reads each session's actions with
        /// SYS_READ_ACTIONS_BY_SESID and turns every action into one line of text. Returns an empty
        /// list when the handler yields no session array. A session whose action result is not an
        /// array keeps Actions unset.
        /// </summary>
        public List<BindableSessionData> GetSessionsData(int patientID)
        {
            var newSessionList = new List<BindableSessionData>();

            NoahSystemCS_SharedLib.Noah4Session[] sessions =
                        DatabaseCommandHandler(new NoahSystemCS_SharedLib.Noah4SystemCommand()
                        {
                            Command = Noah4SystemCommandEnum.SYS_READ_SESSIONS_BY_PATID,
                            Data = patientID
                        }) as NoahSystemCS_SharedLib.Noah4Session[];

            if (sessions != null)
            {
                foreach (Noah4Session s in sessions)
                {
                    var session = new CommonControlsLibrary.Model.BindableSessionData();
                    session.CreateDate = s.CreateDate;
                    session.ID = s.ID;
                    session.PatientID = s.PatientID;
                    NoahSystemCS_SharedLib.Noah4Action[] actions =
                                   DatabaseCommandHandler(new NoahSystemCS_SharedLib.Noah4SystemCommand()
                                   {
                                       Command = Noah4SystemCommandEnum.SYS_READ_ACTIONS_BY_SESID,
                                       Data = s.ID
                                   }) as NoahSystemCS_SharedLib.Noah4Action[];

                    if (actions != null)
                    {
                        List<BindableActionData> actionlist = new List<BindableActionData>();
                        foreach (Noah4Action a in actions)
                        {
                            BindableActionData act = new BindableActionData();
                            // A module found directly or through an alias supplies both the
                            // manufacturer name and the module name.
                            Module module = GetModuleByAction(a);
                            string manufacturer = "";
                            string moduleName = "";
                            if (module != null)
                            {
                                manufacturer = module.Manufacturer.Name;
                                moduleName = module.Name;
                            }
                            else //if the module doesnot exist, determine manufacturer by manufacturer code passed in the moduleid
                            {
                                // The manufacturer code is the upper 16 bits of ModuleID, so
                                // 0x00070042 shifted right by 16 gives 7. That code is searched in
                                // the business API's manufacturer list, and manufacturer stays
                                // empty if nothing matches.
                                int manufacturercode = a.ModuleID >> 16;
                                foreach (var m in _businessApi.Manufactures)
                                {
                                    if (m.Code == manufacturercode)
                                    {
                                        manufacturer = m.Name;
                                        break;
                                    }
                                }
                            }

                            // ActionDetails is assembled from the initials, then ':' and the
                            // manufacturer, then ' - ' and the module name, or the action
                            // description when there is no module name. Initials "AB",
                            // manufacturer "M" and module "Fit" give "AB:M - Fit". An action with
                            // no initials, no known manufacturer and description "Test" gives " -
                            // Test".
                            if (!string.IsNullOrWhiteSpace(a.UserInitials))
                            {
                                act.ActionDetails += a.UserInitials;
                            }
                            if (!string.IsNullOrWhiteSpace(manufacturer))
                            {
                                act.ActionDetails += ":" + manufacturer;
                            }
                            if (!string.IsNullOrWhiteSpace(moduleName))
                            {
                                act.ActionDetails += " - " + moduleName;
                            }
                            else
                            {
                                act.ActionDetails += " - " + a.Description;
                            }
                            actionlist.Add(act);
                        }
                        session.Actions = actionlist;
                    }
                    newSessionList.Add(session);
                }
            }
            return newSessionList;
        }

        /// <summary>
        /// Finds the corresponding module for the action using the ModuleID
        /// </summary>
        /// <param name="act"></param>
        /// <returns></returns>
        private Module GetModuleByAction(NoahSystemCS_SharedLib.Noah4Action act)
        {
            // Looks first for a module with the same ModuleID. Failing that, it finds an alias
            // whose CanReplaceModuleID equals the action's ModuleID and returns the module that
            // alias names. The first match in list order wins, and null means neither step
            // matched, which makes GetSessionsData fall back to the manufacturer code.
            foreach (Module m in _businessApi.Modules)
            {
                if (m.ModuleID == act.ModuleID)
                {
                    return m;
                }
            }

            foreach (ModuleAlias ma in _businessApi.ModuleAliases)
            {
                if (ma.CanReplaceModuleID == act.ModuleID)
                {
                    foreach (Module m in _businessApi.Modules)
                    {
                        if (m.ModuleID == ma.ModuleID)
                        {
                            return m;
                        }
                    }
                }
            }
            return null;
        }

        void OnShowSessionsCheckedAction(object obj)
        {
            // Reloads the sessions from the database on every call instead of reusing
            // patient.SessionsData. A null argument leaves SessionList null but still switches the
            // panels.
            var patient = obj as PatientDetail;
            SessionList = null;
            if (patient != null)
            {
                patient.SessionsData = GetSessionsData(patient.ID);
                SessionList = patient.SessionsData;
            }
            IsSessionsVisible = true;
            IsPatientDetailsVisible = false;
        }

        void OnMergeCommand(object obj)
        {
            // Records NO_NEW_PATIENTID for the current incoming patient, with the checked
            // candidate's ID as forcedid.
            SetImportOption(NativeImportOptions.NO_NEW_PATIENTID);
        }

        void OnMergeAllCommand(object obj)
        {
            _isMergeAll = true;
            SetImportOption(NativeImportOptions.NO_NEW_PATIENTID);
            IsConflictResolvingButtonsEnabled = false;
        }

        void OnReplaceCommand(object obj)
        {
            // Records NEW_PATIENTID. forcedid still gets the checked candidate's ID, which the
            // renumbering check later compares with the owner of the patient number.
            SetImportOption(NativeImportOptions.NEW_PATIENTID);
        }

        void OnReplaceAllCommand(object obj)
        {
            _isReplaceAll = true;
            SetImportOption(NativeImportOptions.NEW_PATIENTID);
            IsConflictResolvingButtonsEnabled = false;
        }

        void OnNewCommand(object obj)
        {
            // Records OVERWRITE_NEW. Later steps reset forcedid to 0 for this option, so any
            // existing owner of the patient number triggers the renumbering prompt, and no lock is
            // taken.
            SetImportOption(NativeImportOptions.OVERWRITE_NEW);
        }

        void OnSkipCommand(object obj)
        {
            // Records SKIP, which leaves the patient out of locking, out of the import count and
            // out of the import loop.
            SetImportOption(NativeImportOptions.SKIP);
        }

        void OnCancelCommand(object obj)
        {
            // Returns early when the dialog already has a false DialogResult, which is the case
            // when the worker re-runs this command through CloseWindowIfRequired or its error
            // handler after the window was cancelled. Otherwise it flags cancel and releases a
            // worker waiting on _autoEvent, then closes and nulls that event. Finally it sets
            // DialogResult to false, which closes the modal window.
            Window window = obj as Window;
            if (window.DialogResult.HasValue && !window.DialogResult.Value)
            {
                return;
            }
            _isCancel = true;
            IsConflictResolvingButtonsEnabled = true;
            IsFinishImportEnable = true;
            if (_autoEvent != null)
            {
                _autoEvent.Set();
                _autoEvent.Close();
                _autoEvent = null;
            }
            window.DialogResult = false;
        }
        #endregion

        #region Operations

        public void ImportPatients(string fileName)
        {
            try
            {
                // The import runs on a new thread, so the constructor returns and the dialog can
                // show while the worker blocks waiting for user choices.
                _importThread = new Thread(new ThreadStart(delegate ()
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(fileName))
                        {
                            return;
                        }

                        //These must come before the CSV or NHax import.
                        _isAutomaticNumbering = _patientmanager.isAutomaticNumbering;

                        // The extension is lower-cased before the switch, so FILE.NHAX is handled
                        // as .nhax. Any other extension throws the resource-keyed
                        // ArgumentException caught below.
                        var extensiontype = System.IO.Path.GetExtension(fileName).ToLower();
                        switch (extensiontype)
                        {
                            case ".nha":
                                NhaImport(fileName);
                                break;
                            case ".nhax":
                                NhaxImport(fileName);
                                break;
                            case ".csv":
                                CsvImport(fileName);
                                break;
                            default: throw new ArgumentException("ErrorMessagesRes:tbInvalidImportFileExtension");
                        }
                    }
                    catch (Exception ex)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                        {
                            string msg = ex.Message;

                            // A message containing the 'ErrorMessagesRes:' marker is used whole as
                            // a resource name, localized, and formatted with the file name as the
                            // only argument. Other messages are shown unchanged. A cancel always
                            // follows, which closes the dialog.
                            if (ex.Message.Contains("ErrorMessagesRes:"))
                            {
                                msg = DefaultConfigurationData.GetResourceByName(msg);
                                msg = String.Format(msg, fileName);
                            }
                            BusinessSystemExternalControlsLibrary.Controls.CustomMessageBox.Show(msg);
                            CancelButtonCommand.Execute(_conflictSolverWindow);
                        }));

                    }
                    finally
                    {
                        // Runs however the worker ends, including an early return for an empty
                        // file name, so the finish button is re-enabled in every case.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                        {
                            IsFinishImportEnable = true;
                        }));
                    }
                }));
                _importThread.Start();
            }
            catch (Exception e)

            {
                // Only failures while creating or starting the thread reach this handler, because
                // the worker catches its own exceptions.
                ImportWizardControlViewModelLogger.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ImportConflictSolverControlViewModel.ImportPatients() {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Imports an NHA file in three phases. It reads the patient sections and builds directory
        /// entries with progress, then locates and resolves conflicts with name fallback always on,
        /// then imports every patient whose option is not SKIP. Per-patient exceptions are logged
        /// and counted rather than ending the run. When the file has no patient sections, neither
        /// finalize nor FinalizeImportSettings runs; the using block still disposes the importer.
        /// </summary>
        private void NhaImport(string fileName)
        {
            try
            {
                using (NHA_Import nhaimport = new NHA_Import(fileName, _businessApi, _isAutomaticNumbering))
                {
                    int current = 0;
                    string message = "";
                    bool firstSectionRead = false;

                    // Resource lookups go through a synchronous Invoke on the UI thread, so
                    // message already holds the localized text when UpdateDescription runs.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                    {
                        message = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbCheckingPatientsForConflicts");
                    }));

                    UpdateDescription(message);

                    PatientSectionClientInfo[] ps = nhaimport.GetPatientInfo();

                    _nhaImportPatients = new List<Noah4PatientDirectory>();

                    if (ps != null && ps.Count() > 0)
                    {
                        PatientsToImport = ps.Count();

                        // The bar is forced visible while the directory is built, so that Progress
                        // updates can be seen, and then restored.
                        bool showProgressBar = ShowProgressBar;
                        ShowProgressBar = true;
                        List<Noah4PatientDirectory> patients = nhaimport.GetNoah4PatientDirectory(DEFAULT_COUNTRY_CODE, DEFAULT_LANGUAGE_CODE, new NHA_Import.Progress(Progress));
                        ShowProgressBar = showProgressBar;

                        //Compares the contents of the nha with the contents of the database
                        LocateNhaxPatientImportConflicts(patients, true);
                        int importErrorCount = 0;
                        // Counted after conflict resolution, because resolution can turn patients
                        // into SKIP. With 10 patients of which 3 were skipped, the bar maximum
                        // becomes 7.
                        int patientstoimport = patients.Where(p => !(p.ImportOption == NativeImportOptions.SKIP)).Count();
                        // This also creates a fresh, unsignalled _autoEvent. The conflict step
                        // closed and nulled the previous one.
                        message = UpdateImportProperties(patientstoimport);

                        foreach (Noah4PatientDirectory patient in patients)
                        {
                            // When _stopImport is set, the worker waits for a signal on _autoEvent
                            // before handling the next patient.
                            if (_stopImport)
                            {
                                _autoEvent.WaitOne();
                            }

                            // Cancel is checked once per patient. The importer is finalized and
                            // every lock taken so far is released before returning, so
                            // FinalizeImportSettings and the success text are not reached.
                            if (_isCancel)
                            {
                                nhaimport.NHA_ImportFinalize(true);
                                UnlockPatients();
                                return;
                            }

                            // OVERWRITE_NEW imports as a patient unrelated to any candidate, so
                            // the target ID chosen during resolution is dropped.
                            if (patient.ImportOption == NativeImportOptions.OVERWRITE_NEW)
                            {
                                patient.forcedid = 0;
                            }
                            switch (patient.ImportOption)
                            {
                                case NativeImportOptions.OVERWRITE_NEW:
                                case NativeImportOptions.NEW_PATIENTID:

                                    // With manual numbering, a new patient must not take a number
                                    // owned by another patient. A lookup result of 0 is treated as
                                    // no owner. A nonzero ID that differs from forcedid opens the
                                    // number input dialog modally on the UI thread; a changed
                                    // number is forced through, and an unchanged one turns the
                                    // patient into SKIP so the next switch passes it by.
                                    if (!_isAutomaticNumbering)
                                    {
                                        var pid = (int)DatabaseCommandHandler(new NoahSystemCS_SharedLib.Noah4SystemCommand()
                                        {
                                            Command = Noah4SystemCommandEnum.SYS_READ_PATIENTID_BY_PATNO,
                                            Data = patient.PatientNo
                                        });

                                        if (pid != 0 && pid != patient.forcedid)
                                        {
                                            patient.ID = patient.forcedid;

                                            var tmpimportedPatient = patient;

                                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                                            {
                                                CommonControlsLibrary.PatientNoInputWindow patientNoInputWindow = new CommonControlsLibrary.PatientNoInputWindow();
                                                var patientNoInputViewModel = new CommonControlsLibrary.ViewModel.PatientNoInputControlViewModel(_businessApi, tmpimportedPatient);
                                                patientNoInputWindow.DataContext = patientNoInputViewModel;

                                                var old = tmpimportedPatient.PatientNo;
                                                patientNoInputWindow.ShowDialog();
                                                if (old != tmpimportedPatient.PatientNo)
                                                {
                                                    tmpimportedPatient.ForceUseThisPatientNo = true;
                                                }
                                                else
                                                {
                                                    tmpimportedPatient.ImportOption = NativeImportOptions.SKIP;
                                                }


                                            }));

                                        }
                                    }
                                    break;
                            };

                            switch (patient.ImportOption)
                            {
                                case NativeImportOptions.OVERWRITE_NEW:
                                case NativeImportOptions.NEW_PATIENTID:
                                case NativeImportOptions.NO_NEW_PATIENTID:
                                    // The user section of the file is read once, just before the
                                    // first patient that is actually imported, so a file in which
                                    // every patient is skipped never reads it.
                                    if (!firstSectionRead)
                                    {
                                        nhaimport.NHA_ImportUserSection();
                                        firstSectionRead = true;
                                    }
                                    // The header is formatted with the current count and the bar
                                    // maximum, once before and once after each import. With a
                                    // maximum of 4, the first patient shows 0 and then 1.
                                    UpdateProgressBar(String.Format(message, current, ProgressBarControl.MaxValue), current);
                                    current++;
                                    try
                                    {
                                        //Start of patient import
                                        var oldCursor = SetCursor(System.Windows.Input.Cursors.Wait);
                                        // An exception from ImportPatient passes through the
                                        // finally and is counted by the catch below, so the loop
                                        // continues with the next patient.
                                        try { nhaimport.ImportPatient(patient, DEFAULT_COUNTRY_CODE, DEFAULT_LANGUAGE_CODE); }
                                        finally { SetCursor(oldCursor); } //Cursor always set back to old value
                                    }
                                    catch (Exception ex)
                                    {
                                        ImportWizardControlViewModelLogger.log.Error($"NhaImport error on Patient : {patient.PatientNo}, {patient.FirstName}, {patient.LastName}, {patient.BirthDate}", ex);
                                        importErrorCount++;
                                    }
                                    UpdateProgressBar(String.Format(message, current, ProgressBarControl.MaxValue), current);
                                    break;
                            }

                            // Written on every iteration, including skipped ones, so it always
                            // equals the number of patients handed to the importer.
                            PatientsImported = current;
                        }

                        // Errors the importer recorded internally are added to the ones caught
                        // here before deciding whether to report.
                        importErrorCount += nhaimport.importerrors;

                        nhaimport.NHA_ImportFinalize(true);
                        FinalizeImportSettings();
                        if (importErrorCount > 0)
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                            {
                                // Runs after FinalizeImportSettings, so this error text replaces
                                // the success message written there.
                                ProgressBarControl.ProgressBarDesc = String.Format("The import had {0} errors, see the log file for further information please", importErrorCount);
                            }));
                        }
                    }
                }
            }
            catch (Exception e)

            {
                ImportWizardControlViewModelLogger.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ImportConflictSolverControlViewModel.NhaImport() {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Imports an NHAX file: it reads the patient directory, locates and resolves conflicts
        /// using UseNhaPatternMatch for the name fallback, then imports every non-SKIP patient.
        /// There is no per-patient catch here, so an exception from a single ImportPatient leaves
        /// through the outer catch and reaches the worker's error handler. Finalize and
        /// FinalizeImportSettings run even when the file holds no patients.
        /// </summary>
        private void NhaxImport(string fileName)//This imports Nhax
        {
            try
            {
                using (Nhax_Import nhaximport = new Nhax_Import(fileName, _businessApi, _isAutomaticNumbering))
                {
                    int current = 0;
                    string message = "";
                    int patientID = 0;
                    bool firstSectionRead = false;

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                    {
                        message = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbCheckingPatientsForConflicts");
                    }));
                    UpdateDescription(message);

                    List<Noah4PatientDirectory> patients = nhaximport.GetPatientDirectory();

                    // With an empty or null directory, the conflict and import steps are skipped,
                    // but the importer is still finalized below.
                    if (patients != null && patients.Count() > 0)
                    {
                        PatientsToImport = patients.Count();
                        LocateNhaxPatientImportConflicts(patients, _bUseNhaPatternMatch);
                        int patientstoimport = patients.Where(p => !(p.ImportOption == NativeImportOptions.SKIP)).Count();
                        message = UpdateImportProperties(patientstoimport);

                        foreach (Noah4PatientDirectory patient in patients)
                        {
                            if (_stopImport)
                            {
                                _autoEvent.WaitOne();
                            }

                            if (_isCancel)
                            {
                                nhaximport.NHAx_ImportFinalize(true);
                                UnlockPatients();
                                return;
                            }

                            if (patient.ImportOption == NativeImportOptions.OVERWRITE_NEW)
                            {
                                patient.forcedid = 0;
                            }
                            switch (patient.ImportOption)
                            {
                                case NativeImportOptions.OVERWRITE_NEW:
                                case NativeImportOptions.NEW_PATIENTID:

                                    // Same renumbering rule as in NhaImport. A changed number is
                                    // forced through, and an unchanged one turns the patient into
                                    // SKIP before the import switch.
                                    if (!_isAutomaticNumbering)
                                    {
                                        var pid = (int)DatabaseCommandHandler(new NoahSystemCS_SharedLib.Noah4SystemCommand()
                                        {
                                            Command = Noah4SystemCommandEnum.SYS_READ_PATIENTID_BY_PATNO,
                                            Data = patient.PatientNo
                                        });

                                        if (pid != 0 && pid != patient.forcedid)
                                        {
                                            patient.ID = patient.forcedid;

                                            var tmpimportedPatient = patient;

                                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                                            {
                                                CommonControlsLibrary.PatientNoInputWindow patientNoInputWindow = new CommonControlsLibrary.PatientNoInputWindow();
                                                var patientNoInputViewModel = new CommonControlsLibrary.ViewModel.PatientNoInputControlViewModel(_businessApi, tmpimportedPatient);
                                                patientNoInputWindow.DataContext = patientNoInputViewModel;

                                                var old = tmpimportedPatient.PatientNo;
                                                patientNoInputWindow.ShowDialog();
                                                if (old != tmpimportedPatient.PatientNo)
                                                {
                                                    tmpimportedPatient.ForceUseThisPatientNo = true;
                                                }
                                                else
                                                {
                                                    tmpimportedPatient.ImportOption = NativeImportOptions.SKIP;
                                                }
                                            }));

                                        }
                                    }
                                    break;
                            };

                            switch (patient.ImportOption)
                            {
                                case NativeImportOptions.OVERWRITE_NEW:
                                case NativeImportOptions.NEW_PATIENTID:
                                case NativeImportOptions.NO_NEW_PATIENTID:
                                    // As in NhaImport, the user section is read only before the
                                    // first patient that is actually imported.
                                    if (!firstSectionRead)
                                    {
                                        nhaximport.NHAx_ImportUserSection();
                                        firstSectionRead = true;
                                    }
                                    UpdateProgressBar(String.Format(message, current, ProgressBarControl.MaxValue), current);
                                    current++;
                                    // Just before the import, a database patient with the same
                                    // GUID, taken from a list cached on first use, overrides the
                                    // chosen option, and the incoming patient is merged into that
                                    // patient's ID. An incoming patient with an empty GUID matches
                                    // any cached patient whose GUID is also empty.
                                    patientID = GetPatientIDWherePatientGUIDIsTheSame(patient.PatientGUID);
                                    if (patientID != 0)
                                    {
                                        patient.forcedid = patientID;
                                        patient.ImportOption = NativeImportOptions.NO_NEW_PATIENTID;
                                    }
                                    var oldCursor = SetCursor(System.Windows.Input.Cursors.Wait);
                                    try { nhaximport.ImportPatient(patient); }
                                    finally { SetCursor(oldCursor); } //Cursor always set back to old value
                                    UpdateProgressBar(String.Format(message, current, ProgressBarControl.MaxValue), current);
                                    break;
                            }

                            PatientsImported = current;
                        }
                    }

                    // Outside the count check, so the file is finalized and the success text is
                    // shown even when no patient was read.
                    nhaximport.NHAx_ImportFinalize(true);
                    FinalizeImportSettings();
                }
            }
            catch (Exception e)

            {
                ImportWizardControlViewModelLogger.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ImportConflictSolverControlViewModel.NhaxImport() {0}", e);
                throw;
            }
        }

        /// <summary>
        /// Imports a CSV file. It reads all rows first, locates and resolves conflicts with name
        /// fallback on, then imports every non-SKIP patient, logging and counting per-patient
        /// failures like NhaImport. There is no patient-number prompt and no user-section step in
        /// this loop. The loop sets PatientsToImport, the bar maximum and a fresh _autoEvent again
        /// on every iteration.
        /// </summary>
        private void CsvImport(string filename)
        {
            try
            {
                using (CSV_Import csvimport = new CSV_Import(filename, _businessApi, _isAutomaticNumbering))
                {
                    List<Noah4PatientDirectory> patients = csvimport.readCSV();
                    int current = 0;
                    string message = "";

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                    {
                        message = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbCheckingPatientsForConflicts");
                    }));
                    UpdateDescription(message);

                    // Conflict resolution runs before the count check below, so all resolution
                    // choices are made before any row is imported.
                    LocateNhaxPatientImportConflicts(patients, true);//Resolves the conflicts

                    if (patients != null && patients.Count() > 0) //This is for when we actually have something to import
                    {
                        int importErrorCount = 0;

                        foreach (Noah4PatientDirectory patient in patients)
                        {
                            PatientsToImport = patients.Count();
                            bool showProgressBar = ShowProgressBar;
                            ShowProgressBar = true;
                            ShowProgressBar = showProgressBar;

                            // The loop never changes any option to SKIP, so every pass computes
                            // the same count and message. Each call to UpdateImportProperties
                            // still replaces _autoEvent with a new unsignalled event.
                            int patientstoimport = patients.Where(p => !(p.ImportOption == NativeImportOptions.SKIP)).Count();
                            message = UpdateImportProperties(patientstoimport);

                            if (_stopImport)
                            {
                                _autoEvent.WaitOne();
                            }

                            // On cancel, the CSV importer is finalized and all locks taken during
                            // resolution are released before returning.
                            if (_isCancel)
                            {
                                csvimport.CSV_ImportFinalize(true);
                                UnlockPatients();
                                return;
                            }

                            if (patient.ImportOption == NativeImportOptions.OVERWRITE_NEW)
                            {
                                patient.forcedid = 0;
                            }

                            switch (patient.ImportOption)
                            {
                                case NativeImportOptions.OVERWRITE_NEW:
                                case NativeImportOptions.NEW_PATIENTID:
                                case NativeImportOptions.NO_NEW_PATIENTID:

                                    var userid = patient.UserID;

                                    // The count rises before the import, so a failed row still
                                    // advances the bar and PatientsImported.
                                    current++;
                                    try
                                    {
                                        csvimport.ImportPatient(patient);
                                    }
                                    catch (Exception ex)
                                    {
                                        ImportWizardControlViewModelLogger.log.Error($"CSVImport error on Patient : {patient.PatientNo}, {patient.FirstName}, {patient.LastName}, {patient.BirthDate}", ex);
                                        importErrorCount++;
                                    }
                                    UpdateProgressBar(String.Format(message, current, ProgressBarControl.MaxValue), current);
                                    break;
                            };

                            PatientsImported = current;
                        }

                        // Reached only when at least one row was read. The error text, if any,
                        // then replaces the success text written by FinalizeImportSettings.
                        csvimport.CSV_ImportFinalize(true);
                        FinalizeImportSettings();
                        if (importErrorCount > 0)
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                            {
                                ProgressBarControl.ProgressBarDesc = String.Format("The import had {0} errors, see the log file for further information please", importErrorCount);
                            }));
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Compares the incoming patients with a full snapshot of the database patients. Entries
        /// without a GUID get candidates by first and last name, or by patient number under manual
        /// numbering. Entries whose GUID exists in the database are merged into that patient
        /// directly. Only when the GUID is not found and bForcedUseNhaPatientMatch is true are they
        /// matched by name alone. Candidates are ordered by MatchScore, highest first, and the
        /// conflicts are then handed to ResolveNhaxPatientImportConflicts, which blocks until each
        /// one is decided.
        /// </summary>
        private void LocateNhaxPatientImportConflicts(List<Noah4PatientDirectory> Patients2Import, bool bForcedUseNhaPatientMatch)
        {
            try
            {
                //Load all patients from db.

                Noah4Patient[] client;
                bool showProgressBar = ShowProgressBar;
                ShowProgressBar = true;
                // Loads every database patient once, with the bar visible for its progress
                // callback, and restores the previous visibility afterwards.
                _patientmanager.GetAllNoah4Patients(out client, new PatientManager.Progress(Progress));
                ShowProgressBar = showProgressBar;

                int total = 0;
                string message = "";


                Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                {
                    message = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbCheckingPatientsForConflicts");
                }));
                UpdateDescription(message);

                Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                {
                    // The conflict-found text is appended to the checking text. The combined
                    // string is then formatted with the running conflict count and the number of
                    // incoming patients as its two arguments.
                    message += DefaultConfigurationData.GetResourceByName("PatientDataRes:tbConflictFound");
                }));




                var conflictedPatients = new Dictionary<Noah4PatientDirectory, List<Noah4Patient>>();

                foreach (Noah4PatientDirectory importedPatient in Patients2Import)
                {
                    if (importedPatient.PatientGUID == Guid.Empty)
                    {
                        var tmpimportedPatient = importedPatient;
                        // && binds tighter than ||, so a row matches when both names match, or,
                        // under manual numbering only, when the patient numbers match. An incoming
                        // X Y numbered 17 matches a database X Y with any number and, without
                        // automatic numbering, also any patient numbered 17.
                        var client2 = client.Where(client1 =>
                                MyExtensionMethods.MyCompareNoCase(client1.FirstName, tmpimportedPatient.FirstName) && MyExtensionMethods.MyCompareNoCase(client1.LastName, tmpimportedPatient.LastName) ||
                                !_isAutomaticNumbering && MyExtensionMethods.MyCompareNoCase(client1.PatientNo, tmpimportedPatient.PatientNo)
                                )//New patients have a GUID of NULL therefore has to resolve conflict based on matching patient details
                            .OrderByDescending(client1 => MyExtensionMethods.MatchScore(client1, tmpimportedPatient, _isAutomaticNumbering));
                        // The query is deferred, so it is evaluated by Count() and again by
                        // ToList().
                        if (client2.Count() > 0)
                        {
                            total++;
                            conflictedPatients.Add(importedPatient, client2.ToList());
                            UpdateDescription(String.Format(message, total, Patients2Import.Count));
                        }
                    }
                    else
                    {
                        var patientguid = importedPatient.PatientGUID;
                        var client2 = client.Where(client1 => client1.PatientGUID == patientguid);
                        if (client2.Count() > 0)
                        {
                            // A GUID hit is not treated as a conflict. The patient is merged into
                            // the first database patient with that GUID, and total does not rise.
                            importedPatient.forcedid = client2.First().ID;
                            importedPatient.ImportOption = NativeImportOptions.NO_NEW_PATIENTID;
                            UpdateDescription(String.Format(message, total, Patients2Import.Count));
                        }
                        else if (bForcedUseNhaPatientMatch)
                        {
                            var tmpimportedPatient = importedPatient;
                            // The fallback uses names only, even under manual numbering, because
                            // the patient did carry a GUID.
                            var client2b = client.Where(client1 =>
                                    MyExtensionMethods.MyCompareNoCase(client1.FirstName, tmpimportedPatient.FirstName) && MyExtensionMethods.MyCompareNoCase(client1.LastName, tmpimportedPatient.LastName))
                                .OrderByDescending(client1 => MyExtensionMethods.MatchScore(client1, tmpimportedPatient, _isAutomaticNumbering));

                            if (ImportWizardControlViewModelLogger.log.IsDebugEnabled)
                            {
                                ImportWizardControlViewModelLogger.log.DebugFormat("Nhax patient not found, so trying to file via nha match, got {0} matching", client2b.Count());
                            }
                            if (client2b.Count() > 0)
                            {
                                total++;
                                conflictedPatients.Add(importedPatient, client2b.ToList());
                                UpdateDescription(String.Format(message, total, Patients2Import.Count));
                            }

                        }
                    }
                }
                // A final update makes the description show the total even when the last patient
                // produced no conflict.
                UpdateDescription(String.Format(message, total, Patients2Import.Count));

                //Set the number of possible conflicts
                ConflictedPatients = total;

                // Blocks on the worker thread until every conflict has an option. Only after it
                // returns are the ready flag, the progress bar and the finish text set.
                ResolveNhaxPatientImportConflicts(conflictedPatients);

                IsReadyForImport = true;
                ShowProgressBar = true;

                Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                {
                    CancelButtonText = DefaultConfigurationData.GetResourceByName("PatientDataRes:cmdFinish");
                }));
            }
            catch (Exception e)

            {
                ImportWizardControlViewModelLogger.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ImportConflictSolverControlViewModel.LocateNhaxPatientImportConflicts() {0}", e);
                throw;
            }
        }


        /// <summary>
        /// Presents the conflicts one at a time on the worker thread. For each entry it publishes
        /// the incoming patient and its ranked candidates and waits for a choice unless merge-all
        /// or replace-all applies. It then locks the target for merge and replace, prompts for a
        /// new patient number when needed, and updates the counters. A null or empty dictionary
        /// returns at once, but the finally block closes and nulls _autoEvent in every case, so a
        /// new event must exist before anything waits again.
        /// </summary>
        private void ResolveNhaxPatientImportConflicts(Dictionary<Noah4PatientDirectory, List<Noah4Patient>> conflictedPatients)
        {
            try
            {
                if (conflictedPatients == null || conflictedPatients.Keys.Count <= 0)
                {
                    return;
                }
                IsConflictFound = true;
                int conflictedPatientCounter = 0;

                string message = "";
                PatientDetails = new List<PatientDetail>();

                Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                {
                    message = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbResolvingConflicts");
                }));

                // Captured once before the loop, so each progress text is appended to the locate
                // summary rather than to the previous progress text.
                var msg2 = ConflictResolutionDesc;


                foreach (var pair in conflictedPatients)
                {
                    _currentImportedPatient = pair.Key;
                    ImportedPatientDetails = GetImportedPatientDetails(_currentImportedPatient);

                    PatientDetails = GetConflictingPatientsDetail(pair.Value);
                    // Checked after the entry is published but before waiting, so a cancel leaves
                    // without locking or counting this entry, and ClearOptions is not reached.
                    if (_isCancel)
                    {
                        return;
                    }

                    // Under merge-all or replace-all, the wait is skipped only when there is
                    // exactly one candidate and it has the same non-empty GUID or passes
                    // IsPerfectMatch. Two candidates, or one candidate differing in any compared
                    // field, still stop for a choice.
                    var ignoreAll = true;

                    if (pair.Value.Count == 1) //Normal case of one patient matched
                    {
                        if (_currentImportedPatient.PatientGUID != Guid.Empty && _currentImportedPatient.PatientGUID.Equals(pair.Value[0].PatientGUID))
                        {
                            ignoreAll = false;
                        }
                        if (IsPerfectMatch(_currentImportedPatient, pair.Value[0]))
                        {
                            ignoreAll = false;
                        }
                    }

                    PerformMergeOrReplaceAll(ignoreAll);

                    // SKIP and OVERWRITE_NEW target no existing patient, so only merge and replace
                    // lock their forcedid. The lock step may turn the option into SKIP or set
                    // cancel.
                    switch (_currentImportedPatient.ImportOption)
                    {
                        case NativeImportOptions.OVERWRITE_NEW:
                        case NativeImportOptions.SKIP:
                            break;
                        default:
                            LockPatient();
                            break;
                    }

                    //This bit relates to renaming the patient
                    switch (_currentImportedPatient.ImportOption)
                    {
                        case NativeImportOptions.OVERWRITE_NEW:
                        case NativeImportOptions.NEW_PATIENTID:
                            // Same renumbering rule as in the import loops, applied right after
                            // the choice. For OVERWRITE_NEW, forcedid is cleared before the
                            // comparison, so any owner of the number triggers the prompt.
                            if (!_isAutomaticNumbering)
                            {
                                var pid = (int)DatabaseCommandHandler(new NoahSystemCS_SharedLib.Noah4SystemCommand()
                                {
                                    Command = Noah4SystemCommandEnum.SYS_READ_PATIENTID_BY_PATNO,
                                    Data = _currentImportedPatient.PatientNo
                                });
                                if (_currentImportedPatient.ImportOption == NativeImportOptions.OVERWRITE_NEW)
                                {
                                    _currentImportedPatient.forcedid = 0;
                                }

                                if (pid != 0 && pid != _currentImportedPatient.forcedid)
                                {
                                    _currentImportedPatient.ID = _currentImportedPatient.forcedid;

                                    var tmpimportedPatient = _currentImportedPatient;
                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                                    {
                                        CommonControlsLibrary.PatientNoInputWindow patientNoInputWindow = new CommonControlsLibrary.PatientNoInputWindow();
                                        var patientNoInputViewModel = new CommonControlsLibrary.ViewModel.PatientNoInputControlViewModel(_businessApi, tmpimportedPatient);
                                        patientNoInputWindow.DataContext = patientNoInputViewModel;

                                        var old = tmpimportedPatient.PatientNo;
                                        patientNoInputWindow.ShowDialog();
                                        if (old != tmpimportedPatient.PatientNo)
                                        {
                                            tmpimportedPatient.ForceUseThisPatientNo = true;
                                        }
                                        else
                                        {
                                            tmpimportedPatient.ImportOption = NativeImportOptions.SKIP;
                                        }
                                    }));
                                }
                            }
                            break;
                    }

                    // After a cancel raised by the lock prompt, this closes the dialog through the
                    // cancel command on the UI thread.
                    CloseWindowIfRequired();

                    conflictedPatientCounter++;

                    string tmpmsg = "";
                    try
                    {
                        // If the resource text is not a valid format string, the error is logged
                        // at debug level and the progress text stays empty; resolution continues.
                        tmpmsg = String.Format(message, conflictedPatientCounter, conflictedPatients.Keys.Count);
                    }
                    catch
                    {
                        ImportWizardControlViewModelLogger.log.DebugFormat("PatientManagerControlsLibrary.ViewModel.ImportConflictSolverControlViewModel.LocateNhaxPatientImportConflicts() {0}", message);
                    }
                    UpdateDescription(msg2 + tmpmsg);

                    ConflictResolvedPatients = conflictedPatientCounter;

                    // Checked after locking and renumbering, so a skip chosen in either of those
                    // prompts is also counted.
                    if (_currentImportedPatient.ImportOption == NativeImportOptions.SKIP)
                    {
                        SkippedPatients++;
                    }

                }

                // Reached only when the loop finishes without a cancel return.
                ClearOptions();
            }
            catch (Exception e)
            {
                ImportWizardControlViewModelLogger.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ImportConflictSolverControlViewModel.LocateNhaxPatientImportConflicts() {0}", e);
                throw;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the event the UI commands
                // signalled during resolution is gone afterwards.
                if (_autoEvent != null)
                {
                    _autoEvent.Close();
                    _autoEvent = null;
                }
            }
        }

        /// <summary>
        /// Wraps each database candidate in a PatientDetail, in the given order. It pre-selects the
        /// first one, the best MatchScore from LocateNhaxPatientImportConflicts, both as merge
        /// target and as the patient whose details are shown. An empty list selects nothing and
        /// leaves the panels unchanged.
        /// </summary>
        private List<PatientDetail> GetConflictingPatientsDetail(List<Noah4Patient> patients)
        {
            List<PatientDetail> details = new List<PatientDetail>();

            foreach (Noah4Patient patient in patients)
            {
                details.Add(new PatientDetail(patient));
            }

            if (details.Count > 0)
            {
                PatientDetail selectedPatient = details[0];
                selectedPatient.IsChecked = true;
                selectedPatient.IsCheckedPatientDetails = true;
                IsPatientDetailsVisible = true;
                IsSessionsVisible = false;
                InternalPatientDetails = selectedPatient.Description;
            }
            return details;
        }

        /// <summary>
        /// Produces one 'Field:value' line per field, each ending in a space and a newline, for
        /// example 'FirstName:X \n'. A null field prints as 'Field:'. Returns null for a null
        /// patient.
        /// </summary>
        private string GetImportedPatientDetails(Noah4PatientDirectory patient)
        {
            if (patient == null)
            {
                return null;
            }

            string desc = string.Format("{0}:{1} \n", "FirstName", patient.FirstName);
            desc += string.Format("{0}:{1} \n", "MiddleName", patient.MiddleName);
            desc += string.Format("{0}:{1} \n", "LastName", patient.LastName);
            desc += string.Format("{0}:{1} \n", "PatientNo", patient.PatientNo);
            desc += string.Format("{0}:{1} \n", "Gender", patient.Gender);
            desc += string.Format("{0}:{1} \n", "Address1", patient.Address1);
            desc += string.Format("{0}:{1} \n", "Address2", patient.Address2);
            desc += string.Format("{0}:{1} \n", "Address3", patient.Address3);
            desc += string.Format("{0}:{1} \n", "City", patient.City);
            desc += string.Format("{0}:{1} \n", "Zip", patient.Zip);
            desc += string.Format("{0}:{1} \n", "Province", patient.Province);
            desc += string.Format("{0}:{1} \n", "Country", patient.Country);
            desc += string.Format("{0}:{1} \n", "SSNumber", patient.SSNumber);
            desc += string.Format("{0}:{1} \n", "Title", patient.Title);
            desc += string.Format("{0}:{1} \n", "Salutation", patient.Salutation);
            desc += string.Format("{0}:{1} \n", "Physician", patient.Physician);
            desc += string.Format("{0}:{1} \n", "ActivePatient", patient.ActivePatient);
            desc += string.Format("{0}:{1} \n", "BirthDate", patient.BirthDate);
            desc += string.Format("{0}:{1} \n", "CreateDate", patient.CreateDate);
            desc += string.Format("{0}:{1} \n", "CreatedBy", patient.CreatedBy);
            desc += string.Format("{0}:{1} \n", "EMail", patient.EMail);
            desc += string.Format("{0}:{1} \n", "HomePhone", patient.HomePhone);
            desc += string.Format("{0}:{1} \n", "MobilePhone", patient.MobilePhone);
            desc += string.Format("{0}:{1} \n", "WorkPhone", patient.WorkPhone);
            desc += string.Format("{0}:{1} \n", "Insurance1", patient.Insurance1);
            desc += string.Format("{0}:{1} \n", "Insurance2", patient.Insurance2);
            desc += string.Format("{0}:{1} \n", "Other1", patient.Other1);
            desc += string.Format("{0}:{1} \n", "Other2", patient.Other2);
            desc += string.Format("{0}:{1} \n", "Referral", patient.Referral);

            return desc;
        }

        /// <summary>
        /// Progress callback given to the NHA reader and to GetAllNoah4Patients. On the UI thread
        /// it clears the header and sets the maximum and value, so a call with 25 and 100 sets
        /// value 25 and maximum 100.
        /// </summary>
        private void Progress(int current, int total)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
         {
             ProgressBarControl.ProgressBarHeader = "";
             ProgressBarControl.MaxValue = total;
             ProgressBarControl.ProgressBarValue = current;
         }));
        }

        /// <summary>
        /// Returns true only when gender, birth date and every listed text field agree under
        /// MyCompareCase; the patient number is compared only under manual numbering. Country,
        /// e-mail, creation date, creator and the active flag are not compared, so two records
        /// differing only there still count as a perfect match.
        /// </summary>
        private bool IsPerfectMatch(Noah4Patient a, Noah4Patient b)
        {
            if (a.Gender != b.Gender)
            {
                return false;
            }

            if (a.BirthDate != b.BirthDate)
            {
                return false;
            }

            if (!_isAutomaticNumbering && !MyExtensionMethods.MyCompareCase(a.PatientNo, b.PatientNo))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.FirstName, b.FirstName))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.LastName, b.LastName))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.MiddleName, b.MiddleName))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Address1, b.Address1))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Address2, b.Address2))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Address3, b.Address3))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Salutation, b.Salutation))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Zip, b.Zip))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.City, b.City))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Title, b.Title))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Province, b.Province))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.HomePhone, b.HomePhone))
            {
                return false;
            }
            if (!MyExtensionMethods.MyCompareCase(a.WorkPhone, b.WorkPhone))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.SSNumber, b.SSNumber))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Insurance1, b.Insurance1))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Insurance2, b.Insurance2))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Referral, b.Referral))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Physician, b.Physician))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.MobilePhone, b.MobilePhone))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Other1, b.Other1))
            {
                return false;
            }

            if (!MyExtensionMethods.MyCompareCase(a.Other2, b.Other2))
            {
                return false;
            }



            return true;
        }

        #endregion

        #region Import

        #region Import Settings

        /// <summary>
        /// Called on the UI thread by a resolution command. It records the option and the checked
        /// target for the current patient, then releases the worker waiting in
        /// PerformMergeOrReplaceAll. The option is written before Set so the worker reads it after
        /// waking.
        /// </summary>
        private void SetImportOption(NativeImportOptions importOption)
        {
            SetImportOptionForCurrentImportedPatient(importOption);
            _autoEvent.Set(); //Signals to the autoEvent handler that operations can continue
        }

        /// <summary>
        /// If neither all-flag is set, or bIgnoreAll is true, it enables the resolution buttons and
        /// blocks the worker until a command signals _autoEvent, then restores the buttons'
        /// previous state. After that, merge-all sets NO_NEW_PATIENTID and replace-all sets
        /// NEW_PATIENTID for the checked candidate, overriding the choice just made. If both flags
        /// are set, replace-all runs last and wins.
        /// </summary>
        private void PerformMergeOrReplaceAll(bool bIgnoreAll)
        {
            if ((!_isMergeAll && !_isReplaceAll) || bIgnoreAll)
            {
                //Stops further processing
                var origConflictFlag = IsConflictResolvingButtonsEnabled;
                IsConflictResolvingButtonsEnabled = true;
                _autoEvent.WaitOne();
                IsConflictResolvingButtonsEnabled = origConflictFlag;//back to original value
            }
            if (_isMergeAll)
            {
                SetImportOptionForCurrentImportedPatient(NativeImportOptions.NO_NEW_PATIENTID);
            }

            if (_isReplaceAll)
            {
                SetImportOptionForCurrentImportedPatient(NativeImportOptions.NEW_PATIENTID);
            }
        }

        /// <summary>
        /// Takes the first PatientDetail whose IsChecked is true. Its ID becomes forcedid, which
        /// LockPatient and the renumbering checks use afterwards.
        /// </summary>
        private void SetImportOptionForCurrentImportedPatient(NativeImportOptions importOption)
        {
            _currentImportedPatient.ImportOption = importOption;
            _currentImportedPatient.forcedid = PatientDetails.Find(x => x.IsChecked).ID;
        }

        #endregion

        #region Locks and Unlocks Patient

        /// <summary>
        /// Every ID locked by LockPatient. UnlockPatients does not empty the list, so each later
        /// call releases all of them again.
        /// </summary>
        private List<int> _lockedPatientIDs = new List<int>(); //use for locking and unlocking patients

        //Creates a lock entry for a patient in the database
        private void LockPatient()
        {
            int old_userId;

            // Tries to lock the current target. On failure, a retry box runs on the UI thread
            // until the lock succeeds, Cancel is chosen (which sets cancel and releases all locks
            // so far), or OK is chosen (which turns the patient into SKIP).
            bool canImport = _businessApi.LockPatientIDForDelete(_currentImportedPatient.forcedid, out old_userId);
            string caption = "Problem resolving conflict";

            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
            {
                while (!canImport)
                {

                    string message = String.Format("Patient {0} is locked", _currentImportedPatient.FirstName);
                    MessageBoxResult result = CustomRetyMessageBox.Show(message, caption);
                    if (result == MessageBoxResult.Cancel)
                    {
                        _isCancel = true;
                        UnlockPatients();
                        return;
                    }
                    else if (result == MessageBoxResult.OK)
                    {
                        _currentImportedPatient.ImportOption = NativeImportOptions.SKIP;
                        return;
                    }
                    // canImport is captured by the delegate, and Invoke is synchronous, so a
                    // successful retry here is seen by the check below and the ID gets recorded.
                    canImport = _businessApi.LockPatientIDForDelete(_currentImportedPatient.forcedid, out old_userId);
                }

            }));

            if (canImport)
            {
                _lockedPatientIDs.Add(_currentImportedPatient.forcedid);
            }
        }

        //Deletes the patient lock in the database
        private void UnlockPatients()
        {
            // Called on cancel from the import loops, on completion through
            // FinalizeImportSettings, and from the Cancel branch of the lock prompt.
            foreach (int pid in _lockedPatientIDs)
            {
                _businessApi.UnlockPatientID(pid);
            }
        }

        #endregion

        #region Control Flow Related

        private Noah4PatientDirectory _currentImportedPatient;
        /// <summary>
        /// Clears the conflict panels after the last conflict, so the dialog no longer shows an
        /// incoming patient or candidates.
        /// </summary>
        private void ClearOptions()
        {
            ImportedPatientDetails = null;
            PatientDetails = null;
            IsConflictFound = false;
        }

        private List<Noah4PatientDirectory> _nhaImportPatients;
        #endregion

        #region Close Import

        void CloseWindowIfRequired()
        {
            // Runs the cancel command on the UI thread only when cancel was raised outside it.
            // When the UI already cancelled, the command's DialogResult guard makes this call
            // return early.
            if (_isCancel)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
                {
                    CancelButtonCommand.Execute(_conflictSolverWindow);
                }));
            }
        }

        /// <summary>
        /// Lets callers outside the dialog stop the worker. It sets cancel and releases any wait on
        /// _autoEvent without closing the event or the window; the worker acts on it at its next
        /// _isCancel check.
        /// </summary>
        public void DoClose()
        {
            _isCancel = true;
            if (_autoEvent != null)
            {
                _autoEvent.Set();
            }
        }

        /// <summary>
        /// Post import duties such as unlocking database for editing etc
        /// </summary>
        void FinalizeImportSettings()
        {
            //Unlock patients
            UnlockPatients();
            // Runs after the importer has been finalized, so all locks are released and then the
            // success text is shown.
            UpdateProgressBarDesc();
        }

        /// <summary>
        /// Informs the operator that the import was sucessfull once conflicts are resolved and patient(s) imported
        /// </summary>
        private void UpdateProgressBarDesc()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
         {
             ProgressBarControl.ProgressBarDesc = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbPatientsImportedSuccessfully");
         }));
        }
        #endregion

        #region Change Mouse Cursor

        /// <summary>
        /// Swaps the dialog's cursor synchronously at Send priority on the UI thread and returns
        /// the previous cursor, which callers put back in a finally block. Arrow is returned only
        /// if the dispatcher delegate did not run.
        /// </summary>
        public Cursor SetCursor(System.Windows.Input.Cursor cursor)
        {
            var oldcursor = System.Windows.Input.Cursors.Arrow;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate ()
            {
                oldcursor = _conflictSolverWindow.Cursor;
                _conflictSolverWindow.Cursor = cursor;
            }));
            return oldcursor;
        }

        #endregion
        #endregion

        #region Check Import File

        /// <summary>
        /// Sets the header text and value on the UI thread. The maximum comes from
        /// UpdateImportProperties or Progress.
        /// </summary>
        public void UpdateProgressBar(string message, double counter)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
          {
              ProgressBarControl.ProgressBarHeader = message;
              ProgressBarControl.ProgressBarValue = counter;
          }));
        }

        /// <summary>
        /// Every write to ConflictResolutionDesc goes through here, so the bound property always
        /// changes on the UI thread.
        /// </summary>
        private void UpdateDescription(string message)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
         {
             ConflictResolutionDesc = message;
         }));
        }

        /// <summary>
        /// Prepares the import loop. It sets the bar maximum on the calling thread, fetches the
        /// localized importing format string on the UI thread, and creates a new unsignalled
        /// _autoEvent for the loop's pause wait. Returns the format string used by
        /// UpdateProgressBar.
        /// </summary>
        private string UpdateImportProperties(int count)
        {
            string message = "";
            ProgressBarControl.MaxValue = count;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate ()
        {
            message = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbImportingPatients");
        }));

            _autoEvent = new AutoResetEvent(false);
            return message;
        }

        /// <summary>
        /// The handshake between worker and UI: the worker waits on it and the resolution commands
        /// Set it. It is created in the constructor, closed and nulled by
        /// ResolveNhaxPatientImportConflicts and by cancel, and recreated by
        /// UpdateImportProperties.
        /// </summary>
        private AutoResetEvent _autoEvent;

        private PatientManager _patientmanager;

        /// <summary>
        /// Database snapshot filled on the first GUID lookup and reused for the rest of this view
        /// model's life.
        /// </summary>
        private NoahSystemCS_SharedLib.Noah4Patient[] _cachedPatients = null;

        private BusinessAPI _businessApi;

        private Thread _importThread;

        private Window _conflictSolverWindow;

        private string _fileName;

        //use these flags to control import and enableness of buttons, etc
        private bool _isMergeAll;

        private bool _isReplaceAll;

        private bool _stopImport;

        /// <summary>
        /// Written by the UI (cancel, DoClose and the lock prompt) and read by the worker between
        /// patients and conflicts. No code here ever sets it back to false.
        /// </summary>
        private bool _isCancel;

        /// <summary>
        /// Copied from PatientManager at the start of the worker. When true, patient numbers play
        /// no part in candidate matching, perfect-match checks or renumbering prompts.
        /// </summary>
        private bool _isAutomaticNumbering;

        /// <summary>
        /// Returns the ID of the first cached database patient whose GUID equals the argument, or 0
        /// when there is none or the load produced no array. The first call loads all patients
        /// without a progress callback.
        /// </summary>
        private int GetPatientIDWherePatientGUIDIsTheSame(Guid guid)
        {
            if (_cachedPatients == null)
            {
                _patientmanager.GetAllNoah4Patients(out _cachedPatients, null);
            }

            if (_cachedPatients != null)
            {
                foreach (Noah4Patient p in _cachedPatients)
                {
                    if (p.PatientGUID == guid)
                    {
                        return p.ID;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Sends the command to HandleNoahDataWrapper by reference and returns whatever object the
        /// call leaves in cmd; callers cast it to the result type they expect. Returns null when
        /// there is no business API.
        /// </summary>
        private object DatabaseCommandHandler(object cmd)
        {
            if (_businessApi != null)
            {
                _businessApi.HandleNoahDataWrapper(ref cmd);
                return cmd;
            }
            return null;
        }

        /// <summary>
        /// Stores the dependencies, creates the initial unsignalled _autoEvent, wires the three
        /// view actions and disables the finish button, then starts the import worker. The three
        /// assignments at the end run on the constructing thread after the worker has been started.
        /// </summary>
        public ImportConflictSolverControlViewModel(BusinessAPI businessApi, PatientManager patientmanager, Window window, string fileName)
        {
            _fileName = fileName;

            _autoEvent = new AutoResetEvent(false);
            _businessApi = businessApi;
            _patientmanager = patientmanager;
            IsReadyForImport = true;
            ShowProgressBar = true;
            CancelButtonText = DefaultConfigurationData.GetResourceByName("MiscRes:cmdCancel");
            _conflictSolverWindow = window;

            ShowPatientDetailsCheckedAction += new Action<object>(OnShowPatientDetailsCheckedAction);
            ShowSessionsCheckedAction += new Action<object>(OnShowSessionsCheckedAction);
            SelectPatientCheckedAction += new Action<object>(OnSelectPatientCheckedAction);

            IsFinishImportEnable = false;

            // Returns as soon as the thread is started. All reading, resolving and importing
            // happen on the worker.
            ImportPatients(_fileName);

            IsConflictResolvingButtonsEnabled = true;
            IsReadyForImport = false;
            ShowProgressBar = false;
        }

        #endregion
    }
}
