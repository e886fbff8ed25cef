/*
 * Steps through a list of imported patients one at a time and, for each, offers existing database
 * patients as merge candidates in a modal window. The constructor stores its inputs and calls
 * Resolve. Resolve loads the import at _index and asks the database whether its Bespid is already
 * linked to a patient. It then fills PatientDetails using one of three matching strategies. The
 * Resolve, New and Skip commands write or skip the current import, bump a counter and call Resolve
 * again until the list runs out and the window closes. Every database call goes through
 * DatabaseCommandHandler as a Noah4SystemCommand. Resolve must set _currentPatientToImport and
 * PatientDetails before any command handler reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Implementation;
using CommonControlsLibrary;
using CommonControlsLibrary.Model;
using CommonControlsLibrary.ViewModel;
using Himsa.Noah.BusinessAPI;
using log4net;
using NoahSystemCS_SharedLib;

namespace PatientManagerControlsLibrary.ViewModel
{
    /// <summary>
    /// Bindable state for the merge dialog. Each property setter raises OnPropertyChanged only when
    /// the new value differs from the stored one.
    /// </summary>
    public class PatientMergeControlViewModel : BusinessSystemExternalControlsLibrary.ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Every database command and every module or manufacturer lookup goes through this API
        /// object. When it is null, DatabaseCommandHandler returns null instead of calling it.
        /// </summary>
        private Himsa.Noah.BusinessAPI.BusinessAPI _businessApi;
        /// <summary>
        /// Position of the next import to show. Resolve reads it and then increments it, so while
        /// the first import is on screen the value is 1. That same value is the progress number
        /// formatted into message2.
        /// </summary>
        private int _index = 0;
        /// <summary>
        /// Outcome counters. The command handlers only ever increment them and nothing in this
        /// class resets them, so they accumulate over the whole dialog.
        /// </summary>
        private int _resolvedPatients;
        private int _skippedPatients;
        private int _newPatients;
        private string _conflictResolutionDesc1;
        private string _conflictResolutionDesc2;
        private bool _isConflictResolvingButtonsEnabled;
        private string _cancelButtonText;
        private string _importedPatientDetails;
        private string _internalPatientDetails;
        private List<PatientDetail> _patientDetails;
        private List<BindablePatientData> _patientsToImport;
        private List<Noah4Patient> _existingAllDbPatients;
        /// <summary>
        /// Chooses, in PutPatientAndActionsForNew, between deriving the patient number from the
        /// database ID and asking the user for it. It is also passed to MatchScore when candidates
        /// are ordered.
        /// </summary>
        private bool _isAutomaticNumbering;
        /// <summary>
        /// Set only by Resolve. Every command handler acts on this import until the next Resolve
        /// call replaces it.
        /// </summary>
        private BindablePatientData _currentPatientToImport;
        private bool _isPatientDetailsVisible;
        private bool _isSessionsVisible;
        private List<BindableSessionData> _sessionList;
        private bool _bUseNhaPatternMatch = true;
        private bool _isNewButtonEnabled;

        private ICommand _resolveButtonCommand;
        private ICommand _newButtonCommand;
        private ICommand _skipButtonCommand;
        private ICommand _cancelButtonCommand;

        #endregion

        #region Properties

        // cancel button
        public string CancelButtonText
        {
            get { return _cancelButtonText; }
            set
            {
                // String equality means assigning the same text again raises no notification.
                if (_cancelButtonText != value)
                {
                    _cancelButtonText = value;
                    OnPropertyChanged("CancelButtonText");
                }
            }
        }
        /// <summary>
        /// Sessions of the candidate last chosen through ShowSessionsCheckedAction, rebuilt from
        /// the database on every choice.
        /// </summary>
        public List<BindableSessionData> SessionList
        {
            get { return _sessionList; }
            set
            {
                // The comparison is by reference, so mutating the current list and assigning it
                // again does not notify bindings. Only a different list instance does.
                if (_sessionList != value)
                {
                    _sessionList = value;
                    OnPropertyChanged("SessionList");
                }
            }
        }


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

        /// <summary>
        /// Pool of existing patients searched by all three locate methods. UpdatePatientData also
        /// consults it to avoid giving two patients the same GUID.
        /// </summary>
        public List<Noah4Patient> ExistingAllDbPatients
        {
            get { return _existingAllDbPatients; }
            set
            {
                if (_existingAllDbPatients != value)
                {
                    _existingAllDbPatients = value;
                    OnPropertyChanged("ExistingAllDbPatients");
                }
            }
        }
        public List<BindablePatientData> PatientsToImport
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
        /// Candidates for the current import, with the first entry pre-checked by
        /// GetConflictingPatientsDetail. When a locate method finds nothing, this list is not
        /// reassigned and only the buttons are disabled.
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
        public string ConflictResolutionDesc2
        {
            get { return _conflictResolutionDesc2; }
            set
            {
                if (_conflictResolutionDesc2 != value)
                {
                    _conflictResolutionDesc2 = value;
                    OnPropertyChanged("ConflictResolutionDesc2");
                }
            }
        }
        public string ConflictResolutionDesc1
        {
            get { return _conflictResolutionDesc1; }
            set
            {
                if (_conflictResolutionDesc1 != value)
                {
                    _conflictResolutionDesc1 = value;
                    OnPropertyChanged("ConflictResolutionDesc1");
                }
            }
        }

        public int ResolvedPatients
        {
            get { return _resolvedPatients; }
            set
            {
                if (_resolvedPatients != value)
                {
                    _resolvedPatients = value;
                    OnPropertyChanged("ResolvedPatients");
                }
            }
        }

        public int NewPatients
        {
            get { return _newPatients; }
            set
            {
                if (_newPatients != value)
                {
                    _newPatients = value;
                    OnPropertyChanged("NewPatients");
                }
            }
        }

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
        /// Resolve sets this to true for each import. A locate method sets it to false when it
        /// finds no candidate.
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
        /// <summary>
        /// Resolve sets this to false when the import's Bespid already maps to a database patient,
        /// so a linked import can only be merged or skipped.
        /// </summary>
        public bool IsNewButtonEnabled
        {
            get { return _isNewButtonEnabled; }
            set
            {
                if (_isNewButtonEnabled != value)
                {
                    _isNewButtonEnabled = value;
                    OnPropertyChanged("IsNewButtonEnabled");
                }
            }
        }


        /// <summary>
        /// Each command is created once on first access and cached, so every binding gets the same
        /// instance. The command parameter reaches the handler as sender and, through Resolve,
        /// reaches CloseWindow, which casts it to Window.
        /// </summary>
        public ICommand ResolveButtonCommand
        {
            get
            {
                if (_resolveButtonCommand == null)
                {
                    _resolveButtonCommand = new DelegateCommand<object>(OnResolveButtonCommand, false);
                }
                return _resolveButtonCommand;
            }
        }
        public ICommand NewButtonCommand
        {
            get
            {
                if (_newButtonCommand == null)
                {
                    _newButtonCommand = new DelegateCommand<object>(OnNewButtonCommand, false);
                }
                return _newButtonCommand;
            }
        }
        public ICommand SkipButtonCommand
        {
            get
            {
                if (_skipButtonCommand == null)
                {
                    _skipButtonCommand = new DelegateCommand<object>(OnSkipButtonCommand, false);
                }
                return _skipButtonCommand;
            }
        }
        public ICommand CancelButtonCommand
        {
            get
            {
                if (_cancelButtonCommand == null)
                {
                    _cancelButtonCommand = new DelegateCommand<object>(OnCancelButtonCommand, false);
                }
                return _cancelButtonCommand;
            }
        }

        /// <summary>
        /// Invoked from the view with a PatientDetail as argument. The constructor attaches the
        /// handlers below.
        /// </summary>
        public Action<object> ShowPatientDetailsCheckedAction { get; private set; }
        public Action<object> ShowSessionsCheckedAction { get; private set; }
        public Action<object> SelectPatientCheckedAction { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Format strings loaded from resources on the UI thread. message1 is formatted with the
        /// import count, and message2 with the progress position and the import count.
        /// </summary>
        private string message1 = "";
        private string message2 = "";

        /// <summary>
        /// existingDbPatients must not be null because ToList is called on it. When
        /// patientsToImport is empty, the first Resolve call closes the window straight away, so
        /// sender must already be the hosting Window.
        /// </summary>
        public PatientMergeControlViewModel(object sender, List<BindablePatientData> patientsToImport, Noah4Patient[] existingDbPatients, bool isAutomaticNumbering, Himsa.Noah.BusinessAPI.BusinessAPI businessApi)
        {
            _businessApi = businessApi;

            PatientsToImport = patientsToImport;
            // The array is copied into a new list, which becomes the candidate pool for the whole
            // dialog.
            ExistingAllDbPatients = existingDbPatients.ToList();
            _isAutomaticNumbering = isAutomaticNumbering;

            // Adding a handler to a delegate property that is still null simply assigns that
            // handler.
            ShowPatientDetailsCheckedAction += OnShowPatientDetailsCheckedAction;
            ShowSessionsCheckedAction += OnShowSessionsCheckedAction;
            SelectPatientCheckedAction += OnSelectPatientCheckedAction;

            // Dispatcher.Invoke runs synchronously on the UI thread, so message2 is loaded before
            // Resolve formats it a few lines below.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate
            {
                message1 = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbConflictFoundInWSI");
                message2 = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbResolvingConflictsInWSI");

                ConflictResolutionDesc1 = string.Format(message1, PatientsToImport.Count);
            }));

            IsConflictResolvingButtonsEnabled = true;
            IsNewButtonEnabled = true;

            // Shows the first import, or closes the window at once when there are none.
            Resolve(sender);

            // Cancel buttons value update only at the end of import.
            CancelButtonText = DefaultConfigurationData.GetResourceByName("MiscRes:cmdCancel");
        }

        /// <summary>
        /// These three thin wrappers let Resolve name the matching strategy it wants.
        /// </summary>
        private void LocateAndResolve()
        {
            LocateNhaxPatientImportConflicts();
        }

        private void LocateAndResolve(string bespId, int patientId)
        {
            LocateNhaxPatientImportConflicts(bespId, patientId);
        }

        private void LocateAndResolveWSI()
        {
            LocateNhaxPatientImportConflictsWSI();
        }

        /// <summary>
        /// Offers the single existing patient whose ID equals patientId. The scan stops at the
        /// first hit. If the pool does not contain that ID, no candidate is offered and the buttons
        /// are disabled.
        /// </summary>
        private void LocateNhaxPatientImportConflicts(string bespId, int patientId)
        {
            try
            {
                // This dictionary never holds more than the one entry keyed by the current import,
                // so the loop below assigns PatientDetails at most once.
                var dict = new Dictionary<Noah4Patient, List<Noah4Patient>>();

                //New patient in system
                var patient = _currentPatientToImport.Patient;

                //Retrieve Matching patient
                var list = new List<Noah4Patient>();
                foreach (var client in ExistingAllDbPatients)
                {
                    if (client.ID == patientId)
                    {
                        list.Add(client);
                        break;
                    }
                }

                var clientsCount = list.Count();
                if (clientsCount > 0)
                {
                    dict.Add(patient, list.ToList());
                }

                if (dict.Count == 0)
                {
                    //Nothing to do. Disable resolve buttons.
                    IsConflictResolvingButtonsEnabled = false;
                    return;
                }

                foreach (var kvp in dict)
                {
                    PatientDetails = GetConflictingPatientsDetail(kvp.Value);
                }
            }
            catch (Exception ex)
            {
                // Logs the error and rethrows with throw;, which keeps the original stack trace
                // for the command handler's own catch.
                log.ErrorFormat(
                    "PatientManagerControlsLibrary.ViewModel.ImportConflictSolverControlViewModel.LocateNhaxPatientImportConflicts() " +
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Offers existing patients whose first and last names equal the import's, ignoring case
        /// through ToUpper. Only patients with no BackEndSystemPatientId, or one starting with
        /// "NOAH" in any case, qualify. Candidates stay in pool order because no score ordering is
        /// applied.
        /// </summary>
        private void LocateNhaxPatientImportConflictsWSI()
        {
            try
            {
                var dict = new Dictionary<Noah4Patient, List<Noah4Patient>>();

                //Get patient to import
                var patient = _currentPatientToImport.Patient;

                //Retrieve Matching clients
                var list = new List<Noah4Patient>();
                foreach (var client in ExistingAllDbPatients)
                {
                    // && binds tighter than ||, so this reads as: the ID is empty, or it has at
                    // least four characters and starts with NOAH. The length test keeps Substring
                    // from throwing on a short ID such as "AB".
                    if (string.IsNullOrEmpty(client.BackEndSystemPatientId) ||
                        client.BackEndSystemPatientId.Length >= 4 &&
                        client.BackEndSystemPatientId.Substring(0, 4).ToUpper() == "NOAH")
                    {
                        if (client.FirstName.ToUpper() == patient.FirstName.ToUpper() &&
                            client.LastName.ToUpper() == patient.LastName.ToUpper())
                        {
                            list.Add(client);
                        }
                    }
                }

                var clientsCount = list.Count();
                if (clientsCount > 0)
                {
                    dict.Add(patient, list.ToList());
                }

                if (dict.Count == 0)
                {
                    //Nothing to do. Disable resolve buttons.
                    IsConflictResolvingButtonsEnabled = false;
                    return;
                }

                foreach (var kvp in dict)
                {
                    PatientDetails = GetConflictingPatientsDetail(kvp.Value);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(
                    "PatientManagerControlsLibrary.ViewModel.ImportConflictSolverControlViewModel.LocateNhaxPatientImportConflicts() " +
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Offers every existing patient whose first and last names match the import under
        /// MyCompareNoCase, sorted by MatchScore from highest to lowest. The best-scoring patient
        /// therefore lands first and is pre-checked.
        /// </summary>
        private void LocateNhaxPatientImportConflicts()
        {
            try
            {
                var dict = new Dictionary<Noah4Patient, List<Noah4Patient>>();

                //New patient in system
                var patient = _currentPatientToImport.Patient;

                //Retrieve Matching clients
                var matchingClient = ExistingAllDbPatients.Where(client =>
                    client.FirstName.MyCompareNoCase(patient.FirstName) &&
                    client.LastName.MyCompareNoCase(patient.LastName))
                    .OrderByDescending(client => client.MatchScore(patient, _isAutomaticNumbering));

                var clientsCount = matchingClient.Count();
                if (clientsCount > 0)
                {
                    dict.Add(patient, matchingClient.ToList());
                }

                if (dict.Count == 0)
                {
                    //Nothing to do. Disable resolve buttons.
                    IsConflictResolvingButtonsEnabled = false;
                    return;
                }

                foreach (var kvp in dict)
                {
                    PatientDetails = GetConflictingPatientsDetail(kvp.Value);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(
                    "PatientManagerControlsLibrary.ViewModel.ImportConflictSolverControlViewModel.LocateNhaxPatientImportConflicts() " +
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Passes the command by ref to the business API and returns whatever object cmd refers to
        /// afterwards. Callers cast that result to the type their Command produces, such as
        /// Noah4Session[] or a boxed int.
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

        #endregion

        #region Event handlers

        /// <summary>
        /// Expects a PatientDetail and marks its IsCheckedPatientDetails.
        /// </summary>
        private void OnSelectPatientCheckedAction(object obj)
        {
            var pat = obj as PatientDetail;
            pat.IsCheckedPatientDetails = true;
        }

        /// <summary>
        /// Shows the chosen candidate's Description and hides the sessions pane. The two panes are
        /// never shown together by these handlers.
        /// </summary>
        private void OnShowPatientDetailsCheckedAction(object obj)
        {
            var pat = obj as PatientDetail;
            InternalPatientDetails = pat.Description;
            IsPatientDetailsVisible = true;
            IsSessionsVisible = false;
        }

        /// <summary>
        /// Sessions are re-read from the database on every call. Clearing SessionList first means
        /// an argument that is not a PatientDetail leaves the pane empty.
        /// </summary>
        private void OnShowSessionsCheckedAction(object obj)
        {
            var pat = obj as PatientDetail;
            SessionList = null;
            if (pat != null)
            {
                pat.SessionsData = GetSessionsData(pat.ID);
                SessionList = pat.SessionsData;
            }
            IsSessionsVisible = true;
            IsPatientDetailsVisible = false;
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Wraps each patient in a PatientDetail, keeping the input order. The first one is checked
        /// and its details are displayed, so the Resolve command works without any user selection.
        /// An empty input returns an empty list and leaves the panes untouched.
        /// </summary>
        private List<PatientDetail> GetConflictingPatientsDetail(List<Noah4Patient> patients)
        {
            var list = new List<PatientDetail>();

            foreach (var patient in patients)
            {
                var pat = new PatientDetail(patient);
                list.Add(pat);
            }

            if (list.Count > 0)
            {
                var firstPat = list[0];
                firstPat.IsChecked = true;
                firstPat.IsCheckedPatientDetails = true;
                IsPatientDetailsVisible = true;
                IsSessionsVisible = false;
                InternalPatientDetails = firstPat.Description;
            }

            return list;
        }

        /// <summary>
        /// Runs one query for the patient's sessions, then one action query per session, and builds
        /// a display line for each action. For example, initials "XY", manufacturer "M" and module
        /// "N" give "XY:M - N". Without a module name, the action's Description follows the dash
        /// instead.
        /// </summary>
        public List<BindableSessionData> GetSessionsData(int patientID)
        {
            var sessionList = new List<BindableSessionData>();

            var sessions = DatabaseCommandHandler(new Noah4SystemCommand()
            {
                Command = Noah4SystemCommandEnum.SELECTSessionByPatientID,
                Data = patientID
            }) as Noah4Session[];

            // A null result yields an empty list rather than null.
            if (sessions != null)
            {
                foreach (var session in sessions)
                {
                    var sessionData = new BindableSessionData();
                    sessionData.CreateDate = session.CreateDate;
                    sessionData.ID = session.ID;
                    sessionData.PatientID = session.PatientID;

                    // Even if no actions exist for session, add the session.
                    var actions = DatabaseCommandHandler(new Noah4SystemCommand()
                    {
                        Command = Noah4SystemCommandEnum.SELECTActionBySession,
                        Data = session.ID
                    }) as Noah4Action[];

                    // When the action query returns null, the session is still added, but its
                    // Actions property is never assigned.
                    if (actions != null)
                    {
                        var actionDataList = new List<BindableActionData>();

                        foreach (var action in actions)
                        {
                            var actionData = new BindableActionData();
                            var module = GetModuleByAction(action);

                            // show user initials, module, manufacturer 
                            var manufacturer = "";
                            var moduleName = "";
                            if (module != null)
                            {
                                manufacturer = module.Manufacturer.Name;
                                moduleName = module.Name;
                            }
                            else
                            {
                                // Not licensed module so we cannot get it.
                                var manufacturerCode = action.ModuleID >> 16;
                                foreach (var man in _businessApi.Manufactures)
                                {
                                    if (man.Code == manufacturerCode)
                                    {
                                        manufacturer = man.Name;
                                        break;
                                    }
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(action.UserInitials))
                            {
                                actionData.ActionDetails += action.UserInitials;
                            }
                            if (!string.IsNullOrWhiteSpace(manufacturer))
                            {
                                actionData.ActionDetails += ":" + manufacturer;
                            }
                            if (!string.IsNullOrWhiteSpace(moduleName))
                            {
                                actionData.ActionDetails += " - " + moduleName;
                            }
                            else
                            {
                                actionData.ActionDetails += " - " + action.Description;
                            }

                            actionDataList.Add(actionData);
                        }

                        sessionData.Actions = actionDataList;
                    }
                    sessionList.Add(sessionData);
                }
            }

            return sessionList;
        }

        /// <summary>
        /// First looks for an installed module with the action's ModuleID. Failing that, it looks
        /// for an alias whose CanReplaceModuleID equals that ID and returns the installed module
        /// carrying the alias's ModuleID. It returns null when neither search succeeds, and the
        /// caller then falls back to the manufacturer code.
        /// </summary>
        private Himsa.Noah.BusinessAPI.Module GetModuleByAction(Noah4Action act)
        {
            foreach (Himsa.Noah.BusinessAPI.Module module in _businessApi.Modules)
            {
                if (module.ModuleID == act.ModuleID)
                {
                    return module;
                }
            }
            // Module Alias detection
            foreach (var module in _businessApi.ModuleAliases)
            {
                if (module.CanReplaceModuleID == act.ModuleID)
                {
                    foreach (Himsa.Noah.BusinessAPI.Module module2 in _businessApi.Modules)
                    {
                        if (module2.ModuleID == module.ModuleID)
                        {
                            return module2;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Marshals the progress text onto the UI thread synchronously, so the label is updated
        /// before Resolve returns.
        /// </summary>
        private void UpdateDescription(string message)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate
            {
                ConflictResolutionDesc2 = message;
            }));
        }

        /// <summary>
        /// Stores the action and returns the object the database hands back. PutActions does not
        /// use that return value.
        /// </summary>
        private Noah4Action PutNoah4Action(Noah4Action noah4Action)
        {
            var noah4ActionFromDb = (Noah4Action)DatabaseCommandHandler(new Noah4SystemCommand()
            {
                Command = Noah4SystemCommandEnum.UPDATEInsertAction,
                SkipSendEvent = true, // disable notification coming from patient manager itself, otherwise for example Customer Pick-up module gets notification to update the session status.
                Data = noah4Action,
            });
            return noah4ActionFromDb;
        }

        /// <summary>
        /// The direct cast requires the database result to be a boxed int.
        /// </summary>
        private int GetUserIdFromUserInitials(string userInitials)
        {
            var userId = (int)DatabaseCommandHandler(new Noah4SystemCommand()
            {
                Command = Noah4SystemCommandEnum.SELECTUserIDByUserInitials,
                SkipSendEvent = true,   // disable notification coming from patient manager itself, otherwise for example Customer Pick-up module gets notification to update the session status. 
                Data = userInitials,
            });
            return userId;
        }

        /// <summary>
        /// Stores a new session and returns the database's copy. PutActions reads the ID from that
        /// copy, not from the object passed in.
        /// </summary>
        private Noah4Session GetPutNoah4Session(Noah4Session noah4Session)
        {
            var noah4SessionFromDb = (Noah4Session)DatabaseCommandHandler(new Noah4SystemCommand()
            {
                Command = Noah4SystemCommandEnum.UPDATEInsertSession,
                SkipSendEvent = true, // disable notification coming from patient manager itself, otherwise for example Customer Pick-up module gets notification to update the session status.
                Data = noah4Session,
            });
            return noah4SessionFromDb;
        }

        /// <summary>
        /// Overwrites the existing patient p1 with the imported fields from p2, leaving p1's ID and
        /// PatientNo as they were. The value it returns is always true.
        /// </summary>
        private bool UpdatePatientData(ref Noah4Patient p1, Noah4Patient p2)
        {
            // p2 from WSI
            p1.ActivePatient = p2.ActivePatient;
            p1.Address1 = p2.Address1;
            p1.Address2 = p2.Address2;
            p1.Address3 = p2.Address3;
            p1.BirthDate = p2.BirthDate;
            p1.City = p2.City;
            p1.Country = p2.Country;
            p1.CreateDate = p2.CreateDate;
            p1.CreatedBy = p2.CreatedBy;
            p1.EMail = p2.EMail;
            p1.FirstName = p2.FirstName;
            p1.Gender = p2.Gender;
            p1.HomePhone = p2.HomePhone;
            p1.Insurance1 = p2.Insurance1;
            p1.Insurance2 = p2.Insurance2;
            p1.LastName = p2.LastName;
            p1.MiddleName = p2.MiddleName;
            p1.MobilePhone = p2.MobilePhone;
            p1.Other1 = p2.Other1;
            p1.Other2 = p2.Other2;
            // The GUID is taken over only when it is non-empty and no patient in the pool already
            // carries it. For example, an imported GUID already held by another patient leaves
            // p1's GUID unchanged.
            if (p2.PatientGUID != Guid.Empty)
            {
                var c = ExistingAllDbPatients.Where(p => p.PatientGUID == p2.PatientGUID).FirstOrDefault();
                if (c == null)
                {
                    p1.PatientGUID = p2.PatientGUID;
                }
            }
            p1.Physician = p2.Physician;
            p1.Province = p2.Province;
            p1.Referral = p2.Referral;
            p1.Salutation = p2.Salutation;
            p1.SSNumber = p2.SSNumber;
            p1.Title = p2.Title;
            p1.UserID = p2.UserID;
            p1.WorkPhone = p2.WorkPhone;
            p1.Zip = p2.Zip;

            var noah4UpdatePatientIdBackEndSystemPatientId = new Noah4UpdatePatientIdBackEndSystemPatientId()
            {
                PatientID = p1.ID,
                BackEndSystemPatientID = p2.BackEndSystemPatientId
            };
            // Copying the back-end ID onto p1 lets PutPatientAndActionsForUpdate write the link
            // from the patient record itself.
            p1.BackEndSystemPatientId = p2.BackEndSystemPatientId;

            return true;
        }

        /// <summary>
        /// The steps must run in this order. Saving the patient returns the ID, the link command
        /// needs that ID, and PutActions needs it to attach new sessions to the patient.
        /// </summary>
        private void PutPatientAndActionsForUpdate(Noah4Patient patient, List<Noah4Action> actions)
        {
            patient.ID = (int)DatabaseCommandHandler(new Noah4SystemCommand()
            {
                Command = Noah4SystemCommandEnum.UPDATEInsertPatient,
                SkipSendEvent = true,   // disable notification coming from patient manager itself, otherwise for example Customer Pick-up module gets notification to update the session status.
                Data = patient,
            });

            var noah4UpdatePatientIdBackEndSystemPatientId = new Noah4UpdatePatientIdBackEndSystemPatientId()
            {
                PatientID = patient.ID,
                BackEndSystemPatientID = patient.BackEndSystemPatientId
            };
            DatabaseCommandHandler(new Noah4SystemCommand()
            {
                Command = Noah4SystemCommandEnum.UPDATEPatientIdEntryA4WithBackEndSystemPatientIdEntryB,
                Data = noah4UpdatePatientIdBackEndSystemPatientId,
            });

            PutActions(patient, actions);
        }

        /// <summary>
        /// Returns false, having written nothing, when the user leaves the patient number unchanged
        /// in the manual-number dialog. Otherwise it saves the patient, stores its actions and
        /// returns true.
        /// </summary>
        private bool PutPatientAndActionsForNew(Noah4Patient patient, List<Noah4Action> actions)
        {
            #region PatientNo
            if (_isAutomaticNumbering)
            {
                // With automatic numbering, the patient is inserted first because the number is
                // derived from the database ID.
                patient.ID = (int)DatabaseCommandHandler(new Noah4SystemCommand()
                {
                    Command = Noah4SystemCommandEnum.UPDATEInsertPatient,
                    SkipSendEvent = true,   // disable notification coming from patient manager itself, otherwise for example Customer Pick-up module gets notification to update the session status.
                    Data = patient,
                });

                // The ID is padded to seven digits, so ID 42 becomes "0000042". A second save runs
                // only when the stored number differs from that.
                var patientNo = patient.ID.ToString("D7");
                if (string.IsNullOrEmpty(patient.PatientNo) ||
                    patient.PatientNo != patientNo)
                {
                    patient.PatientNo = patientNo;
                    DatabaseCommandHandler(new Noah4SystemCommand()
                    {
                        Command = Noah4SystemCommandEnum.UPDATEInsertPatient,
                        SkipSendEvent = true,   // disable notification coming from patient manager itself, otherwise for example Customer Pick-up module gets notification to update the session status.
                        Data = patient,
                    });
                }
            }
            else
            {
                // Show registration form.
                var patientNoInputWindow = new PatientNoInputWindow();
                var vm = new PatientNoInputControlViewModel(_businessApi, patient);
                patientNoInputWindow.DataContext = vm;

                // The number is captured before the modal dialog. If it still equals this value
                // afterwards, the import is abandoned.
                string oldPatientNo = patient.PatientNo;

                patientNoInputWindow.ShowDialog();

                string patientNo = patient.PatientNo;
                if (oldPatientNo == patientNo)
                {
                    return false;
                }

                patient.ID = (int)DatabaseCommandHandler(new Noah4SystemCommand()
                {
                    Command = Noah4SystemCommandEnum.UPDATEInsertPatient,
                    SkipSendEvent = true,   // disable notification coming from patient manager itself, otherwise for example Customer Pick-up module gets notification to update the session status.
                    Data = patient,
                });
            }
            #endregion

            PutActions(patient, actions);

            return true;
        }

        /// <summary>
        /// Each action passing XML validation gets its own new session, dated with the action's
        /// CreateDate, and is written after its UserID and SessionID are filled in. Actions failing
        /// validation are logged and skipped. A null list writes nothing.
        /// </summary>
        private void PutActions(Noah4Patient patient, List<Noah4Action> actions)
        {
            if (actions != null)
            {
                foreach (var act in actions)
                {
                    string xmlErrors = string.Empty;
                    if (NoahValidateXMLFormat.ValidateActionBlob(act.PublicBlob, act.DataTypeCode, act.DataFmtStd,
                        ref xmlErrors))
                    {
                        // Create new session
                        var noah4Session = new Noah4Session();
                        noah4Session.CreateDate = act.CreateDate;
                        noah4Session.PatientID = patient.ID;
                        noah4Session = GetPutNoah4Session(noah4Session);
                        // Write action to session.
                        act.UserID = GetUserIdFromUserInitials(act.UserInitials);
                        act.SessionID = noah4Session.ID;
                        PutNoah4Action(act);
                    }
                    else
                    {
                        log.ErrorFormat("Public data in action could not be validated: {0}", xmlErrors);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the import at _index, or closes the window once every import has been shown. With
        /// three imports, the calls at _index 0, 1 and 2 each display one patient, and the fourth
        /// call closes the window.
        /// </summary>
        private void Resolve(object sender)
        {
            if (PatientsToImport.Count >= (_index + 1))
            {
                _currentPatientToImport = PatientsToImport[_index];
                ImportedPatientDetails = PatientsToImport[_index].PatientDescription;

                IsConflictResolvingButtonsEnabled = true;
                IsNewButtonEnabled = true;

                //search patient WSI id
                var bespId = _currentPatientToImport.Bespid;
                var patientId = (int)DatabaseCommandHandler(new Noah4SystemCommand()
                {
                    Command = Noah4SystemCommandEnum.SELECTPatientIdByBackEndSystemPatientId,
                    Data = bespId,
                });

                if (patientId > 0)
                {
                    IsNewButtonEnabled = false;
                    LocateAndResolve(bespId, patientId);
                }
                else if (string.IsNullOrEmpty(bespId))
                {
                    LocateAndResolve();
                }
                else
                {
                    LocateAndResolveWSI();
                }

                // Incrementing before formatting makes the progress 1-based: after the first
                // import is shown, message2 receives 1 and the total count.
                _index++;
                UpdateDescription(string.Format(message2, _index, PatientsToImport.Count));
            }
            else
            {
                CloseWindow(sender);
            }
        }

        /// <summary>
        /// Sends the current import's WsiID, as a string, to the database. It is called only after
        /// the patient has been saved.
        /// </summary>
        private void UpdatePatientInWSI()
        {
            var patientId = _currentPatientToImport.WsiID.ToString();
            DatabaseCommandHandler(new Noah4SystemCommand()
            {
                Command = Noah4SystemCommandEnum.UPDATENoahIdWithWSI,
                Data = patientId,
            });
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes it. Both finishing and
        /// cancelling report false.
        /// </summary>
        private void CloseWindow(object sender)
        {
            var wnd = sender as Window;
            wnd.DialogResult = false;
        }

        #endregion

        #region Command handlers

        /// <summary>
        /// Merges the import into the first checked candidate, saves the candidate with the
        /// import's actions, updates the link, counts the merge and moves to the next import.
        /// </summary>
        private void OnResolveButtonCommand(object sender)
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Enter: {0}", MethodBase.GetCurrentMethod().Name);
                }

                // retrieve master patient data 
                var patientDetail = PatientDetails.Where(p => p.IsChecked).FirstOrDefault();
                // With no checked candidate, the handler returns without counting or advancing, so
                // the same import stays on screen.
                if (patientDetail == null)
                {
                    return;
                }

                var patient = patientDetail.Patient;

                // modify master patient data with imported data except patient no
                var p2 = _currentPatientToImport.Patient;
                var actions = _currentPatientToImport.Noah4Actions;

                var success = UpdatePatientData(ref patient, p2);
                if (success)
                {
                    // modify master patient list in DB 
                    PutPatientAndActionsForUpdate(patient, actions);
                    //update WSI with correct Noah id.
                    UpdatePatientInWSI();
                }
                ResolvedPatients++;
                // goto next
                Resolve(sender);
            }
            catch (Exception ex)
            {
                log.Error(
                    "PatientManagerControlsLibrary.ViewModel.PatientListFieldsSetupControlViewModel::OnResolveButtonCommand() " +
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Adds the import as a new patient together with its actions. When
        /// PutPatientAndActionsForNew returns false, nothing is saved or counted, yet the handler
        /// still advances, and SkippedPatients is not incremented.
        /// </summary>
        private void OnNewButtonCommand(object sender)
        {
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("Enter: {0}", MethodBase.GetCurrentMethod().Name);
                }

                // modify patient list in DB, add new client from import data
                var patient = _currentPatientToImport.Patient;
                var actions = _currentPatientToImport.Noah4Actions;

                // if automatic numbering does not value patient no then no import.
                if (PutPatientAndActionsForNew(patient, actions))
                {
                    //update WSI with correct Noah id.
                    UpdatePatientInWSI();
                    NewPatients++;
                }

                // goto next
                Resolve(sender);
            }
            catch (Exception ex)
            {
                log.Error(
                    "PatientManagerControlsLibrary.ViewModel.PatientListFieldsSetupControlViewModel::OnNewButtonCommand() " +
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Counts the import as skipped and advances without writing anything to the database.
        /// </summary>
        private void OnSkipButtonCommand(object sender)
        {
            try
            {
                SkippedPatients++;
                // goto next
                Resolve(sender);
            }
            catch (Exception ex)
            {
                log.Error(
                    "PatientManagerControlsLibrary.ViewModel.PatientListFieldsSetupControlViewModel::OnSkipButtonCommand() " +
                    ex);
                throw;
            }
        }

        /// <summary>
        /// Closes the dialog at once. Imports already merged or added stay in the database, and the
        /// counters keep their values.
        /// </summary>
        private void OnCancelButtonCommand(object sender)
        {
            try
            {
                CloseWindow(sender);
            }
            catch (Exception ex)
            {
                log.Error(
                    "PatientManagerControlsLibrary.ViewModel.PatientListFieldsSetupControlViewModel::OnCancelButtonCommand() " +
                    ex);
                throw;
            }
        }

        #endregion
    }
}
