/*
 * Drives an export dialog: the user picks which patients to export and a purpose, then
 * ExportPatients writes them on a worker thread to a CSV, NHA, NHAX or XML file chosen by the file
 * extension. Progress is reported through bound properties. The constructor fixes the initial
 * choices from the flags and the selection it is given. Each format method walks the same patient
 * list, collects per-patient failures as "Last, First" strings, and marshals progress text and
 * value to the UI thread through the application dispatcher. Failures or an exception are shown in
 * a message box, after which the window is closed with DialogResult true; a run that completes
 * also sets a success description and enables the OK button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Implementation;
using BusinessSystemExternalControlsLibrary.Controls;
using CommonControlsLibrary.Model;
using PatientManagerServer;
using PatientManagerServer.ImportExport;
using PatientManagerControlsLibrary.Implementation;
using log4net;
using NoahSystemCS_SharedLib;
using CommonControlsLibrary;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;

namespace PatientManagerControlsLibrary.ViewModel
{
    public class ProgressBarControlViewModel : ViewModelBase
    {
        #region Private Members
        private bool _isOkButtonEnabled;
        private bool _isExportSelectedPatients = false;
        private bool _isExportListPatients = false;
        private bool _isExportUseOnAnotherInstallation = false;
        private bool _isExportDataForOtherUse = false;
        private bool _isExportInXmlFormat = false;
        private bool _isExportSelectedPatientsEnabled = false;
        private bool _isExportInOtherFormatsEnabled = false;
        private bool _isExportInNativeFormatsEnabled = false;
        /// <summary>
        /// Progress range. The constructor sets 0 to 100, and each export method replaces the
        /// maximum with the patient count, so the value can simply be the number of patients
        /// processed.
        /// </summary>
        private double _minValue;
        private double _maxValue;
        private double _progressBarValue;

        private Himsa.Noah.BusinessAPI.BusinessAPI _businessApi;
        private PatientManager _patientManager;
        private string _progressBarHeader;
        private string _progressBarDesc;
        private string _exportSelectedPatientsText;
        private string _exportListPatientsText;
        /// <summary>
        /// Patients selected by the caller, exported as they are when IsExportSelectedPatients is
        /// set. May be null, which the constructor treats as no selection.
        /// </summary>
        private ObservableCollection<object> _selectedPatients;
        /// <summary>
        /// Count of the full or searched list, used only for the label text; the export itself
        /// builds its own list.
        /// </summary>
        private int _allOrSearchedPatientsCount;

        #endregion

        #region Public Properties

        public double MinValue
        {
            get
            {
                return _minValue;
            }

            set
            {
                if (_minValue != value)
                {
                    _minValue = value;
                    OnPropertyChanged("MinValue");
                }
            }
        }

        public double MaxValue
        {
            get
            {
                return _maxValue;
            }

            set
            {
                if (_maxValue != value)
                {
                    _maxValue = value;
                    OnPropertyChanged("MaxValue");
                }
            }
        }

        public string ProgressBarHeader
        {
            get
            {
                return _progressBarHeader;
            }
            set
            {
                if (_progressBarHeader != value)
                {
                    _progressBarHeader = value;
                    OnPropertyChanged("ProgressBarHeader");
                }
            }
        }

        public double ProgressBarValue
        {
            get
            {
                return _progressBarValue;
            }
            set
            {
                if (_progressBarValue != value)
                {
                    _progressBarValue = value;
                    OnPropertyChanged("ProgressBarValue");
                }
            }
        }

        public string ProgressBarDesc
        {
            get
            {
                return _progressBarDesc;
            }

            set
            {
                if (_progressBarDesc != value)
                {
                    _progressBarDesc = value;
                    OnPropertyChanged("ProgressBarDesc");
                }
            }
        }

        public bool IsOkButtonEnabled
        {
            get
            {
                return _isOkButtonEnabled;
            }

            set
            {
                if (_isOkButtonEnabled != value)
                {
                    _isOkButtonEnabled = value;
                    OnPropertyChanged("IsOkButtonEnabled");
                }
            }
        }

        public bool IsExportSelectedPatients
        {
            get
            {
                return _isExportSelectedPatients;
            }

            set
            {
                if (_isExportSelectedPatients != value)
                {
                    _isExportSelectedPatients = value;
                    OnPropertyChanged("IsExportSelectedPatients");
                }
            }
        }

        public bool IsExportListPatients
        {
            get
            {
                return _isExportListPatients;
            }

            set
            {
                if (_isExportListPatients != value)
                {
                    _isExportListPatients = value;
                    OnPropertyChanged("IsExportListPatients");
                }
            }
        }

        public string ExportSelectedPatientsText
        {
            get
            {
                return _exportSelectedPatientsText;
            }
            set
            {
                if (_exportSelectedPatientsText != value)
                {
                    _exportSelectedPatientsText = value;
                    OnPropertyChanged("ExportSelectedPatientsText");
                }
            }
        }

        public string ExportListPatientsText
        {
            get
            {
                return _exportListPatientsText;
            }
            set
            {
                if (_exportListPatientsText != value)
                {
                    _exportListPatientsText = value;
                    OnPropertyChanged("ExportListPatientsText");
                }
            }
        }

        public bool IsExportUseOnAnotherInstallation
        {
            get
            {
                return _isExportUseOnAnotherInstallation;
            }

            set
            {
                if (_isExportUseOnAnotherInstallation != value)
                {
                    _isExportUseOnAnotherInstallation = value;
                    // Turning this option on also sets PurposeOptionIndex to 1; turning it off
                    // leaves the index unchanged.
                    if (value)
                        PurposeOptionIndex = 1;
                    OnPropertyChanged("IsExportUseOnAnotherInstallation");
                }
            }
        }

        public bool IsExportDataForOtherUse
        {
            get
            {
                return _isExportDataForOtherUse;
            }

            set
            {
                if (_isExportDataForOtherUse != value)
                {
                    _isExportDataForOtherUse = value;
                    if (value)
                        PurposeOptionIndex = 3;
                    OnPropertyChanged("IsExportDataForOtherUse");
                }
            }
        }

        public bool IsExportInXmlFormat
        {
            get
            {
                return _isExportInXmlFormat;
            }

            set
            {
                if (_isExportInXmlFormat != value)
                {
                    _isExportInXmlFormat = value;
                    if (value)
                        PurposeOptionIndex = 4;
                    OnPropertyChanged("IsExportInXmlFormat");
                }
            }
        }

        /// <summary>
        /// Holds the purpose of the last option switched on: 1, 3 or 4 from the three setters
        /// above, or 0 if none was. Raises no change notification.
        /// </summary>
        public int PurposeOptionIndex { get; set; }

        public bool IsExportSelectedPatientsEnabled
        {
            get
            {
                return _isExportSelectedPatientsEnabled;
            }

            set
            {
                if (_isExportSelectedPatientsEnabled != value)
                {
                    _isExportSelectedPatientsEnabled = value;
                    OnPropertyChanged("IsExportSelectedPatientsEnabled");
                }
            }
        }

        public bool IsExportInOtherFormatsEnabled
        {
            get
            {
                return _isExportInOtherFormatsEnabled;
            }

            set
            {
                if (_isExportInOtherFormatsEnabled != value)
                {
                    _isExportInOtherFormatsEnabled = value;
                    OnPropertyChanged("IsExportInOtherFormatsEnabled");
                }
            }
        }

        public bool IsExportInNativeFormatsEnabled
        {
            get
            {
                return _isExportInNativeFormatsEnabled;
            }

            set
            {
                if (_isExportInNativeFormatsEnabled != value)
                {
                    _isExportInNativeFormatsEnabled = value;
                    OnPropertyChanged("IsExportInNativeFormatsEnabled");
                }
            }
        }

        public string ColumnsToDisplay { get; set; }


        #region Commands

        private ICommand _okButtonCommand;
        public ICommand OkButtonCommand
        {
            get
            {
                if (_okButtonCommand == null)
                    _okButtonCommand = new DelegateCommand<Object>(OnOkCommand);

                return _okButtonCommand;
            }
        }

        private ICommand _okExportOptionButtonCommand;
        public ICommand OkExportOptionButtonCommand
        {
            get
            {
                if (_okExportOptionButtonCommand == null)
                    _okExportOptionButtonCommand = new DelegateCommand<Object>(OnOkExportOptionButtonCommand);

                return _okExportOptionButtonCommand;
            }
        }
        #endregion

        #endregion

        #region Constructors
        public ProgressBarControlViewModel(Himsa.Noah.BusinessAPI.BusinessAPI businessApi, PatientManager patientManager, ObservableCollection<object> selectedPatients, int patientsCount, bool isNative, bool isOther)
        {
            this._businessApi = businessApi;
            this._patientManager = patientManager;

            this.MinValue = 0;
            this.MaxValue = 100;
            IsOkButtonEnabled = false;

            // isNative wins over isOther. true/true and true/false both pick the installation
            // purpose (index 1), false/true picks other use (index 3), and false/false selects no
            // purpose, so the index stays 0.
            if (isNative && isOther || isNative)
                IsExportUseOnAnotherInstallation = true;
            else if (isOther)
                IsExportDataForOtherUse = true;

            _selectedPatients = selectedPatients;
            _allOrSearchedPatientsCount = patientsCount;

            // Only a non-empty selection enables and checks the selected-patients choice.
            // Otherwise the list choice is checked and the selected choice stays disabled.
            if (IsContains(_selectedPatients))
            {
                IsExportSelectedPatients = true;
                IsExportSelectedPatientsEnabled = true;
            }
            else
                IsExportListPatients = true;

            // Each resource string is a format with one placeholder for the count; a null
            // selection is shown as 0.
            ExportSelectedPatientsText = string.Format(DefaultConfigurationData.GetResourceByName("PatientDataRes:rbExportSelectedPatients"), (_selectedPatients == null) ? 0 : _selectedPatients.Count);
            ExportListPatientsText = string.Format(DefaultConfigurationData.GetResourceByName("PatientDataRes:rbExportListPatients"), _allOrSearchedPatientsCount);
        }

        /// <summary>
        /// True only when the collection is non-null and has at least one item.
        /// </summary>
        bool IsContains(ObservableCollection<object> patients)
        {
            if (patients != null && patients.Count > 0)
                return true;
            return false;
        }

        #endregion

        #region Private Methods

        private void OnOkCommand(object obj)
        {
            // Closes a modal window with DialogResult false; obj must be the Window passed as
            // command parameter.
            var w = obj as Window;
            w.DialogResult = false;
        }

        private void OnOkExportOptionButtonCommand(object obj)
        {
            var w = obj as Window;
            // Marks the dialog as accepted, then also calls Close. ExportPatients calls this
            // directly on the UI thread to close the progress window after a reported error.
            w.DialogResult = true;
            w.Close();
        }
        #endregion

        #region Methods
        private void UpdateProgressBar(string message, double counter)
        {
            // Invoke is synchronous, so the worker thread waits until the UI thread has set both
            // values before it moves on to the next patient.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate
            {
                ProgressBarHeader = message;
                ProgressBarValue = counter;
            }));
        }

        /// <summary>
        /// Writes patients to an NHAX file one by one and returns the names of patients whose
        /// export threw. An error outside the per-patient step is logged and rethrown, which aborts
        /// the whole export.
        /// </summary>
        private List<string> NhaxExport(string fileName, ObservableCollection<object> patients)
        {
            List<string> failedItems = new List<string>();
            int counter = 0;
            try
            {
                // MaxValue is set from the calling thread, not through the dispatcher.
                MaxValue = patients.Count;
                string message = "";

                // The progress template is read on the UI thread, then formatted with the running
                // counter and the total; for example, the third of 10 patients gives
                // string.Format(message, 3, 10.0).
                Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate
                {
                    message = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbExportingPatients");
                }));

                using (PatientManagerServer.ImportExport.Nhax_Export exporter = new PatientManagerServer.ImportExport.Nhax_Export(fileName, _businessApi))
                {
                    // The foreach casts each item to Patient. An item of another type throws
                    // outside the inner try and ends the export through the outer catch.
                    foreach (Patient p in patients)
                    {
                        counter++;
                        try
                        {
                            exporter.ExportPatient(p.ID);
                        }
                        catch(Exception ex)
                        {
                            l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ProgressBarControlViewModel.NhaxExport() " + ex.ToString());
                            // A failed patient is recorded and the loop continues; the counter
                            // still advances, so the bar reaches the total.
                            failedItems.Add(p.LastName + ", " + p.FirstName);
                        }

                        UpdateProgressBar(string.Format(message, counter, MaxValue), counter);
                    }
                    // Users are exported once, after all patients, and then the file is finalized
                    // before the writer is disposed.
                    exporter.ExportUsers();
                    exporter.NHA_Finalize();
                }
                
            }
            catch(Exception ex)
            {
                l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ProgressBarControlViewModel.NhaxExport() " + ex.ToString());
                throw;
            }
            return failedItems;
          
        }

        /// <summary>
        /// Writes an NHA file, which needs a client info table alongside the patient data, and
        /// returns the names of patients that failed.
        /// </summary>
        private List<string> NhaExport(string fileName, ObservableCollection<object> patients)
        {
            List<string> failedItems = new List<string>();
            int counter = 0;
            try
            {
                MaxValue = patients.Count;
                string message = "";

                Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate
                {
                    message = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbExportingPatients");
                }));

                using (PatientManagerServer.ImportExport.NHA_Writer exporter = new PatientManagerServer.ImportExport.NHA_Writer(fileName, ImportConflictSolverControlViewModel.DEFAULT_COUNTRY_CODE, ImportConflictSolverControlViewModel.DEFAULT_LANGUAGE_CODE, _businessApi))
                {

                    PatientSectionClientInfo[] ClientInfo;
                    // The writer sizes the client info array from the patient count before any
                    // patient is written.
                    ClientInfo = exporter.InitalizeNhaFile(patients.Count);
                    // cnt advances only after a patient exports successfully, so successful
                    // entries are packed at the front of ClientInfo. Example: if the second of
                    // three patients fails, its partly filled slot 1 is overwritten by the third
                    // patient, and slot 2 keeps whatever InitalizeNhaFile put there.
                    int cnt = 0;
                    string[] dateFormat = { "yyyyMMddTHH:mm:ss", "yyyyMMdd", "dd.MM.yy", "yyyyMMddTHH:mm:ss:fff" };
                    foreach (Patient p in patients)
                    {
                        counter++;
                        try
                        {
                            ClientInfo[cnt].PatientNo = p.PatientNo;
                            ClientInfo[cnt].FirstName = p.FirstName;
                            ClientInfo[cnt].LastName = p.LastName;
                            // DateTime.MinValue marks an unknown birth date and is written as an
                            // empty string. A real date uses dateFormat[1], so 5 March 1970
                            // becomes "19700305".
                            if (p.BirthDate != DateTime.MinValue)
                                ClientInfo[cnt].BirthDay = p.BirthDate.ToString(dateFormat[1]);
                            else
                                ClientInfo[cnt].BirthDay = String.Empty;

                            // The offset returned for the patient is stored as an int in its
                            // client info entry; if this call throws, cnt is not advanced.
                            ClientInfo[cnt].FileOffset = (int)exporter.ExportPatient(p.ID);
                            cnt += 1;

                        }
                        catch (Exception ex)
                        {
                            l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ProgressBarControlViewModel.NhaExport() " + ex.ToString());
                            failedItems.Add(p.LastName + ", " + p.FirstName);
                        }

                        UpdateProgressBar(string.Format(message, counter, MaxValue), counter);
                    }
                    // The user section offset is stored in the root section before the client info
                    // table is written and the file is finalized.
                    exporter.rootsection.UserOffset = (int)exporter.ExportUsers();
                    exporter.WriteClientInfo(ClientInfo);
                    exporter.NHA_Finalize();
                }

            }
            catch (Exception ex)
            {
                l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ProgressBarControlViewModel.NhaExport() " + ex.ToString());
                throw;
            }
            return failedItems;

        }
        /// <summary>
        /// Writes a CSV file through CSV_Export and returns the names of patients whose export
        /// threw.
        /// </summary>
        private List<string> CsvExport(string fileName, ObservableCollection<object> patients)
        {
            List<string> failedItems = new List<string>();
            int counter = 0;
            try
            {
                MaxValue = patients.Count;
                string message = ""; 

                Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate
                {                    
                    message = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbExportingPatients");
                }));

                using (PatientManagerServer.ImportExport.CSV_Export exporter = new PatientManagerServer.ImportExport.CSV_Export(_businessApi))
                {
                    // CSV_Initialize opens the file before any patient is exported, and
                    // CSV_Finalize closes it after the loop.
                    exporter.CSV_Initialize(fileName, false, true);
                    foreach (Patient p in patients)
                    {
                        counter++;
                        try
                        {
                            exporter.ExportPatient(p.ID);
                        }
                        catch (Exception ex)
                        {
                            l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ProgressBarControlViewModel.CsvExport() " + ex.ToString());
                            failedItems.Add(p.LastName + ", " + p.FirstName);
                        }

                        UpdateProgressBar(string.Format(message, counter, MaxValue), counter);
                    }
                    exporter.CSV_Finalize();
                }
                
            }
            catch (Exception ex)
            {
                l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ProgressBarControlViewModel.CsvExport() " + ex.ToString());
                throw;
            }
            return failedItems;
        }

        /// <summary>
        /// Writes an XML file and returns the names of patients the exporter rejected.
        /// </summary>
        private List<string> XmlExport(string fileName, ObservableCollection<object> patients)
        {
            List<string> failedItems = new List<string>();
            int counter = 0;
            try
            {
                MaxValue = patients.Count;
                string message = "";

                Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate
                {
                    message = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbExportingPatients");
                }));

                using (PatientManagerServer.ImportExport.PatientsDataXML exporter = new PatientManagerServer.ImportExport.PatientsDataXML(fileName, _businessApi))
                {
                    foreach (Patient p in patients)
                    {
                        counter++;
                        // Here a failed patient is signalled by a false return rather than an
                        // exception. An exception from ExportPatient is not caught per patient, so
                        // it aborts the whole export.
                        if (!exporter.ExportPatient(p.ID))
                        {
                            failedItems.Add(p.LastName + ", " + p.FirstName);
                        }

                        UpdateProgressBar(string.Format(message, counter, MaxValue), counter);
                    }
                    exporter.XML_Finalize();
                }
                
            }
            catch (Exception ex)
            {
                l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.ProgressBarControlViewModel.XmlExport() " + ex.ToString());
                throw;
            }
            return failedItems;
        }

        /// <summary>
        /// Starts the export on a new thread and returns at once. The thread builds the patient
        /// list, picks the format from the extension, reports failures and enables OK. Any
        /// exception is logged, shown to the user, and closes window.
        /// </summary>
        public void ExportPatients(string fileName, ThreadSafeObservableCollection<Patient> searchedPatients, bool isSearchResults, ProgressBarWindow window)
        {
            // A Thread created this way is a foreground thread, so the process keeps running until
            // the export ends.
            Thread t = new Thread(() =>
            {
                // A blank file name ends the thread with nothing written and the OK button left
                // disabled.
                try
                {
                    //Get patients according to the selection
                    if (string.IsNullOrWhiteSpace(fileName))
                        return;

                    ObservableCollection<object> patients = new ObservableCollection<object>();
                    // The source is chosen in this order: the caller's selection when that option
                    // is chosen, else the search results when isSearchResults is true, else every
                    // patient from the patient manager. The selection collection is used directly,
                    // not copied.
                    if (IsExportSelectedPatients)
                        patients = _selectedPatients;
                    else
                    {
                        if (isSearchResults)
                        {
                            foreach (Patient p in searchedPatients)
                            {
                                patients.Add(p);
                            }
                        }
                        else
                        {
                            List<Patient> allpatients;
                            _patientManager.GetPatients(out allpatients, null);
                            foreach (Patient p in allpatients)
                            {
                                patients.Add(p);
                            }
                        }
                    }
                    
                                   
                    // The extension is compared in lower case, so "Patients.NHAX" picks the NHAX
                    // writer; only these four extensions are handled.
                    string ext = System.IO.Path.GetExtension(fileName).ToLower();
                    List<string> result = null;

                    switch (ext)
                    {
                        case ".csv":
                            result = CsvExport(fileName, patients);
                            break;
                        case ".nha":
                            result = NhaExport(fileName, patients);
                            break;
                        case ".nhax":
                            result = NhaxExport(fileName, patients);
                            break;
                        case ".xml":
                            result = XmlExport(fileName, patients);
                            break;
                    }

                    if (result.Count > 0)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate
                        {
                            l.log.Error("PatientManagerControlsLibrary.ViewModel.ProgressBarControlViewModell.ExportPatients errors found when exporting patients. Extension = " + ext);
                            int code;
                            string message, scope, internalMessage, imessage;
                            // Fewer than 50 failures: the names are appended one per line after
                            // the error text. 50 or more: only the error text for too many
                            // failures is shown.
                            if (result.Count < 50)
                            {
                                string resultMessages = "";
                                foreach (string strMessage in result)
                                {
                                    resultMessages += strMessage + "\r\n";
                                }                                
                                PRIVEVEX.Noah.CommonUtil.Text.GetError("tbExportPartialFailed", out code, out scope, out internalMessage, Privevex.Noah.EQATECLog.EQATECLog.Noah4ErrorLog);
                                // The text shown is the error code followed by its message, and
                                // the caption is "Noah 4 - " followed by the scope.
                                message = String.Format("{0} {1}", code, internalMessage);
                                message = message + "\r\n" + resultMessages;
                                imessage = "Noah 4 - " + scope;
                              
                            }
                            else
                            {
                                PRIVEVEX.Noah.CommonUtil.Text.GetError("tbExportPartialFailedToMany", out code, out scope, out internalMessage, Privevex.Noah.EQATECLog.EQATECLog.Noah4ErrorLog);
                                message = String.Format("{0} {1}", code, internalMessage);
                                imessage = "Noah 4 - " + scope;
                            }
                            CustomMessageBox.Show(message, imessage, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            // Closes the progress window with DialogResult true once the user
                            // dismisses the message.
                            OnOkExportOptionButtonCommand(window);
                        }));
                    }

                    // Runs after any partial-failure report as well.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate
                    {
                        ProgressBarDesc = DefaultConfigurationData.GetResourceByName("PatientDataRes:tbPatientsExportedSuccessfully");
                    }));

                    // Set from the worker thread directly, unlike the description above.
                    IsOkButtonEnabled = true;
                }
                catch (Exception e)
                {
                    l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.OnExportPatientsCommand() " + e);
                    int code;
                    string scope, internalMessage;                    
                    // After logging, the generic export error is looked up and shown on the UI
                    // thread; the window is then closed the same way as after partial failures.
                    PRIVEVEX.Noah.CommonUtil.Text.GetError("tbExportException", out code, out scope, out internalMessage, Privevex.Noah.EQATECLog.EQATECLog.Noah4ErrorLog);
                    string strMessage = String.Format("{0} {1}", code, internalMessage);
                    string caption = "Noah 4 - " + scope;
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, new ThreadStart(delegate
                    {
                        CustomMessageBox.Show(strMessage, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                        OnOkExportOptionButtonCommand(window);
                    }));
                }
            });
            t.Start();
        }
        #endregion

    }
}
