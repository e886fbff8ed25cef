// Stand-in for the host's BusinessSystemExternalControlsLibrary: the current Noah user's rights as the host fills them in for the patient manager.
using System.Windows;

namespace BusinessSystemExternalControlsLibrary.Model
{
    public class BindableUserRights : ViewModelBase
    {
        #region Fields

        private Visibility _setupClientDemographicData;
        private bool _impExpNativeNoahFormat;
        private bool _impExpOtherFormat;

        #endregion

        #region Properties

        /// <summary>
        /// Visible when the user may set up the patient (client demographic) fields.
        /// </summary>
        public Visibility SetupClientDemographicData
        {
            get { return _setupClientDemographicData; }
            set
            {
                if (_setupClientDemographicData != value)
                {
                    _setupClientDemographicData = value;
                    OnPropertyChanged("SetupClientDemographicData");
                }
            }
        }

        /// <summary>
        /// The user may import and export in Noah's own formats (NHA, NHAX).
        /// </summary>
        public bool ImpExpNativeNoahFormat
        {
            get { return _impExpNativeNoahFormat; }
            set
            {
                if (_impExpNativeNoahFormat != value)
                {
                    _impExpNativeNoahFormat = value;
                    OnPropertyChanged("ImpExpNativeNoahFormat");
                }
            }
        }

        /// <summary>
        /// The user may import and export in other formats (CSV, XML).
        /// </summary>
        public bool ImpExpOtherFormat
        {
            get { return _impExpOtherFormat; }
            set
            {
                if (_impExpOtherFormat != value)
                {
                    _impExpOtherFormat = value;
                    OnPropertyChanged("ImpExpOtherFormat");
                }
            }
        }

        #endregion
    }
}
