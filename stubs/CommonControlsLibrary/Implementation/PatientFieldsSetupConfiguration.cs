// Stand-in for the host's CommonControlsLibrary: PatientFieldsSetupConfiguration is the field setup of the add/edit
// patient form (which fields the form shows, in the normal or only in the advanced view, which are required),
// saved with the host; it builds the form (PatientFieldsForm) and keeps the state the form shares with its view model
// (image to save, image button background).
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BusinessSystemExternalControlsLibrary.Model;
using CommonControlsLibrary.Model;
using Himsa.Noah.BusinessAPI;

namespace CommonControlsLibrary.Implementation
{
    public class PatientFieldsSetupConfiguration
    {
        #region Delegates and events

        public delegate void CategoryFieldsChanged(object sender);

        public event CategoryFieldsChanged CategoryFieldsChangedEvent;

        #endregion

        #region Fields

        internal const string Setup = "PatientForm";

        private readonly List<PatientField> _patientFields;

        #endregion

        #region Constructors

        public PatientFieldsSetupConfiguration(BusinessAPI businessApi, byte[] configData, BindableUserRights userRights)
        {
            _patientFields = PatientFieldStore.Load(businessApi, Setup, GetDefaultFields);
        }

        #endregion

        #region Properties

        public bool IsEdit { get; set; }

        public int PatientId { get; set; }

        public ButtonBackground ObjButtonBackground { get; set; }

        public bool IsImageChanged { get; set; }

        /// <summary>
        /// The image the user picked in the form.
        /// </summary>
        public Image ImageToSave { get; set; }

        #endregion

        #region Methods

        public List<PatientField> GetRequiredFields()
        {
            return _patientFields.Where(f => f.IsRequired).OrderBy(f => f.Index).ToList();
        }

        /// <summary>
        /// The form's normal view: the fields shown in the normal view.
        /// </summary>
        public UIElement GetNormalViewFieldsUI(BindablePatient patient)
        {
            return PatientFieldsForm.Build(_patientFields.Where(f => f.IsActive && f.IsVisble).OrderBy(f => f.Index), patient, this);
        }

        /// <summary>
        /// The form's advanced view: the fields shown on the form but not in the normal view.
        /// </summary>
        public UIElement GetAdvancedViewFieldsUI(BindablePatient patient)
        {
            return PatientFieldsForm.Build(_patientFields.Where(f => f.IsActive && !f.IsVisble).OrderBy(f => f.Index), patient, this);
        }

        internal void InvokeCategoryFieldsChanged()
        {
            CategoryFieldsChangedEvent(this);
        }

        /// <summary>
        /// The form's fields: IsActive = on the form, IsVisble = in the normal view (else only in the advanced view), IsRequired = must be filled in.
        /// </summary>
        internal static IEnumerable<PatientField> GetDefaultFields()
        {
            string[] normal = { "PatientNo", "FirstName", "LastName", "Gender", "BirthDate", "Address1", "ZipCode", "City", "HomeTelephone", "EMail" };
            string[] advanced = { "MiddleName", "ActivePatient", "Salutation", "Title", "Address2", "Address3", "Province", "Country", "WorkTelephone",
                                  "MobileTelephone", "SSNumber", "Physician", "Referral", "Insurance1", "Insurance2", "Other1", "Other2",
                                  "Comments", "Image", "Category" };
            string[] required = { "FirstName", "LastName" };

            int index = 0;
            foreach (string id in normal)
            {
                yield return new PatientField(id, index++, true, true, required.Contains(id));
            }
            foreach (string id in advanced)
            {
                yield return new PatientField(id, index++, true, false, required.Contains(id));
            }
        }

        #endregion
    }
}
