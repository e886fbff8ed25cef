// Stand-in for the host's BusinessSystemExternalControlsLibrary: the current Noah user's rights as the host fills them in for the patient manager.
using System.Windows;

namespace BusinessSystemExternalControlsLibrary.Model
{
    public class BindableUserRights : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Visible when the user may set up the patient (client demographic) fields.
        /// </summary>
        public Visibility SetupClientDemographicData { get; set; }

        /// <summary>
        /// The user may import and export in Noah's own formats (NHA, NHAX).
        /// </summary>
        public bool ImpExpNativeNoahFormat { get; set; }

        /// <summary>
        /// The user may import and export in other formats (CSV, XML).
        /// </summary>
        public bool ImpExpOtherFormat { get; set; }

        #endregion
    }
}
