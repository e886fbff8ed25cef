// Stand-in for the host's CommonControlsLibrary: PatientField describes one patient field (a column of the
// patient list or a field of the add/edit form): whether it is active, visible, required, where it stands and how it is sorted.
using System;
using System.Text.RegularExpressions;
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Implementation;

namespace CommonControlsLibrary.Model
{
    public class PatientField : ViewModelBase
    {
        #region Fields

        private string _id;
        private string _translatedName;
        private bool _isVisble;
        private bool _isActive;
        private bool _isRequired;
        private int _index;
        private bool _isSorted;
        private string _sortValue = string.Empty;

        #endregion

        #region Constructors

        public PatientField()
        {
        }

        public PatientField(string id, int index, bool isActive, bool isVisble, bool isRequired)
        {
            _id = id;
            _index = index;
            _isActive = isActive;
            _isVisble = isVisble;
            _isRequired = isRequired;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The name of the field: a property name of Patient and BindablePatient (e.g. "FirstName").
        /// </summary>
        public string ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    _translatedName = null;
                    OnPropertyChanged("ID");
                    OnPropertyChanged("TranslatedName");
                }
            }
        }

        public string TranslatedName
        {
            get
            {
                if (_translatedName == null)
                {
                    _translatedName = Translate(_id);
                }
                return _translatedName;
            }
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

        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged("Index");
                }
            }
        }

        public bool IsSorted
        {
            get { return _isSorted; }
            set
            {
                if (_isSorted != value)
                {
                    _isSorted = value;
                    OnPropertyChanged("IsSorted");
                }
            }
        }

        /// <summary>
        /// "asc", "desc" or "" (not sorted).
        /// </summary>
        public string SortValue
        {
            get { return _sortValue; }
            set
            {
                if (_sortValue != value)
                {
                    _sortValue = value;
                    OnPropertyChanged("SortValue");
                }
            }
        }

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

        private static string Translate(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return string.Empty;
            }

            string key = "PatientDataRes:field" + id;
            string text = null;
            try
            {
                text = DefaultConfigurationData.GetResourceByName(key);
            }
            catch (Exception ex)
            {
                log.Debug("CommonControlsLibrary.Model.PatientField.Translate() " + ex.Message);
            }

            return string.IsNullOrEmpty(text) || text == key ? Regex.Replace(id, "(?<=[a-z])[A-Z]", m => " " + m.Value.ToLowerInvariant()) : text;
        }

        #endregion
    }
}
