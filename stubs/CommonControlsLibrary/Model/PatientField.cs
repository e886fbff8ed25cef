// Stand-in for the host's CommonControlsLibrary: PatientField describes one patient field (a column of the
// patient list or a field of the add/edit form): whether it is active, visible, required, where it stands and how it is sorted.
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Implementation;

namespace CommonControlsLibrary.Model
{
    public class PatientField : ViewModelBase
    {
        #region Fields

        private bool _isVisble;
        private bool _isActive;
        private bool _isRequired;

        #endregion

        #region Constructors

        public PatientField()
        {
        }

        public PatientField(string id, int index, bool isActive, bool isVisble, bool isRequired)
        {
            ID = id;
            Index = index;
            _isActive = isActive;
            _isVisble = isVisble;
            _isRequired = isRequired;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The name of the field: a property name of Patient and BindablePatient (e.g. "FirstName").
        /// </summary>
        public string ID { get; set; }

        public string TranslatedName
        {
            get { return DefaultConfigurationData.GetResourceByName("PatientDataRes:field" + ID); }
        }

        public bool IsVisble
        {
            get { return _isVisble; }
            set
            {
                if (_isVisble != value)
                {
                    _isVisble = value;
                    OnPropertyChanged("IsVisble");
                }
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        public bool IsRequired
        {
            get { return _isRequired; }
            set
            {
                if (_isRequired != value)
                {
                    _isRequired = value;
                    OnPropertyChanged("IsRequired");
                }
            }
        }

        public int Index { get; set; }

        public bool IsSorted { get; set; }

        /// <summary>
        /// "asc", "desc" or "" (not sorted).
        /// </summary>
        public string SortValue { get; set; }

        #endregion

        #region Methods

        internal PatientField Clone()
        {
            var field = new PatientField();
            field.CopyFrom(this);
            return field;
        }

        internal void CopyFrom(PatientField other)
        {
            ID = other.ID;
            IsActive = other.IsActive;
            IsVisble = other.IsVisble;
            IsRequired = other.IsRequired;
            Index = other.Index;
            IsSorted = other.IsSorted;
            SortValue = other.SortValue;
        }

        #endregion
    }
}
