// Stand-in for the host's BusinessSystemExternalControlsLibrary: the state of the patient list view (what may be edited, deleted, imported) that the view binds to. Touches no WPF type.
namespace BusinessSystemExternalControlsLibrary
{
    public class ViewProperties : ViewModelBase
    {
        #region Fields

        private bool _canEditPatient;
        private bool _canDeletePatient;
        private bool _isShowAllPatientsChecked;
        private bool _isWSIEnabled;
        private bool _isImportExportEnabled;

        #endregion

        #region Properties

        public bool CanEditPatient
        {
            get { return _canEditPatient; }
            set
            {
                if (_canEditPatient != value)
                {
                    _canEditPatient = value;
                    OnPropertyChanged("CanEditPatient");
                }
            }
        }

        public bool CanDeletePatient
        {
            get { return _canDeletePatient; }
            set
            {
                if (_canDeletePatient != value)
                {
                    _canDeletePatient = value;
                    OnPropertyChanged("CanDeletePatient");
                }
            }
        }

        public bool IsShowAllPatientsChecked
        {
            get { return _isShowAllPatientsChecked; }
            set
            {
                if (_isShowAllPatientsChecked != value)
                {
                    _isShowAllPatientsChecked = value;
                    OnPropertyChanged("IsShowAllPatientsChecked");
                }
            }
        }

        public bool IsBusinessSystemMode { get; set; }

        public bool IsImportLaunchMode { get; set; }

        public string FileNameToImport { get; set; }

        public bool IsWSIEnabled
        {
            get { return _isWSIEnabled; }
            set
            {
                if (_isWSIEnabled != value)
                {
                    _isWSIEnabled = value;
                    OnPropertyChanged("IsWSIEnabled");
                }
            }
        }

        public bool IsImportExportEnabled
        {
            get { return _isImportExportEnabled; }
            set
            {
                if (_isImportExportEnabled != value)
                {
                    _isImportExportEnabled = value;
                    OnPropertyChanged("IsImportExportEnabled");
                }
            }
        }

        #endregion
    }
}
