/*
 * Runs a WPF patient list. It holds the shown Patients collection, the GridView columns built from
 * the field configuration, and the sort, search and selection state. Commands and UI actions from
 * the view become calls on PatientManager and BusinessAPI. The constructor only builds columns:
 * the PatientManager arrives through Init, which must run before any load.
 * OnListViewCollectionChanged is the central reload and picks its path from the current simple
 * search, an active advanced search or a requested patient ID. Searches start new threads that
 * hand list updates to the Dispatcher, and scrolling appends rows from a buffered PatientList.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using log4net;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Threading;
using System.Collections.Specialized;
using Himsa.Noah.BusinessAPI;
using System.Globalization;
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Controls;
using CommonControlsLibrary.ViewModel;
using PatientManagerServer;
using CommonControlsLibrary.Model;
using CommonControlsLibrary.Implementation;
using NoahSystemCS_SharedLib;
using BusinessSystemExternalControlsLibrary.Model;
using BusinessSystemExternalControlsLibrary.Converters;
using PatientManagerControlsLibrary.Implementation;
using PatientManagerControlsLibrary.Controls;
using PatientManagerControlsLibrary.View;
using Microsoft.Win32;
using System.IO;
using Unity;
using CommonControlsLibrary;
using System.Windows.Media;
using Privevex.Noah.EQATECLog;
using PRIVEVEX.Noah.CommonUtil;
using Patient = BusinessSystemExternalControlsLibrary.Patient;

namespace PatientManagerControlsLibrary.ViewModel
{
    /// <summary>
    /// Derives from DependencyObject so its state can be dependency properties for XAML binding;
    /// these may only be read or set on the object's own Dispatcher thread, which is why the
    /// worker-thread search paths wrap their property and collection updates in
    /// Dispatcher.InvokeIfRequired calls.
    /// </summary>
    public class PatientListControlViewModel : DependencyObject
    {
        #region Fields

        /// <summary>
        /// Read once from the application resources when the instance is built;
        /// SetAdvanceSearchActive copies it into ActiveAdvanceSearchBackground, and a non-null
        /// value there is what OnListViewCollectionChanged treats as an active advanced search.
        /// </summary>
        private LinearGradientBrush _activeAdvanceSearchBackground = 
            Application.Current.Resources["ActiveModuleButtonBackgroundBrush"] as
            LinearGradientBrush;
        /// <summary>
        /// Column the list is currently sorted by, paired with _lastDirection; GetSortOrder turns
        /// the pair into _sortInfo, and when it is null the sort is restored from the field
        /// configuration instead.
        /// </summary>
        private SortableGridViewColumn _lastColumnClicked;
       
        /// <summary>
        /// Direction of the last column sort; clicking the same column again flips it, clicking
        /// another column resets it to ascending.
        /// </summary>
        private ListSortDirection _lastDirection;

        /// <summary>
        /// Supplied by Init; every query that fills Patients goes through it, so loading before
        /// Init has no manager to call.
        /// </summary>
        PatientManager _patientManager;
        /// <summary>
        /// Last paged result from GetPatientList with a page size of 100; the scroll handler asks
        /// it for more rows through LoadFromBuffer and appends patientsToAdd.
        /// </summary>
        PatientList _patientList;

        /// <summary>
        /// Field configuration that decides which fields are active and visible, their order and
        /// which one is stored as sorted; OnPatientListUpdated replaces it with a freshly read
        /// instance.
        /// </summary>
        PatientListFieldsSetupConfiguration _configSettings;

        /// <summary>
        /// Most recently started search thread; DoSearchInNewThread only queries when it runs on
        /// this thread, so threads started by earlier keystrokes finish without touching the list.
        /// </summary>
        Thread _lastThread;

        BusinessAPI _businessApi;
        Patient _activePatient;

        AdvancedSearchControlViewModel _advancedSearchControlViewModel;

        /// <summary>
        /// Created in Init from the BusinessAPI; ResolveImport reads IsResolveNeeded from it before
        /// and after the import window.
        /// </summary>
        private GPDPForWSI _wsiHelper;

        /// <summary>
        /// Gate for OnScrollBarValueChangedAction; it is set true only after a paged load through
        /// _patientList and false after searches and full loads, whose rows are not in that buffer.
        /// </summary>
        private bool _canScroll = true;
        /// <summary>
        /// Set while a simple search query runs; the next search thread polls it for up to five
        /// seconds before starting its own query.
        /// </summary>
        private bool _aThreadIsWorking;
        
        /// <summary>
        /// Last simple search text; when it is not blank, a reload repeats that search and
        /// SortOnlyOnPatientIDs reports the list as restricted.
        /// </summary>
        private string _prevSearchString = "";
        /// <summary>
        /// True when Patients holds a search result rather than a page of the whole list;
        /// GetAllOrSearchedPatients and the export use it to decide which count or set applies.
        /// </summary>
        private bool _isSearchResult = false;

        /// <summary>
        /// Comma-joined ColumnName values of the grid in display order, for example
        /// "FirstName,LastName"; every loader prefixes "ID," so the ID is always fetched.
        /// </summary>
        string _columnsToDisplay;
        /// <summary>
        /// Sort string for queries, such as "LastName desc", or empty when no column sort applies;
        /// rebuilt by UpdateColumns and cleared when sorting by most recent.
        /// </summary>
        string _sortInfo;

        /// <summary>
        /// Set by the second Init overload; a value above zero makes OnListViewCollectionChanged
        /// show just that patient.
        /// </summary>
        int _patientID;

        /// <summary>
        /// Captured on the calling thread before a simple search thread starts, so the thread uses
        /// the sort chosen at request time without reading the drop-down itself.
        /// </summary>
        bool _sortByMostRecent;

        /// <summary>
        /// ID filter from the last advanced search, null for no filter; an advanced search that
        /// found nothing is stored as a one-element array holding 0.
        /// </summary>
        int[] _inIDs;

        /// <summary>
        /// Last scrollbar value already handled, truncated to an int; reset to 0 on every reload so
        /// the next scroll is measured from the top.
        /// </summary>
        int _oldValue;

        /// <summary>
        /// Set when OnAdvancedSearch clears SearchText itself; the next advanced-search
        /// notification without IDs is then skipped once and the flag reset.
        /// </summary>
        bool _canIgnore;

        /// <summary>
        /// Pseudo column named "MostRecent" that exists only in SortByColumns, never in the grid;
        /// choosing it orders by most recent instead of by a column.
        /// </summary>
        private SortableGridViewColumn _mostRecent;

        /// <summary>
        /// While true, the next sort-by drop-down notification is consumed without a reload,
        /// because SelectedSortedColumn was changed by code rather than by the user.
        /// </summary>
        private bool _ignoreSortBy;

        #endregion

        #region Events Declaration

        /// <summary>
        /// Raised from the NumberOfPatients setter with the new count string passed as the sender.
        /// </summary>
        public delegate void NumberOfPatientsChanged(object sender);
        public event NumberOfPatientsChanged NumberOfPatiensChangedEvent;

        /// <summary>
        /// Raised with a boxed bool as the sender: true when a search result is shown, false when
        /// the search is cleared.
        /// </summary>
        public delegate void IsSearchingChanged(object sender);
        public event IsSearchingChanged IsSearchingChangedEvent;

        /// <summary>
        /// Raised with true or false from the Show All check box handlers.
        /// </summary>
        public delegate void IsShowAllPatientsChanged(object sender);
        public event IsShowAllPatientsChanged IsShowAllPatientsChangedEvent;

        #endregion

        #region Properties

        #region Dependency Property defenition

        /// <summary>
        /// SimpleSearch while Show All is checked; Normal when the list is empty because nothing is
        /// searched or shown.
        /// </summary>
        public static readonly DependencyProperty SimpleSearchModeProperty =
            DependencyProperty.Register("SimpleSearchMode", typeof(BusinessSystemExternalControlsLibrary.Controls.SearchMode), typeof(PatientListControlViewModel),
                new UIPropertyMetadata(BusinessSystemExternalControlsLibrary.Controls.SearchMode.SimpleSearch));

        public BusinessSystemExternalControlsLibrary.Controls.SearchMode SimpleSearchMode
        {
            get { return ((BusinessSystemExternalControlsLibrary.Controls.SearchMode)(GetValue(SimpleSearchModeProperty))); }
            set
            {
                SetValue(SimpleSearchModeProperty, value);
            }
        }

        /// <summary>
        /// Busy flag set through StartStopAnimation, true while a search or refresh is running.
        /// </summary>
        public static readonly DependencyProperty IsSearchingProperty =
            DependencyProperty.Register("IsSearching", typeof(bool), typeof(PatientListControlViewModel),
                new UIPropertyMetadata(false));

        public bool IsSearching
        {
            get { return ((bool)(GetValue(IsSearchingProperty))); }
            set { SetValue(IsSearchingProperty, value); }
        }

        /// <summary>
        /// A default value in metadata would be one collection shared by every instance, so the
        /// constructor stores a fresh collection per instance.
        /// </summary>
        public static readonly DependencyProperty PatientsProperty =
            DependencyProperty.Register("Patients", typeof(ThreadSafeObservableCollection<Patient>),
            typeof(PatientListControlViewModel),
            new UIPropertyMetadata(new ThreadSafeObservableCollection<Patient>()));

        public ThreadSafeObservableCollection<Patient> Patients
        {
            get { return ((ThreadSafeObservableCollection<Patient>)(GetValue(PatientsProperty))); }
            // A binding writes through SetValue and skips this setter, so only code assigning
            // Patients here also refreshes NumberOfPatients.
            set
            {
                SetValue(PatientsProperty, value);

                if (value != null)
                    NumberOfPatients = value.Count.ToString();
            }
        }

        /// <summary>
        /// Holds every active field, visible or not, for the show or hide column menu, unlike the
        /// grid which only gets visible fields.
        /// </summary>
        public static readonly DependencyProperty DropDownColumnsCollectionProperty =
            DependencyProperty.Register("DropDownColumnsCollection", typeof(ThreadSafeObservableCollection<PatientField>),
            typeof(PatientListControlViewModel),
            new UIPropertyMetadata(new ThreadSafeObservableCollection<PatientField>()));

        public ThreadSafeObservableCollection<PatientField> DropDownColumnsCollection
        {
            get { return ((ThreadSafeObservableCollection<PatientField>)(GetValue(DropDownColumnsCollectionProperty))); }
            set { SetValue(DropDownColumnsCollectionProperty, value); }
        }

        /// <summary>
        /// Columns are rebuilt from the configuration by CreateColumns; moving a column raises
        /// ColumnsCollectionChanged, which stores the new order.
        /// </summary>
        public static readonly DependencyProperty CustomGridViewProperty =
            DependencyProperty.Register("CustomGridView", typeof(GridView), typeof(PatientListControlViewModel),
                new UIPropertyMetadata(null));

        public GridView CustomGridView
        {
            get { return ((GridView)(GetValue(CustomGridViewProperty))); }
            set { SetValue(CustomGridViewProperty, value); }
        }

        public static readonly DependencyProperty IsAdvancedSearchOpenProperty =
            DependencyProperty.Register("IsAdvancedSearchOpen", typeof(bool), typeof(PatientListControlViewModel),
                new UIPropertyMetadata(false));

        public bool IsAdvancedSearchOpen
        {
            get { return ((bool)(GetValue(IsAdvancedSearchOpenProperty))); }
            set { SetValue(IsAdvancedSearchOpenProperty, value); }
        }

        /// <summary>
        /// Index in Patients of the highlighted row, or -1 for none; set by SetHighlightedPatient.
        /// </summary>
        public static readonly DependencyProperty HighlightedIndexProperty =
            DependencyProperty.Register("HighlightedIndex", typeof (int), typeof (PatientListControlViewModel), new UIPropertyMetadata(-1));
        public int HighlightedIndex
        {
            get { return ((int)(GetValue(HighlightedIndexProperty))); }
            set { SetValue(HighlightedIndexProperty, value); }
        }

        /// <summary>
        /// Doubles as the advanced-search flag: non-null while an advanced result is shown, null
        /// otherwise.
        /// </summary>
        public static readonly DependencyProperty ActiveAdvanceSearchBackgroundProperty =
            DependencyProperty.Register("ActiveAdvanceSearchBackground", typeof (LinearGradientBrush), typeof (PatientListControlViewModel), new UIPropertyMetadata(null));
        public LinearGradientBrush ActiveAdvanceSearchBackground
        {
            get { return ((LinearGradientBrush)(GetValue(ActiveAdvanceSearchBackgroundProperty))); }
            set { SetValue(ActiveAdvanceSearchBackgroundProperty, value); }
        }

        public static readonly DependencyProperty IsAdvancedSearchEnabledProperty =
            DependencyProperty.Register("IsAdvancedSearchEnabled", typeof (bool), typeof (PatientListControlViewModel), new UIPropertyMetadata(true));
        /// <summary>
        /// Set false while the advanced search panel is open and true again when it closes or a
        /// search result arrives.
        /// </summary>
        public bool IsAdvancedSearchEnabled
        {
            get { return ((bool)(GetValue(IsAdvancedSearchEnabledProperty))); }
            set { SetValue(IsAdvancedSearchEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsSimpleSearchEnabledProperty =
            DependencyProperty.Register("IsSimpleSearchEnabled", typeof (bool), typeof (PatientListControlViewModel), new UIPropertyMetadata(true));
        public bool IsSimpleSearchEnabled
        {
            get { return ((bool)(GetValue(IsSimpleSearchEnabledProperty))); }
            set { SetValue(IsSimpleSearchEnabledProperty, value); }
        }

        /// <summary>
        /// Holds typed search text or, while an advanced result is shown, the localized
        /// advanced-search label that OnSearchAction refuses to search for.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof (string), typeof (PatientListControlViewModel), new UIPropertyMetadata(""));
        public string SearchText
        {
            get { return ((string)(GetValue(SearchTextProperty))); }
            set { SetValue(SearchTextProperty, value); }
        }

        /// <summary>
        /// True after an advanced search has filled the list and false after a simple search;
        /// SortOnlyOnPatientIDs treats true as a list restricted to given IDs.
        /// </summary>
        public static readonly DependencyProperty IsSimpleSearchReadOnlyProperty =
            DependencyProperty.Register("IsSimpleSearchReadOnly", typeof (bool), typeof (PatientListControlViewModel),
                                        new UIPropertyMetadata(false));
        public bool IsSimpleSearchReadOnly
        {
            get { return ((bool)(GetValue(IsSimpleSearchReadOnlyProperty))); }
            set { SetValue(IsSimpleSearchReadOnlyProperty, value); }
        }

        /// <summary>
        /// Item chosen in the sort-by drop-down; GetSortedData, GetSortOrder and the loaders also
        /// set it, guarded by _ignoreSortBy so code changes don't start a reload.
        /// </summary>
        public static readonly DependencyProperty SelectedSortedColumnProperty =
            DependencyProperty.Register("SelectedSortedColumn", typeof (SortableGridViewColumn), typeof (PatientListControlViewModel),
                                        new PropertyMetadata(null));
        
        public SortableGridViewColumn SelectedSortedColumn
        {
            get { return ((SortableGridViewColumn)(GetValue(SelectedSortedColumnProperty))); }
            set { SetValue(SelectedSortedColumnProperty, value); }
        }

        /// <summary>
        /// Always starts with _mostRecent, followed by each visible grid column in creation order.
        /// </summary>
        public static readonly DependencyProperty SortByColumnsProperty =
            DependencyProperty.Register("SortByColumns", typeof (ObservableCollection<SortableGridViewColumn>), typeof (PatientListControlViewModel),
                                        new PropertyMetadata(null));
        public ObservableCollection<SortableGridViewColumn> SortByColumns
        {
            get { return ((ObservableCollection<SortableGridViewColumn>)(GetValue(SortByColumnsProperty))); }
            set { SetValue(SortByColumnsProperty, value); }
        }

        #endregion

        /// <summary>
        /// When true, the next advanced search sorts by most recent, selects _mostRecent in the
        /// drop-down and then resets this flag.
        /// </summary>
        public bool IsComingFromMoreRecentPatient { get; set; }

        /// <summary>
        /// Setting a non-null array updates NumberOfPatients and reloads through
        /// OnListViewCollectionChanged at DataBind priority; setting null only clears the filter,
        /// with no reload.
        /// </summary>
        public int[] inIDs 
        { 
            get { return _inIDs;}
            set 
              { 
                    _inIDs = value;

                    if (inIDs != null)
                        NumberOfPatients = inIDs.Length.ToString();

                    if (value != null)
                        this.Dispatcher.InvokeIfRequired(OnListViewCollectionChanged, DispatcherPriority.DataBind);
              }
        }
        /// <summary>
        /// Must be assigned before Init and before any command runs, since most handlers read or
        /// set its flags without a null check.
        /// </summary>
        public ViewProperties View { get; set; }

        public PatientManagerStyleProperties StyleProperties { get; set; }

        /// <summary>
        /// Owner window for the modal dialogs opened by the commands.
        /// </summary>
        public Window _Window { get; set; }
        /// <summary>
        /// The setter wires the advanced search panel to this list: its close command closes the
        /// panel here, and its AdvancedSearch event feeds OnAdvancedSearch.
        /// </summary>
        public AdvancedSearchControlViewModel AdvancedSearchControlViewModel
        {
            set
            {
                _advancedSearchControlViewModel = value;

                if (_advancedSearchControlViewModel != null)
                {
                    _advancedSearchControlViewModel.CloseSearchCommand = 
                        new DelegateCommand<object>(OnCloseAdvancedCommand);

                        _advancedSearchControlViewModel.AdvancedSearch += OnAdvancedSearch;
                }
            }
            get { return _advancedSearchControlViewModel; }
        }

        public BindableUserRights NoahUserRights { get; set; }
        public AddEditPatientViewModel _AddEditPatientViewModel { get; set; }
        
        /// <summary>
        /// The value must not be null because its ID is read; a Patient with ID 0 is used to mean
        /// no active patient. The field is stored at once, while the selection, the edit and delete
        /// flags and the ActivePatientChanged event are updated on the Dispatcher.
        /// </summary>
        public Patient ActivePatient
        {
            get { return _activePatient; }

            set
            {
                _activePatient = value;

                PatientManagerEventArgs args = new PatientManagerEventArgs(_activePatient);

                this.Dispatcher.InvokeIfRequired(() =>
                    {
                        this.View.CanEditPatient = true;
                        this.View.CanDeletePatient = true;

                        // An ID of 0 clears the selection used by delete and export; any other ID
                        // makes the patient the single selected item.
                        if(args.ActivePatient.ID == 0)
                            _selectedPatients = null;
                        else
                        {
                            _selectedPatients = new ObservableCollection<object>();
                            _selectedPatients.Add(args.ActivePatient);
                        }

                        RaiseActivePatientChanged(args);

                    }, DispatcherPriority.Normal);
            }
        }

        public ICommand DetailViewCommand { get; set; }
        public ICommand MixedViewCommand { get; set; }

        #region Display Action

        /// <summary>
        /// Delegates the view can call for UI events; each is assigned in the constructor to the
        /// matching private handler.
        /// </summary>
        public Action<object> ShowAllCheckBoxCheckedAction { get; private set; }
        public Action<object> ShowAllCheckBoxUncheckedAction { get; private set; }
        public Action<object> MouseLeftButtonDownAction { get; private set; }
        public Action<object> KeyDownAction { get; private set; }
        public Action<object> ScrollBarValueChangedAction { get; private set; }
        public Action<object> SearchTextChangedAction { get; private set; }

        public Action<object> SortByDropDownOpenedAction { get; private set; }

        #endregion

        #region Commands & Actions

        /// <summary>
        /// Each command below is created on first read and cached, so every binding gets the same
        /// instance.
        /// </summary>
        private ICommand _showAdvancedCommand;
        public ICommand ShowAdvancedCommand
        {
            get
            {
                if (_showAdvancedCommand == null)
                    _showAdvancedCommand = new DelegateCommand<object>(OnShowAdvancedCommand);

                return _showAdvancedCommand;
            }
        }

        private ICommand _clearAdvancedCommand;
        public ICommand ClearAdvancedCommand
        {
            get
            {
                if (_clearAdvancedCommand == null)
                    _clearAdvancedCommand = new DelegateCommand<object>(OnClearAdvancedCommand);

                return _clearAdvancedCommand;
            }
        }

        private ICommand _showColumnCommand;
        public ICommand ShowColumnCommand
        {
            get
            {
                if (_showColumnCommand == null)
                    _showColumnCommand = new DelegateCommand<Object>(OnShowColumnCommand);
                return _showColumnCommand;
            }
        }

        private ICommand _addPatientCommand;
        public ICommand AddPatientCommand
        {
            get
            {
                if (_addPatientCommand == null)
                    _addPatientCommand = new DelegateCommand<object>(OnAddPatientCommand);
                return _addPatientCommand;
            }
        }

        private ICommand _editPatientCommand;
        public ICommand EditPatientCommand
        {
            get
            {
                if (_editPatientCommand == null)
                    _editPatientCommand = new DelegateCommand<Object>(OnEditPatientCommand);
                return _editPatientCommand;
            }
        }

        private ICommand _deletePatientCommand;
        public ICommand DeletePatientCommand
        {
            get
            {
                if (_deletePatientCommand == null)
                    _deletePatientCommand = new DelegateCommand<Object>(OnDeletePatientCommand);
                return _deletePatientCommand;
            }
        }

        private ICommand _importPatientsCommand;
        public ICommand ImportPatientsCommand
        {
            get
            {
                if (_importPatientsCommand == null)
                    _importPatientsCommand = new DelegateCommand<object>(OnImportPatientsCommand);

                return _importPatientsCommand;
            }
        }

        private ICommand _exportPatientsCommand;
        public ICommand ExportPatientsCommand
        {
            get
            {
                if (_exportPatientsCommand == null)
                    _exportPatientsCommand = new DelegateCommand<Object>(OnExportPatientsCommand);

                return _exportPatientsCommand;
            }
        }

        private ICommand _configureColumnsCommand;
        public ICommand ConfigureColumnsCommand
        {
            get
            {
                if (_configureColumnsCommand == null)
                    _configureColumnsCommand = new DelegateCommand<Object>(OnConfigureColumnsCommand);

                return _configureColumnsCommand;
            }
        }

        private ICommand _importPatientViaWebServiceCommand;
        public ICommand ImportPatientViaWebServiceCommand
        {
            get
            {
                if (_importPatientViaWebServiceCommand == null)
                    _importPatientViaWebServiceCommand =
                        new DelegateCommand<object>(OnImportPatientViaWebServiceCommand);

                return _importPatientViaWebServiceCommand;
            }
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Raised from the ActivePatient setter on the Dispatcher with the new patient in the event
        /// args.
        /// </summary>
        public event PMActivePatientChanged ActivePatientChanged;
        public event ViewChanged ViewChanged;
        public event BSLanguageChanged BSLanguageChangedEvent;

        public event RollbackPatientSelection RollbackPatientSelectionEvent;

        /// <summary>
        /// Raised after a delete with the patients that were removed.
        /// </summary>
        public event PMPatientsDeleted PatientsDeletedEvent;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes the view model with the business API and the column settings.
        /// </summary>
        [InjectionConstructor]
        public PatientListControlViewModel(BusinessAPI businessApi, PatientListFieldsSetupConfiguration settings)
        {
            // Order matters: the collections must exist before CreateColumns fills them, and
            // UpdateColumns must follow CreateColumns so the column and sort strings match the new
            // grid.
            try
            {
                _businessApi = businessApi;

                _configSettings = settings;

                // SetValue is used here, not the Patients setter, so no count is published before
                // anything is loaded.
                SetValue(PatientsProperty, new ThreadSafeObservableCollection<Patient>());
                DropDownColumnsCollection = new ThreadSafeObservableCollection<PatientField>();

                // Stays true until the first load sets SelectedSortedColumn from _sortInfo, so
                // that selection made by code is not taken as a user sort.
                _ignoreSortBy = true;
                SortByColumns = new ObservableCollection<SortableGridViewColumn>();

                _mostRecent = new SortableGridViewColumn()
                                  {
                                      ColumnName = "MostRecent",
                                      Header = 
                                          BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("MiscRes:colMostRecent")
                                  };

                SortByColumns.Add(_mostRecent);
 
                CustomGridView = new GridView();
                // Subscribed before the columns are added; the handler acts only on Move, so the
                // adds made by CreateColumns leave the configuration untouched.
                CustomGridView.Columns.CollectionChanged += ColumnsCollectionChanged;

                CreateColumns();
                UpdateColumns();

                MouseLeftButtonDownAction = OnMouseLeftButtonDownAction;
                KeyDownAction = OnKeyDownAction;
                SearchTextChangedAction = OnSearchAction;
                ScrollBarValueChangedAction = OnScrollBarValueChangedAction;
                // Using += on an unassigned delegate property has the same effect as a plain
                // assignment here.
                ShowAllCheckBoxCheckedAction += OnShowAllCheckBoxCheckedAction;
                ShowAllCheckBoxUncheckedAction += OnShowAllCheckBoxUncheckedAction;
                SortByDropDownOpenedAction += OnSortByDropDownOpenedAction;
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel::ctor() " + ex);
                // Rethrown, so a failing construction also fails the caller's resolve of this view
                // model.
                throw;
            }
        }

        /// <summary>
        /// Reports whether the list is restricted to a given set of patients: true when a simple
        /// search string is active or when the simple search box is read-only after an advanced
        /// search.
        /// </summary>
        private bool SortOnlyOnPatientIDs()
        {
            if (!string.IsNullOrWhiteSpace(_prevSearchString))
            {
                if(log4net.l.log.IsDebugEnabled)
                    log4net.l.log.DebugFormat("PatientListControlViewModel.SortOnlyOnPatientIDs: has prevSearchString, so SortByPatientIDs returns true");

                return true;
            }

            // Starts as true so that, should the Dispatcher call not assign it, the list is
            // treated as restricted.
            bool tmpIsSimpleSearchReadOnly = true;
            // The dependency property may only be read on the Dispatcher thread, so it is copied
            // out through the Dispatcher.
            this.Dispatcher.InvokeIfRequired(
                () => { tmpIsSimpleSearchReadOnly = IsSimpleSearchReadOnly; }, DispatcherPriority.DataBind);

            if (tmpIsSimpleSearchReadOnly)
            {
                if (log4net.l.log.IsDebugEnabled)
                    log4net.l.log.DebugFormat("PatientListControlViewModel.SortOnlyOnPatientIDs: has tmpIsSimpleSearchReadOnly, so SortByPatientIDs returns true");

                return true;
            }

            if (log4net.l.log.IsDebugEnabled)
                log4net.l.log.DebugFormat("PatientListControlViewModel.SortOnlyOnPatientIDs: SortByPatientIDs returns false");

            return false;
        }

        /// <summary>
        /// True only when the drop-down holds the MostRecent pseudo column; a null selection gives
        /// false. The property is read through the Dispatcher because callers may be on a search
        /// thread.
        /// </summary>
        private bool SortByMostRecent()
        {
            bool ret = false;

            this.Dispatcher.InvokeIfRequired(() =>
                    {
                        if (SelectedSortedColumn == null)
                            return;

                        ret = SelectedSortedColumn.ColumnName == "MostRecent";
                    }, DispatcherPriority.DataBind);

            if (log4net.l.log.IsDebugEnabled)
                log4net.l.log.DebugFormat("PatientListControlViewModel.SortByMostRecent: returns {0}", ret);

            return ret;
        }

        /// <summary>
        /// Reacts to a change in the sort-by drop-down. MostRecent reloads the list ordered by most
        /// recent and clears the column sort; any other column is sorted like a header click
        /// through GetSortedData.
        /// </summary>
        private void OnSortByDropDownOpenedAction(object args)
        {
            try
            {
                // A selection made by code sets this flag beforehand; it is consumed here once and
                // no reload happens.
                if (_ignoreSortBy)
                {
                    _ignoreSortBy = false;
                    return;
                }

                if (SelectedSortedColumn == null)
                    return;

                SortableGridViewColumn selectedColumn = SelectedSortedColumn;

                if (selectedColumn.ColumnName == "MostRecent")
                {
                    // For example "ID,FirstName,LastName" with two visible columns, or just "ID"
                    // with none.
                    string tmpColumnToDisplay = "ID";
                    if (!string.IsNullOrEmpty(_columnsToDisplay))
                        tmpColumnToDisplay += ("," + _columnsToDisplay);

                    // Sorting by most recent replaces any column sort, so later reloads must not
                    // reapply the old column order.
                    _sortInfo = null;

                    List<Patient> patients;

                    if (SortOnlyOnPatientIDs())
                    {
                        // The IDs are taken from the rows now shown, so a search result is only
                        // reordered, not widened to every patient.
                        int[] tmpInIDs = new int[this.Patients.Count];
                        int tmpIdx = 0;
                        foreach (Patient tmpPatient in this.Patients)
                        {
                            tmpInIDs[tmpIdx] = tmpPatient.ID;
                            tmpIdx++;
                        }
                        _patientManager.GetPatientSorted(0, 0, tmpColumnToDisplay, "", out patients, true,
                                                        0, tmpInIDs);
                    }
                    else
                    {
                        _patientManager.GetPatientSorted(0, 0, tmpColumnToDisplay, "", out patients, true,
                                                        0, null);
                    }

                    Patients.Clear();
                    Patients.AddRange(patients);
                    // The new rows did not come through _patientList, so scrolling must not append
                    // from that buffer.
                    _canScroll = false;

                    NumberOfPatients = patients.Count.ToString(CultureInfo.InvariantCulture);

                    // The header of the previously sorted column goes back to the unsorted
                    // template.
                    if (_lastColumnClicked != null)
                        _lastColumnClicked.HeaderTemplate = Application.Current.FindResource("HeaderTemplateSortNon") as DataTemplate;

                    // Leaves no field stored as sorted, so GetSortOrder won't restore a column
                    // sort later.
                    _configSettings.ClearSortValues();
                }
                else
                {
                    GetSortedData(selectedColumn);
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.OnSortByDropDownOpenedAction " + ex);
            }
        }

        /// <summary>
        /// Sorts by the given column and stores that choice in the configuration. Clicking
        /// FirstName three times gives ascending, descending, ascending; clicking another column
        /// first resets the old header and starts ascending.
        /// </summary>
        private void GetSortedData(SortableGridViewColumn selectedColumn)
        {
            var newDirection = ListSortDirection.Ascending;

            string newTemplate = "";
            string sortValue = "";

            if (_lastColumnClicked != null)
            {
                if (selectedColumn == _lastColumnClicked)
                    newDirection = _lastDirection == ListSortDirection.Ascending
                        ? ListSortDirection.Descending
                        : ListSortDirection.Ascending;
                else
                {
                    newDirection = ListSortDirection.Ascending;
                    _lastColumnClicked.HeaderTemplate = Application.Current.FindResource("HeaderTemplateSortNon") as DataTemplate;
                }
            }
            else
                newDirection = ListSortDirection.Ascending;

            if (newDirection == ListSortDirection.Ascending)
            {
                newTemplate = "HeaderTemplateSortAsc";
                sortValue = "asc";
            }
            else if (newDirection == ListSortDirection.Descending)
            {
                newTemplate = "HeaderTemplateSortDesc";
                sortValue = "desc";
            }

            // The chosen column's header switches to the ascending or descending template so the
            // direction is visible.
            selectedColumn.HeaderTemplate = Application.Current.FindResource(newTemplate) as DataTemplate;

            _lastColumnClicked = selectedColumn;
            _lastDirection = newDirection;
            SelectedSortedColumn = selectedColumn;

            // Every field is unmarked first, so after the update below only this column is stored
            // as sorted.
            _configSettings.ClearSortValues();
            // UpdateColumns turns the new _lastColumnClicked and _lastDirection into _sortInfo,
            // for example "LastName desc", before the reload uses it.
            UpdateColumns();
            OnListViewCollectionChanged();

            string header = _lastColumnClicked.ColumnName;
            // The column name is matched against field IDs; a column with no matching field still
            // sorts, but the choice is not stored.
            PatientField patientField = _configSettings.PatientFields.FirstOrDefault(f => f.ID == header);

            if (patientField != null)
            {
                patientField.IsSorted = true;
                patientField.SortValue = sortValue;

                _configSettings.UpdateField(patientField);
            }
        }

        /// <summary>
        /// Show all Patients Handler
        /// </summary>
        private void OnShowAllCheckBoxCheckedAction(object obj)
        {
            // Cleared so the next advanced-search notification without IDs is handled rather than
            // skipped.
            _canIgnore = false;

            SimpleSearchMode = BusinessSystemExternalControlsLibrary.Controls.SearchMode.SimpleSearch;
            // An empty search with Show All checked takes the clearing path in OnSearchAction,
            // which drops any advanced filter and reloads the first page; should
            // View.IsShowAllPatientsChecked still be false and SearchText empty, the list is only
            // cleared.
            OnSearchAction("");

            if (IsShowAllPatientsChangedEvent != null)
                IsShowAllPatientsChangedEvent(true);
        }

        private void OnShowAllCheckBoxUncheckedAction(object obj)
        {
            // Without Show All the list stays empty until the user searches.
            SimpleSearchMode = BusinessSystemExternalControlsLibrary.Controls.SearchMode.Normal;
            SearchText = "";
            Patients.Clear();

            if (IsShowAllPatientsChangedEvent != null)
                IsShowAllPatientsChangedEvent(false);
        }

        /// <summary>
        /// Event CollectionChanged handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                int itemCount = ((GridViewColumnCollection)sender).Count;
                List<PatientField> activeFields = _configSettings.GetActiveFields();

                for (int j = 0; j < itemCount; j++)
                {
                    // Every grid column is a SortableGridViewColumn, since all are made by
                    // CreateGridViewColumn.
                    string columnName = ((SortableGridViewColumn)((GridViewColumnCollection)sender)[j]).ColumnName;
                    foreach (PatientField fields in activeFields)
                    {
                        if (fields.ID == columnName)
                        {
                            fields.Index = j;
                            _configSettings.UpdateField(fields);
                        }
                    }
                }

                UpdateColumns();
            }
        }

        /// <summary>
        /// Clears the advanced search and reloads the list
        /// </summary>
        /// <param name="obj"></param>
        private void OnClearAdvancedCommand(object obj)
        {
            // Setting the property to null clears the filter without a reload; the reload happens
            // once below.
            this.inIDs = null;

            this.Dispatcher.InvokeIfRequired(() =>
            {
                IsSimpleSearchEnabled = true;

                IsComingFromMoreRecentPatient = false;

                // With the filter gone, this reload shows the unfiltered list, or repeats the
                // advanced path if the active background is still set.
                OnListViewCollectionChanged();

            }, DispatcherPriority.DataBind);

            // AdvancedSearchControlViewModel must be assigned, or this call throws.
            AdvancedSearchControlViewModel.ClearButtonCommand.Execute("all");

            if (IsSearchingChangedEvent != null)
                IsSearchingChangedEvent(false);
        }

        /// <summary>
        /// Search Action handler
        /// </summary>
        /// <param name="obj"></param>
        private void OnSearchAction(object obj)
        {
            // Without Show All an empty box means an empty list in Normal mode, with no query at
            // all.
            if (this.View.IsShowAllPatientsChecked == false &&
                this.SearchText == "")
            {
                SimpleSearchMode = BusinessSystemExternalControlsLibrary.Controls.SearchMode.Normal;
                Patients.Clear();
                return;
            }


            string advancedSearch = BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("AdvanceSearchRes:tbAdvancedSearch");

            // OnAdvancedSearch writes this label into SearchText to show an advanced result; the
            // change notification it causes must not search for the label itself.
            if (obj.ToString() == advancedSearch)
                return;

            _prevSearchString = obj.ToString();

            // Blank text ends any search: the advanced filter is dropped and the list no longer
            // counts as a search result.
            if (string.IsNullOrWhiteSpace(_prevSearchString))
            {
                OnClearAdvancedCommand(null);
                _isSearchResult = false;
                return;
            }

            _isSearchResult = true;

            OnSearchTextChangedAction(_prevSearchString);
        }

        /// <summary>
        /// Must run after any change to the grid columns or the sort, since every loader reads
        /// these two strings.
        /// </summary>
        private void UpdateColumns()
        {
            _columnsToDisplay = GetVisibleColumns();
            _sortInfo = GetSortOrder();
        }

        /// <summary>
        /// Builds the sort string for queries. An explicit column sort gives, for example,
        /// "LastName asc"; otherwise the sorted field from the configuration is used, and its grid
        /// column, header template and direction are restored so the next click toggles from there.
        /// </summary>
        private string GetSortOrder()
        {
            var sb = new StringBuilder();

            if (_lastColumnClicked != null)
            {
                string sortby = _lastColumnClicked.ColumnName;
                sb.Append(sortby);
                if (_lastDirection == ListSortDirection.Ascending)
                    sb.Append(" asc");
                else
                    sb.Append(" desc");
            }
            else
            {
                PatientField sortColumn = _configSettings.GetSortedField();

                // No stored sort leaves the drop-down empty and the sort string empty.
                if (sortColumn == null)
                    SelectedSortedColumn = null;
                else
                {
                    string sortKey = sortColumn.SortValue;

                    var gridCol = CustomGridView.Columns.FirstOrDefault(f => ((SortableGridViewColumn)f).ColumnName == sortColumn.ID);

                    if (gridCol != null)
                    {
                        SelectedSortedColumn = (SortableGridViewColumn)gridCol;

                        string newTemplate;
                        // Any stored value other than "desc" is shown as ascending.
                        if (sortKey == "desc")
                        {
                            newTemplate = "HeaderTemplateSortDesc";
                            _lastDirection = ListSortDirection.Descending;
                        }
                        else
                        {
                            newTemplate = "HeaderTemplateSortAsc";
                            _lastDirection = ListSortDirection.Ascending;
                        }

                        ((SortableGridViewColumn)gridCol).HeaderTemplate = Application.Current.FindResource(newTemplate) as DataTemplate;
                        _lastColumnClicked = (SortableGridViewColumn)gridCol;
                    }

                    // The stored field is used for the query even when it has no visible column,
                    // in which case no header or drop-down item shows it.
                    sb.Append(sortColumn.ID);
                    sb.Append(" ");
                    sb.Append(sortKey);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Joins the ColumnName of every grid column with commas in display order; two columns give
        /// "FirstName,LastName", and no columns give an empty string. The last comma is cut off
        /// through LastIndexOf.
        /// </summary>
        private string GetVisibleColumns()
        {
            var sb = new StringBuilder();
            string visibleFields = String.Empty;
            foreach (SortableGridViewColumn column in CustomGridView.Columns)
            {
                sb.Append(column.ColumnName);
                sb.Append(",");
            }
            if (!sb.Length.Equals(0))
            {
                visibleFields = sb.ToString();
                visibleFields = visibleFields.Substring(0, visibleFields.LastIndexOf(','));
            }

            return visibleFields;
        }

        /// <summary>
        /// A new column starts with the unsorted header template; its cells bind to the property
        /// whose name equals columnName, so a field ID must name a Patient property to show data.
        /// </summary>
        private SortableGridViewColumn CreateGridViewColumn(string columnName, string header)
        {
            var column = new SortableGridViewColumn();
            column.Header = header;
            column.ColumnName = columnName;
            column.HeaderTemplate = Application.Current.FindResource("HeaderTemplateSortNon") as DataTemplate;

            Binding binding = GetBinding(columnName);
            column.DisplayMemberBinding = binding;
            return column;
        }

        /// <summary>
        /// Dates, gender and status columns get converters that use the current thread culture; any
        /// other column shows the raw property value.
        /// </summary>
        private Binding GetBinding(string columnName)
        {
            var binding = new Binding(columnName);

            if (columnName == "BirthDate" || columnName == "CreateDate")
            {
                binding.Converter = new BirthDateConverter();
                binding.ConverterCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            }
            if (columnName == "Gender")
            {
                binding.Converter = new CommonControlsLibrary.Converters.GenderConverter();
                binding.ConverterCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            }
            if (columnName == "ActivePatient")
            {
                binding.Converter = new CommonControlsLibrary.Converters.PatientStatusConverter();
                binding.ConverterCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            }

            return binding;
        }

        /// <summary>
        /// Adds a grid column and a sort-by entry for each visible active field, but puts every
        /// active field into the column menu, all in the order GetActiveFields returns. Errors are
        /// swallowed, leaving the columns built so far.
        /// </summary>
        private void CreateColumns()
        {
            try
            {
                List<PatientField> fields = _configSettings.GetActiveFields();

                foreach (PatientField field in fields)
                {
                    if (field.IsVisble)
                    {
                        var column = CreateGridViewColumn(field.ID, field.TranslatedName);

                        CustomGridView.Columns.Add(column);
                        SortByColumns.Add(column);
                    }

                    DropDownColumnsCollection.Add(field);
                }

            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel::CreateColumns() " + ex);
            }
        }

        #region Properties

        /// <summary>
        /// Number of patients shown in the list
        /// </summary>
        public static readonly DependencyProperty NumberOfPatientsProperty =
            DependencyProperty.Register("NumberOfPatients", typeof(string), typeof(PatientListControlViewModel),
            new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// A string so it can be shown as is; the setter raises NumberOfPatiensChangedEvent on
        /// every assignment, even when the value is unchanged.
        /// </summary>
        public string NumberOfPatients
        {
            get { return ((string)(GetValue(NumberOfPatientsProperty))); }
            set
            {
                SetValue(NumberOfPatientsProperty, value);

                if (NumberOfPatiensChangedEvent != null)
                    NumberOfPatiensChangedEvent(value);
            }
        }

        #endregion

        /// <summary>
        /// Can be called from search threads, since the flag is set through the Dispatcher.
        /// </summary>
        private void StartStopAnimation(bool isSearching)
        {
            this.Dispatcher.InvokeIfRequired(() => { IsSearching = isSearching; }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Function to Raise the ActivePatientChanged Event
        /// </summary>
        /// <param name="patient"></param>
        private void OnActivePatientChanged(Patient patient)
        {
            ActivePatient = patient;
        }

        /// <summary>
        /// The function for the scroll event handling
        /// </summary>
        /// <param name="obj"></param>
        private void OnScrollBarValueChangedAction(object obj)
        {
            try
            {
                // False during reloads and after any load not taken from _patientList, so stale
                // buffer rows can't be appended.
                if (!this._canScroll)
                    return;

                double newValue = double.Parse(obj.ToString());
                int newValueInt = (int)newValue;

                if (this._oldValue < newValueInt)
                {
                    int change = newValueInt - _oldValue;
                    _patientList.LoadFromBuffer(change);
                    foreach (Patient p in _patientList.patientsToAdd)
                    {
                        Patients.Add(p);
                    }
                    this._oldValue = newValueInt;
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.OnScrollBarValueChangedAction() " + ex);
            }
        }

        /// <summary>
        /// Action for the Show Advanced button
        /// </summary>
        private void OnShowAdvancedCommand(object param)
        {
            // Opening the panel disables the simple search box until the panel closes or a result
            // arrives.
            IsAdvancedSearchOpen = true;

            this.Dispatcher.InvokeIfRequired(() =>
            {
                IsSimpleSearchEnabled = false;
            }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Assigned as the panel's close command when AdvancedSearchControlViewModel is set.
        /// </summary>
        private void OnCloseAdvancedCommand(object param)
        {
            IsAdvancedSearchOpen = false;

            this.Dispatcher.InvokeIfRequired(() =>
            {
                IsSimpleSearchEnabled = true;
            }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// The function to show or hide columns
        /// </summary>
        /// <param name="param"></param>
        private void OnShowColumnCommand(Object param)
        {
            try
            {
                var patientField = param as PatientField;
                if (patientField != null)
                {
                    string id = patientField.ID;
                    string name = patientField.TranslatedName;

                    bool colExists = false;
                    var newItem = new SortableGridViewColumn();

                    foreach (SortableGridViewColumn gridCol in CustomGridView.Columns)
                    {
                        if (gridCol.ColumnName == id)
                        {
                            colExists = true;
                            newItem = gridCol;
                            break;
                        }
                    }

                    if (colExists)
                    {
                        //view checkbox is already checked, so unchecking it
                        if (!patientField.IsVisble)
                        {
                            // The last visible column can't be removed: a message is shown and
                            // IsVisble is set back to true, so the grid keeps at least one column.
                            if (CustomGridView.Columns.Count > 1)
                            {
                                CustomGridView.Columns.Remove(newItem);
                                SortByColumns.Remove(newItem);
                                patientField.Index = 50;
                                // Hiding a column drops its stored sort, and the explicit column
                                // sort is reset because the removed column may have been the
                                // sorted one.
                                patientField.IsSorted = false;
                                patientField.SortValue = "";

                                _lastColumnClicked = null;
                                _lastDirection = ListSortDirection.Ascending;
                            }
                            else
                            {
                                CustomMessageBox.Show(BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("ErrorMessagesRes:tbPatientListUncheckLastField"),
                                    "", MessageBoxButton.OK, MessageBoxImage.Error);
                                patientField.IsVisble = true;
                            }
                        }
                    }
                    else
                    {
                        if (patientField.IsVisble) //Add new SortableGridViewColumn in the CustomGridView
                        {
                            // Set before the add, so with three columns shown the new field gets
                            // Index 4 and is placed last.
                            patientField.Index = CustomGridView.Columns.Count + 1;
                            var column = CreateGridViewColumn(id, name);

                            CustomGridView.Columns.Add(column);
                            
                            SortByColumns.Add(column);
                        }
                    }
                }

                // Runs for every path, including ones where the grid did not change, so the stored
                // visibility always matches the menu.
                _configSettings.UpdateField(patientField); //shows and hide the fields in the configuration file

                UpdateColumns();

                if (this.View.IsShowAllPatientsChecked)
                    OnListViewCollectionChanged();           //reload the list with the new columns
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel::OnShowColumnCommand() " + ex);
            }
        }

        /// <summary>
        /// The function to do the search
        /// </summary>
        /// <param name="param"></param>

        private void OnSearchTextChangedAction(object param)
        {
            _canScroll = false;

            _sortByMostRecent = SortByMostRecent();

            Thread myNewThread = new Thread(new ParameterizedThreadStart(DoSearchInNewThread));
            this._lastThread = myNewThread;
            myNewThread.Start(param);
        }

        /// <summary>
        /// Handles the panel's search result. Null PatientIDs means no search was run: the simple
        /// search is restored and the normal list reloaded. Otherwise the box shows the advanced
        /// label and the ID-filtered list loads on a new thread. OnListViewCollectionChanged also
        /// calls this with a null sender to repeat the last advanced search.
        /// </summary>
        private void OnAdvancedSearch(object sender, PatientManagerEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    if (args.PatientIDs == null) //no search was performed
                    {
                        // A notification that follows this handler clearing SearchText itself is
                        // skipped once.
                        if (_canIgnore)
                        {
                            _canIgnore = false;
                            return;
                        }

                        this.Dispatcher.InvokeIfRequired(() =>
                        {
                            IsSimpleSearchEnabled = true;
                            if (SearchText != "")
                            {
                                SearchText = "";
                                // Clearing the text fires the text-changed path, so the following
                                // null-ID notification is marked to be skipped.
                                _canIgnore = true;
                            }

                        }, DispatcherPriority.DataBind);

                        // An empty search reloads the first page under Show All, or leaves the
                        // list empty without it.
                        OnSearchTextChangedAction("");
                        _isSearchResult = false;

                        SetAdvanceSearchInactive();
                    }
                    else
                    {
                        _isSearchResult = true;

                        this.Dispatcher.InvokeIfRequired(() =>
                            {
                                IsSimpleSearchEnabled = true;
                                SearchText = BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("AdvanceSearchRes:tbAdvancedSearch");
                                // Cleared so later reloads take the advanced path rather than
                                // repeating an old simple search.
                                _prevSearchString = "";
                            }, DispatcherPriority.DataBind); 

                        SetAdvanceSearchActive();

                        Thread myNewThread = new Thread(new ParameterizedThreadStart(DoAdvancedSearchInNewThread));
                        this._lastThread = myNewThread;
                        myNewThread.Start(args.PatientIDs);
                    }
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.OnAdvancedSearch() " + ex);
            }
        }

        private void SetAdvanceSearchActive()
        {
            this.Dispatcher.InvokeIfRequired(() =>
            {
                ActiveAdvanceSearchBackground = _activeAdvanceSearchBackground;

            }, DispatcherPriority.DataBind);
        }

        private void SetAdvanceSearchInactive()
        {
            this.Dispatcher.InvokeIfRequired(() =>
            {
                ActiveAdvanceSearchBackground = null;

            }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Loads the patients whose IDs the advanced search found. The thread sets the busy flag
        /// and raises IsSearchingChangedEvent, but the query and every list update run inside one
        /// Dispatcher call. The sort-by drop-down is switched to MostRecent when the request came
        /// from the recent patients.
        /// </summary>
        private void DoAdvancedSearchInNewThread(object searchedIDs)
        {
            try
            {
                StartStopAnimation(true);

                if (IsSearchingChangedEvent != null)
                    IsSearchingChangedEvent(true);

                this.Dispatcher.InvokeIfRequired(() =>
                {
                    _canScroll = false;
                    _oldValue = 0;

                    // Anything other than a List<int> leaves inIDs null, so the query runs without
                    // an ID filter and _inIDs keeps its old value.
                    List<int> ids = searchedIDs as List<int>;

                    int[] inIDs = null;

                    if (ids != null)
                    {
                        // An empty result becomes a filter holding only 0, as an empty array would
                        // not act as a filter.
                        inIDs = ids.Count != 0 ? ids.ToArray() : new int[] { 0 };
                        // The field is written directly because the inIDs setter would reload, and
                        // with the advanced background set that reload calls OnAdvancedSearch
                        // again.
                        _inIDs = inIDs;
                    }

                    string columnToDisplay = "ID";
                    if (!string.IsNullOrEmpty(_columnsToDisplay))
                        columnToDisplay += ("," + _columnsToDisplay);

                    // Changing SelectedSortedColumn below must not start another load through the
                    // drop-down handler.
                    _ignoreSortBy = true;

                    bool doSortByMostRecent = IsComingFromMoreRecentPatient || (SelectedSortedColumn != null && SelectedSortedColumn.ColumnName == _mostRecent.ColumnName);

                    List<Patient> patients;

                    _patientManager.GetPatientBySearchField(columnToDisplay, "", "", _sortInfo, out patients, doSortByMostRecent,
                                                               0, inIDs);

                    Patients.Clear();
                    Patients.AddRange(patients);

                    if (IsComingFromMoreRecentPatient)
                    {
                        SelectedSortedColumn = _mostRecent;

                        IsComingFromMoreRecentPatient = false;
                    }

                    // An advanced result shows no column sort: the header goes back to unsorted
                    // and the stored sort is cleared.
                    if (_lastColumnClicked != null)
                        _lastColumnClicked.HeaderTemplate = Application.Current.FindResource("HeaderTemplateSortNon") as DataTemplate;

                    _configSettings.ClearSortValues();

                    _ignoreSortBy = false;

                    NumberOfPatients = patients.Count.ToString(CultureInfo.InvariantCulture);

                    // Marks the list as restricted to the found IDs, which SortOnlyOnPatientIDs
                    // reads.
                    IsSimpleSearchReadOnly = true;
                    
                }, DispatcherPriority.DataBind);

                StartStopAnimation(false);
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.DoAdvancedSearchInNewThread() " + ex);
            }
        }

        /// <summary>
        /// Runs one simple search on its own thread. Only the thread recorded last proceeds; it
        /// waits for a running query, queries on this thread, then hands the rows to the
        /// Dispatcher. Blank text drops the ID filter and, under Show All, loads the first paged
        /// 100 rows; other text is matched against PatientNo within the current inIDs filter.
        /// </summary>
        private void DoSearchInNewThread(object search)
        {
            try
            {
                StartStopAnimation(true);

                string searchString = search as string;

                if (Thread.CurrentThread == this._lastThread)
                {
                    //If a thread is running wait up to 5 sec, to let it finish
                    for (int i = 0; i < 50; i++)
                    {
                        if (!_aThreadIsWorking)
                            break;

                        System.Threading.Thread.Sleep(100);
                    }

                    //On new keyboard action, lock out new threads
                    try
                    {
                        _aThreadIsWorking = true;

                        string columnToDisplay = "ID";
                        if (!string.IsNullOrEmpty(_columnsToDisplay))
                            columnToDisplay += ("," + _columnsToDisplay);

                        List<Patient> finalPatients = new List<Patient>();

                        if (string.IsNullOrWhiteSpace(searchString))
                        {
                            finalPatients.Clear();

                            // A blank search drops any advanced ID filter; assigning null does not
                            // start a reload.
                            inIDs = null;

                            if (this.View.IsShowAllPatientsChecked)
                            {
                                // The paged result is kept in _patientList so scrolling can append
                                // more rows, which is why scrolling is turned on here.
                                _patientList = _patientManager.GetPatientList(100, columnToDisplay, _sortInfo, _sortByMostRecent,
                                                                          0);
                                finalPatients = _patientList.patientsToAdd;
                            }

                            _canScroll = true;
                            _oldValue = 0;
                        }
                        else
                        {
                            _patientManager.GetPatientBySearchField(columnToDisplay, "PatientNo", searchString, _sortInfo,
                                                                out finalPatients, _sortByMostRecent, 0, inIDs);
                        }

                        this.Dispatcher.InvokeIfRequired(() =>
                        {
                            Patients.Clear();

                            if (finalPatients != null)
                            {
                                Patients.AddRange(finalPatients);

                                NumberOfPatients = finalPatients.Count.ToString();
                            }
                            else
                                NumberOfPatients = "0";

                            // A simple search result makes the box editable again, unlike an
                            // advanced result.
                            IsSimpleSearchReadOnly = false;

                        }, DispatcherPriority.DataBind);

                        StartStopAnimation(false);

                        if (IsSearchingChangedEvent != null)
                        {
                            if (!string.IsNullOrEmpty(searchString))
                                IsSearchingChangedEvent(true);
                            else
                                IsSearchingChangedEvent(false);
                        }
                    }
                    finally
                    {
                        // Cleared in finally so a failing query doesn't make later threads wait
                        // out the full five seconds.
                        this._aThreadIsWorking = false;
                    }
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.DoSearchInNewThread() " + ex);
            }
        }

        /// <summary>
        /// Current selection used by delete, import and export; null when nothing is selected. It
        /// holds the collection passed by the view, not a copy.
        /// </summary>
        public ObservableCollection<object> _selectedPatients;

        /// <summary>
        /// Action for the Add Patient button
        /// </summary>
        /// <param name="obj"></param>
        private void OnAddPatientCommand(object obj)
        {
            try
            {
                if (log4net.l.log.IsDebugEnabled)
                    log4net.l.log.DebugFormat("Enter: OnAddPatient, Number of running modules: {0}, Business System mode: {1} ",
                        _businessApi.RunningModules.Count(), View.IsBusinessSystemMode);

                if (View.IsBusinessSystemMode && _businessApi.RunningModules.Count > 0)
                {
                    CustomMessageBox.Show(_Window, BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("MiscRes:tbCannotAddPatient"),
                        "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                _AddEditPatientViewModel = new AddEditPatientViewModel(_patientManager, false, null, _businessApi,
                                                                       StyleProperties, NoahUserRights);

                _AddEditPatientViewModel.PatientDataChangedEvent += OnNewPatientAdded;

                var addPatientWindow = new AddEditPatientWindow
                                         {
                                             DataContext = _AddEditPatientViewModel,
                                             Owner = _Window
                                         };

                addPatientWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel::OnAddPatientCommand() " + ex);
                throw;
            }
        }

        /// <summary>
        /// Action for the Edit Patient button
        /// </summary>
        /// <param name="param"></param>
        public void OnEditPatientCommand(object param)
        {
            try
            {
                Patient patient = ActivePatient;
                _AddEditPatientViewModel = new AddEditPatientViewModel(_patientManager, true, patient, _businessApi, StyleProperties, NoahUserRights);

                _AddEditPatientViewModel.PatientDataChangedEvent += OnPatientDataChanged;

                var edtPatientWindow = new AddEditPatientWindow
                                         {
                                             DataContext = _AddEditPatientViewModel,
                                             Owner = _Window
                                         };

                edtPatientWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel::OnEditPatientCommand() " + ex);
            }
        }

        /// <summary>
        /// Puts the new patient at the top of the shown list, makes it active and notifies the
        /// business API that patients changed. Assigning the same collection back to Patients runs
        /// the setter only to refresh NumberOfPatients.
        /// </summary>
        private void OnNewPatientAdded(object sender, PatientManagerEventArgs args)
        {
            try
            {
                var defaultPatients = Patients;
                defaultPatients.Insert(0, args.ActivePatient);

                Patients = defaultPatients;

                OnActivePatientChanged(args.ActivePatient);

                _businessApi.SendNotification(new Noah4Notification() { NotificationType = Noah4NotificationTypeEnum.PatientsChanged });
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel::OnNewPatientAdded() " + ex);

                throw;
            }
        }

        /// <summary>
        /// Action for the Delete Patient command
        /// </summary>
        /// <param name="param"></param>
        private void OnDeletePatientCommand(object param)
        {
            try
            {
                ObservableCollection<object> tmpPatientsSelected = _selectedPatients;

                string deleteMessage = BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("MiscRes:tbConfirmDelete");

                int allorSearchedCount = GetAllOrSearchedPatients();
                // Shows "selected/total", for example "2/150", where the total is the search count
                // or the database count from GetAllOrSearchedPatients.
                string messageText = String.Format(deleteMessage, tmpPatientsSelected.Count + "/" + allorSearchedCount);

                string captionText = BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("MiscRes:cmdDeletePatientsToolTip");

                MessageBoxResult resultCheck = CustomMessageBox.Show(_Window, messageText, captionText,
                    MessageBoxButton.OKCancel, MessageBoxImage.Question);
                
                var patientsListCopy = new ObservableCollection<Patient>();
                    
                if (resultCheck == MessageBoxResult.OK)
                {
                    int lockedBy;

                    foreach (Patient patient in tmpPatientsSelected)
                    {
                        bool canLock = _businessApi.LockPatientIDForDelete(patient.ID, out lockedBy);

                        if (canLock)
                        {
                            _patientManager.DeletePatient(patient);

                            // A deleted active patient is cleared so no other part keeps working
                            // with it.
                            if (_activePatient != null && patient.ID == _activePatient.ID)
                            { SetNoActivePatient(); }

                            patientsListCopy.Add(patient);

                            _businessApi.UnlockPatientID(patient.ID);
                        }
                        else
                        {
                            deleteMessage = BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("ErrorMessagesRes:tbPatientLocked");
                            messageText = String.Format(deleteMessage, patient.FirstName, patient.LastName);
                            CustomMessageBox.Show(messageText, captionText, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }

                    // Rows are removed from Patients only after every delete has been tried, and
                    // only for patients actually deleted.
                    foreach (Patient patient in patientsListCopy)
                    {
                        Patients.Remove(patient);
                    }

                    _selectedPatients = null;
                    SetHighlightedPatient(null);

                    View.CanDeletePatient = false;
                    View.CanEditPatient = false;

                    var args = new PatientManagerEventArgs();
                    args.RemovedPatients = patientsListCopy;
                    RaisePatientsDeleted(args);
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel::OnDeletePatientCommand() " + ex);
            }           
        }

        /// <summary>
        /// Imports patients from a file. In launch mode the file name comes from View and needs the
        /// native format right; otherwise a file dialog offers only the formats the user's rights
        /// allow. The launch mode is reset after a launched import.
        /// </summary>
        private void OnImportPatientsCommand(object obj)
        {
            try
            {
                bool importNHAX = NoahUserRights.ImpExpNativeNoahFormat;

                if (View.IsImportLaunchMode)
                {
                    if (!importNHAX)
                    {
                        // Shown through the application Dispatcher, so the message appears on the
                        // UI thread whatever thread runs this command.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind,
                            new ThreadStart(() =>
                                    {
                                        string captionText =
                                            BusinessSystemExternalControlsLibrary.Implementation.DefaultConfigurationData.GetResourceByName("MiscRes:tbInsufficientPrevilages");

                                        CustomMessageBox.Show(captionText, "", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }));

                        return;
                    }

                    LaunchImport(View.FileNameToImport);

                    View.IsImportLaunchMode = false;
                    View.FileNameToImport = "";
                }
                else
                {
                    bool importOLS = NoahUserRights.ImpExpOtherFormat;

                    string filter = null;

                    if (importNHAX && importOLS)
                        filter = "All Files (*.nhax , *.nha, *.csv)|*.nhax;*.nha;*.csv|" +
                            "NHAX files (*.nhax)|*.nhax|" +
                            "NOAH 3 Native Files (*.nha)|*.nha|" +
                            "CSV files (*.csv)|*.csv";
                    else if (importNHAX)
                        filter = "NHAX files (*.nhax)|*.nhax|" +
                            "NHA files (*.nha)|*.nha";
                    else if (importOLS)
                        filter = "CSV files(*.csv)|*.csv";

                    var fileDialog = new OpenFileDialog { Multiselect = false, Filter = filter };

                    string fileName;
                    string ext;

                    // Reopens the dialog until the chosen extension appears in the filter text;
                    // with a native-only filter a ".csv" file is refused and the dialog shows
                    // again. Cancel ends the command.
                    do
                    {
                        if (fileDialog.ShowDialog() == true)
                        {
                            fileName = fileDialog.FileName;
                            ext = System.IO.Path.GetExtension(fileName).ToLower();

                            // This is a substring test on the whole filter string, not a match
                            // against one entry.
                            if (filter.Contains(ext))
                                break;
                        }
                        else
                            return;
                    } while (true);

                    LogEQATEC(true, ext);

                    LaunchImport(fileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.OnImportPatientsCommand() " + ex);
                throw;
            }
        }

        /// <summary>
        /// Runs ResolveImport for the web service import; errors are rethrown to the command's
        /// caller.
        /// </summary>
        private void OnImportPatientViaWebServiceCommand(object obj)
        {
            try
            {
                ResolveImport();
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.OnImportPatientViaWebServiceCommand() " + ex);
                throw;
            }
        }

        /// <summary>
        /// Opens the patients-to-import window only when the helper from Init reports that a
        /// resolve is needed; afterwards the View flag follows the helper's new state and the
        /// columns and list are rebuilt.
        /// </summary>
        private void ResolveImport()
        {
            if (_wsiHelper.IsResolveNeeded)
            {
                var vm = new PatientsToImportControlViewModel(_businessApi, this._patientManager, this._wsiHelper);

                var window = new PatientsToImportWindow { DataContext = vm };
                window.ShowDialog();

                this.View.IsWSIEnabled = _wsiHelper.IsResolveNeeded;

                this.OnPatientListUpdated();
            }
        }
        
        /// <summary>
        /// A null or empty name does nothing. The conflict solver window is modal and runs on the
        /// Dispatcher, with a progress view model built from the current selection.
        /// </summary>
        private void LaunchImport(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
                this.Dispatcher.InvokeIfRequired(() =>
                    {
                        var window = new ImportConflictSolverWindow();

                        var vm = new ImportConflictSolverControlViewModel
                                     (_businessApi, _patientManager, window,
                                      fileName);
                        vm.ProgressBarControl = new ProgressBarControlViewModel(_businessApi, null, _selectedPatients, 0, false, false);
                        vm.UpdateProgressBar("", 0);
                        window.DataContext = vm;

                        window.ShowDialog();
                    }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Fixes the export file extension to match the chosen filter. With both rights the name is
        /// unchanged. With native rights only, "list.txt" at index 2 becomes "list.nha"; with other
        /// rights only, index 1 gives ".csv" and 2 gives ".xml". Names that already carry an
        /// allowed extension, and other indexes, are left alone.
        /// </summary>
        private void ChangeFileExtension(ref string fileName, bool canExportInNativeFormats, bool canExportInOtherFormats, int filterIndex)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return;

            string currentExt = System.IO.Path.GetExtension(fileName).ToLower();

            if (canExportInNativeFormats)
            {
                if (canExportInOtherFormats)
                    return; // if what we export is a union of the allowed sets of formats, we have to use the actual filter index, no matter what was selected
            }

            // filter index is between 1 and 2(nhax/nha and csv/xml)

            if (canExportInNativeFormats)
            {
                if (!(currentExt == ".nhax" || currentExt == ".nha"))
                {
                    switch (filterIndex)
                    {
                        case 1: fileName = Path.ChangeExtension(fileName, ".nhax"); break;
                        case 2: fileName = Path.ChangeExtension(fileName, ".nha"); break;
                    }
                }
            }
            else if (canExportInOtherFormats)
            {
                if (!(currentExt == ".csv" || currentExt == ".xml"))
                {
                    switch (filterIndex)
                    {
                        case 1: fileName = Path.ChangeExtension(fileName, ".csv"); break;
                        case 2: fileName = Path.ChangeExtension(fileName, ".xml"); break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the extension, case-insensitively, to the import or export feature value for that
        /// format and records it with the static logging call at the end; an unknown extension only
        /// writes an error and records nothing.
        /// </summary>
        private void LogEQATEC(bool Import, string ext)
        {
            DataCollectorFeatureLog dataCollectorFeature;

            switch (ext.ToLower())
            {
                case ".nhax":
                    dataCollectorFeature = Import ? DataCollectorFeatureLog.Noah4ImportNHAXFormat : DataCollectorFeatureLog.Noah4ExportNHAXFormat;

                    break;
                case ".nha":
                    dataCollectorFeature = Import ? DataCollectorFeatureLog.Noah4ImportNHAFormat : DataCollectorFeatureLog.Noah4ExportNHAFormat;
                    break;
                case ".csv":
                    dataCollectorFeature = Import ? DataCollectorFeatureLog.Noah4ImportCSVFormat : DataCollectorFeatureLog.Noah4ExportCSVFormat;
                    break;
                case ".xml":
                    dataCollectorFeature = Import ? DataCollectorFeatureLog.Noah4ImportXMLFormat : DataCollectorFeatureLog.Noah4ExportXMLFormat;
                    break;
                default:
                    log4net.l.log.ErrorFormat("PatientListControlViewModel.LogEATEC: Illegal file extension '{0}'", ext);
                    return;
            }

            EQATECLog.NoahGUILog(dataCollectorFeature);
        }

        /// <summary>
        /// Exports patients. The options window sets up the progress view model first; then the
        /// save dialog filter follows the user's rights, and the file is exported on the Dispatcher
        /// with a modal progress window. Any error is logged and shown as a localized message with
        /// its code.
        /// </summary>
        private void OnExportPatientsCommand(object obj)
        {
            try
            {
                var optionsWindow = new ExportOptionsWindow();
                
                int allorSearchedCount = GetAllOrSearchedPatients();
                bool exportNHAX = NoahUserRights.ImpExpNativeNoahFormat;
                bool exportOLS = NoahUserRights.ImpExpOtherFormat;

                var vm = new ProgressBarControlViewModel(_businessApi, this._patientManager, this._selectedPatients,
                                                         allorSearchedCount, exportNHAX, exportOLS);
                vm.IsExportInNativeFormatsEnabled = exportNHAX;
                vm.IsExportInOtherFormatsEnabled = exportOLS;

                vm.ColumnsToDisplay = _columnsToDisplay;

                optionsWindow.DataContext = vm;

                // A cancelled options window ends the command before any file is asked for.
                if (optionsWindow.ShowDialog() == false)
                    return;

                // now options have been set, ask for output file to create

                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.OverwritePrompt = true;
                int filterIndex = vm.PurposeOptionIndex;

                if (exportNHAX && exportOLS)
                {
                    saveFileDialog.Filter = "NHAX files (*.nhax)|*.nhax|" +
                        "NHA files (*.nha)|*.nha|" +
                        "CSV files(*.csv)|*.csv|" +
                        "XML files (*.xml)|*.xml";
                }
                else if (exportNHAX)
                {
                    saveFileDialog.Filter = "NHAX files (*.nhax)|*.nhax|" +
                        "NHA files (*.nha)|*.nha";
                }
                else if (exportOLS)
                {
                    saveFileDialog.Filter = "CSV files(*.csv)|*.csv|" +
                        "XML files (*.xml)|*.xml";
                    // The option index counts four formats, but this filter only has two, so CSV
                    // at 3 maps to 1 and XML at 4 maps to 2.
                    if (filterIndex == 3)
                        filterIndex = 1;
                    if (filterIndex == 4)
                        filterIndex = 2;
                }

                saveFileDialog.FilterIndex = filterIndex;

                // ShowDialog returns a non-null bool for both OK and Cancel, so the FileName check
                // below is what stops a dialog closed without a file.
                if (saveFileDialog.ShowDialog().HasValue)
                {
                    if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                    {
                        string fileName = saveFileDialog.FileName;
                        ChangeFileExtension(ref fileName, exportNHAX, exportOLS, saveFileDialog.FilterIndex);

                        LogEQATEC(false, System.IO.Path.GetExtension(fileName));

                        this.Dispatcher.InvokeIfRequired(() =>
                        {

                            var exportProgress = new ProgressBarWindow();

                            exportProgress.DataContext = vm;

                            // The shown rows and _isSearchResult are passed so the export can tell
                            // a search result from the whole list.
                            vm.ExportPatients(fileName, Patients, _isSearchResult, exportProgress);

                            exportProgress.ShowDialog();

                        }, DispatcherPriority.Normal);

                    }
                }

            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.OnExportPatientsCommand() " + ex);
                
                int code;
                string msg;
                string windowTitle;
                PRIVEVEX.Noah.CommonUtil.Text.GetError("tbExportException", out code, out windowTitle, out msg, (id)=>EQATECLog.Noah4ErrorLog(id));

                string msgbxMessage = string.Format("{0} {1}", code, msg);
                string msgbxTitle = "Noah 4 - " + windowTitle;
                CustomMessageBox.Show(msgbxMessage, msgbxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A search result is counted from the shown rows; otherwise the count comes from the
        /// database, because a paged list holds only what has been loaded, for example 100 shown of
        /// 2,000 stored gives 2,000.
        /// </summary>
        private int GetAllOrSearchedPatients()
        {
            int chosenPatientsCount;
            if (_isSearchResult)
            {
                chosenPatientsCount = Patients.Count;
            }
            else
            {
                chosenPatientsCount = _patientManager.GetPatientCountBySearchField(null, null);
            }

            return chosenPatientsCount;
        }

        /// <summary>
        /// Opens the column setup dialog on its own configuration instance; when that dialog raises
        /// PatientListUpdated, OnPatientListUpdated reads the saved setup and rebuilds the list.
        /// </summary>
        private void OnConfigureColumnsCommand(Object obj)
        {
            try
            {
                var patientListFieldsSetupConfiguration = new PatientListFieldsSetupConfiguration(_businessApi);

                var fieldsSetupViewModel = new PatientListFieldsSetupControlViewModel(
                                patientListFieldsSetupConfiguration, StyleProperties);
                
                fieldsSetupViewModel.PatientListUpdated += OnPatientListUpdated;

                var fieldsSetupWindow = new PatientListFieldsSetupWindow
                                            {
                                                DataContext = fieldsSetupViewModel,
                                                Owner = _Window
                                            };

                fieldsSetupWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.OnConfigureColumnsCommand() " + ex);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds everything that depends on the field configuration: the configuration is read
        /// again, all columns and menus are cleared, _mostRecent goes back first in the sort-by
        /// list, and the columns, strings and rows are rebuilt in that order on the Dispatcher.
        /// </summary>
        private void OnPatientListUpdated()
        {
            this.Dispatcher.InvokeIfRequired(() =>
            {
                _configSettings = new PatientListFieldsSetupConfiguration(_businessApi);

                DropDownColumnsCollection.Clear();
                CustomGridView.Columns.Clear();
                SortByColumns.Clear();
                SortByColumns.Add(_mostRecent);

                CreateColumns();
                UpdateColumns();

                OnListViewCollectionChanged();

            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Event for handle the Patient Data Changed
        /// Update the selected Patient
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnPatientDataChanged(object sender, PatientManagerEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    int index = GetPatientIndex(args.ActivePatient);

                    Patients.RemoveAt(index);
                    Patients.Insert(index, args.ActivePatient);

                    if (args.ActivePatient.ID == _activePatient.ID)
                        OnActivePatientChanged(args.ActivePatient);
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel::OnPatientDataChanged() " + ex);
            }
        }

        /// <summary>
        /// Key and mouse selection both funnel into OnSelectedPatientChanged.
        /// </summary>
        public void OnKeyDownAction(object param)
        {
            OnSelectedPatientChanged(param);
        }

        private void OnMouseLeftButtonDownAction(object param)
        {
            OnSelectedPatientChanged(param);
        }

        /// <summary>
        /// Select the active patient
        /// </summary>
        /// <param name="param"></param>
        private void OnSelectedPatientChanged(object param)
        {
            try
            {
                var patientsSelected = param as ObservableCollection<object>;

                if (patientsSelected == null)
                    return;

                if (patientsSelected.Count > 1)
                {
                    if (_activePatient != null)
                        OnActivePatientChanged(new Patient() {ID = 0});

                    View.CanDeletePatient = true;
                    View.CanEditPatient = false;

                    _selectedPatients = patientsSelected;
                }
                else if (Equals(patientsSelected.Count, 1))
                {
                    View.CanDeletePatient = true;
                    View.CanEditPatient = true;

                    _selectedPatients = patientsSelected;

                    if (_activePatient != null)
                    {
                        if (_activePatient.ID != (_selectedPatients[0] as Patient).ID)
                            OnActivePatientChanged((_selectedPatients[0] as Patient));
                    }
                    else
                        OnActivePatientChanged((_selectedPatients[0] as Patient));
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel::SelectedPatientChanged() " + ex);
            }
        }

        /// <summary>
        /// Raise the Active Patient Event
        /// </summary>
        /// <param name="args"></param>
        private void RaiseActivePatientChanged(PatientManagerEventArgs args)
        {
            if (ActivePatientChanged != null)
                ActivePatientChanged(this, args);
        }

        private void RaisePatientsDeleted(PatientManagerEventArgs args)
        {
            if (PatientsDeletedEvent != null)
                PatientsDeletedEvent(this, args);
        }

        /// <summary>
        /// Lets other components ask for the list selection to be rolled back.
        /// </summary>
        public void RaiseRollbackPatientSelectionEvent()
        {
            if (RollbackPatientSelectionEvent != null)
                RollbackPatientSelectionEvent();
        }

        /// <summary>
        /// Runs ResolveImport on the Dispatcher, so it can be called from a non-UI thread after
        /// login.
        /// </summary>
        public void ResolveFromLogin()
        {
            this.Dispatcher.InvokeIfRequired(() =>
                {
                    try
                    {
                        this.ResolveImport();
                    }
                    catch (Exception ex)
                    {
                        log4net.l.log.Error("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.ResolveFromLogin() " + ex);
                        throw;
                    }
                }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Must be called before any load: it supplies the PatientManager, creates the import
        /// helper, sets the web import and import/export flags and loads the first rows. View and
        /// NoahUserRights must already be set; errors are swallowed.
        /// </summary>
        public void Init(PatientManager patientManager)
        {
            try
            {
                _patientManager = patientManager;

                _wsiHelper = new GPDPForWSI(_businessApi);
                View.IsWSIEnabled = _wsiHelper.IsResolveNeeded;

                EnableImportExport();

                OnListViewCollectionChanged();
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.Init(PatientManager patientManager) " + ex);
            }
        }

        /// <summary>
        /// Same as the other overload but records a patient ID, so the first load shows only that
        /// patient; it leaves View.IsWSIEnabled to the check inside OnListViewCollectionChanged.
        /// </summary>
        public void Init(PatientManager patientManager, int patientID)
        {
            try
            {
                _patientManager = patientManager;
                _patientID = patientID;
                _wsiHelper = new GPDPForWSI(_businessApi);

                EnableImportExport();

                OnListViewCollectionChanged();
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.Init(PatientManager patientManager, int patientID) " + ex);
            }
        }

        /// <summary>
        /// Import and export stay enabled as long as the user holds either right.
        /// </summary>
        private void EnableImportExport()
        {
            if (!NoahUserRights.ImpExpNativeNoahFormat && !NoahUserRights.ImpExpOtherFormat)
            {
                View.IsImportExportEnabled = false;
            }
            else
            {
                View.IsImportExportEnabled = true;
            }
        }

        /// <summary>
        /// Reloads the list using the first case that applies: a simple search string repeats that
        /// search, an active advanced search repeats with the stored IDs, no patient ID loads the
        /// first 100 rows unless the list is restricted, and a patient ID shows just that patient.
        /// Afterwards the active patient is highlighted and, once, the drop-down is synced to the
        /// sort.
        /// </summary>
        public void OnListViewCollectionChanged()
        {
            // Scrolling is off during the reload and restored in finally; the paged branch updates
            // the saved value so that it ends enabled.
            bool canScroll = _canScroll;

            try
            {
                _canScroll = false;

                string columnToDisplay = "ID";
                if (!string.IsNullOrEmpty(_columnsToDisplay))
                    columnToDisplay += ("," + _columnsToDisplay);

                string sortInfo = _sortInfo;

                _oldValue = 0;

                //Check WSI
                var wsiHelper = new GPDPForWSI(_businessApi);

                // This check only raises the view's web import flag; it never clears it.
                if (wsiHelper.IsWSIEnabled && wsiHelper.IsResolveNeeded)
                {
                    this.View.IsWSIEnabled = wsiHelper.IsResolveNeeded; 
                }

                if (!string.IsNullOrWhiteSpace(_prevSearchString))
                {
                    Patients.Clear();
                    OnSearchTextChangedAction(_prevSearchString);
                }
                else if (ActiveAdvanceSearchBackground != null)
                {
                    Patients.Clear();
                    OnAdvancedSearch(null, new PatientManagerEventArgs(inIDs == null ? null : inIDs.ToList()));
                }
                else if (_patientID <= 0)
                {
                    // After an advanced search the list is restricted, and this branch leaves the
                    // shown rows as they are.
                    if (!SortOnlyOnPatientIDs())
                    {
                        Patients.Clear();
                        _patientList = _patientManager.GetPatientList(100, columnToDisplay, sortInfo, SortByMostRecent(),
                                                                      0);

                        if (_patientList.patientsToAdd != null)
                        {
                            Patients.AddRange(_patientList.patientsToAdd);
                            NumberOfPatients = _patientList.patientsToAdd.Count.ToString();
                        }

                        _canScroll = true;
                        canScroll = _canScroll;
                    }
                }
                else
                {
                    Patients.Clear();

                    Patient patient = null;
                    _patientManager.GetPatient(_patientID, ref patient);

                    // An unknown patient ID falls back to the first page and returns early, so no
                    // highlight or drop-down sync happens.
                    if (patient == null)
                    {
                        _patientList = _patientManager.GetPatientList(100, columnToDisplay, sortInfo, SortByMostRecent(),
                                                                      0);

                        if (_patientList.patientsToAdd != null)
                        {
                            Patients.AddRange(_patientList.patientsToAdd);
                            NumberOfPatients = _patientList.patientsToAdd.Count.ToString();
                        }

                        return;
                    }

                    Patients.Add(patient);
                }

                SetHighlightedPatient(ActivePatient);

                if (_ignoreSortBy)
                {
                    if (!string.IsNullOrWhiteSpace(sortInfo))
                    {
                        // The drop-down gets the column named by the first word of the sort
                        // string, so "LastName desc" selects LastName, or null when that column
                        // isn't shown.
                        string sortby = _sortInfo.Split(' ')[0];
                        var sortColumn =
                            (SortableGridViewColumn) CustomGridView.Columns.FirstOrDefault(f => ((SortableGridViewColumn)f).ColumnName == sortby);

                        SelectedSortedColumn = sortColumn;
                    }

                    _ignoreSortBy = false;
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel::OnListViewCollectionChanged() " + ex);
            }
            finally
            {
                _canScroll = canScroll;
            }
        }

        /// <summary>
        /// Rebuilding the columns reads the configuration again, which gives the headers their new
        /// translated names before the language event is raised.
        /// </summary>
        public void LanguageChanged()
        {
            try
            {
                OnPatientListUpdated();

                if (BSLanguageChangedEvent != null)
                    BSLanguageChangedEvent();
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.LanguageChanged " + ex);
            }
        }

        /// <summary>
        /// Reloads every patient with "%" passed as the FirstName search value, no sort string and
        /// the current inIDs filter; the query and update run on the Dispatcher. The result is not
        /// paged, so scrolling is turned off.
        /// </summary>
        public void OnRefreshPatientList()
        {
            try
            {
                StartStopAnimation(true);
                string displayCols = "ID";
                List<Patient> patients;

                if (!string.IsNullOrEmpty(_columnsToDisplay))
                    displayCols += ("," + _columnsToDisplay);

                string searchCol = "FirstName";

                this.Dispatcher.InvokeIfRequired(() =>
                {
                    _patientManager.GetPatientBySearchField(displayCols, searchCol, "%", "", out patients, false,
                        0, inIDs);
                    Patients.Clear();
                    Patients.AddRange(patients);

                    if (Patients != null)
                        NumberOfPatients = Patients.Count.ToString();
                }, DispatcherPriority.DataBind);

                _canScroll = false;
                StartStopAnimation(false);
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.OnRefreshPatientList " + ex);
            }
        }

        /// <summary>
        /// Sorts by the clicked header's column; _ignoreSortBy is held true around the call so the
        /// drop-down change inside GetSortedData does not sort a second time.
        /// </summary>
        public void OnColumnHeaderClick(RoutedEventArgs e)
        {
            try
            {
                var headerClicked = e.OriginalSource as GridViewColumnHeader;
                if (headerClicked != null)
                {
                    _ignoreSortBy = true;

                    GetSortedData((SortableGridViewColumn)headerClicked.Column);

                    _ignoreSortBy = false;
                }
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.OnColumnHeaderClick " + ex);
            }
        }

        /// <summary>
        /// Clears the Active patient
        /// </summary>
        public void SetNoActivePatient()
        {
            try
            {
                if (_activePatient != null)
                    OnActivePatientChanged(new Patient() { ID = 0 });

                View.CanDeletePatient = false;
                View.CanEditPatient = false;
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.SetNoActivePatient " + ex);
            }
        }

        /// <summary>
        /// Null clears the highlight. Otherwise the row is found by ID and edit and delete are
        /// enabled, even when the patient is not in the list and the index is -1.
        /// </summary>
        public void SetHighlightedPatient(Patient patient)
        {
            if (patient == null)
            {
                this.HighlightedIndex = -1;
                return;
            }

            this.HighlightedIndex = this.GetPatientIndex(patient);

            View.CanDeletePatient = true;
            View.CanEditPatient = true;
        }

        /// <summary>
        /// Matches by ID rather than by reference, because reloads fill the list with new Patient
        /// objects; the first match wins and -1 means not found.
        /// </summary>
        private int GetPatientIndex(Patient patient)
        {
            int index = -1;
            if (patient == null) return index;

            List<Patient> pats = Patients.Where(p => p.ID == patient.ID).ToList();

            if (pats.Count > 0)
                index = Patients.IndexOf(pats[0]);

            return index;
        }

        public void InvokeViewChanged(ViewTypeEnum viewType)
        {
            // The handler is copied first so an unsubscription between the check and the call
            // can't leave a null to invoke.
            var handler = ViewChanged;
            if (handler != null)
            {
                handler(viewType);
            }
        }

        /// <summary>
        /// Loads every patient with no search, sort or ID filter; the query runs on the calling
        /// thread and the list update on the Dispatcher. Nothing is buffered, so scrolling is
        /// turned off.
        /// </summary>
        public void LoadAllPatients()
        {
            try
            {
                string columnToDisplay = "ID";
                if (!string.IsNullOrEmpty(_columnsToDisplay))
                    columnToDisplay += ("," + _columnsToDisplay);

                List<Patient> patients;

                _patientManager.GetPatientBySearchField(columnToDisplay, "", "", "", out patients, false,
                                                        0, null);

                this.Dispatcher.InvokeIfRequired(() =>
                {
                    Patients.Clear();
                    Patients.AddRange(patients);
                    
                    if (Patients != null)
                        NumberOfPatients = Patients.Count.ToString();
                }, DispatcherPriority.DataBind);

                _canScroll = false;
            }
            catch (Exception ex)
            {
                log4net.l.log.ErrorFormat("PatientManagerControlsLibrary.ViewModel.PatientListControlViewModel.LoadAllPatients " + ex);
            }
        }

        #endregion
    }
}
