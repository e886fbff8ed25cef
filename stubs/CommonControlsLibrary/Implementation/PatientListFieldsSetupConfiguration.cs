// Stand-in for the host's CommonControlsLibrary: PatientListFieldsSetupConfiguration is the column setup of the
// patient list (which fields are offered, shown, in which order, which one sorts the list), saved with the host.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonControlsLibrary.Model;
using Himsa.Noah.BusinessAPI;

namespace CommonControlsLibrary.Implementation
{
    public class PatientListFieldsSetupConfiguration
    {
        #region Fields

        private const string Setup = "PatientList";

        private readonly BusinessAPI _businessApi;

        private readonly ObservableCollection<PatientField> _patientFields;

        #endregion

        #region Constructors

        public PatientListFieldsSetupConfiguration(BusinessAPI businessApi)
        {
            _businessApi = businessApi;
            _patientFields = new ObservableCollection<PatientField>(PatientFieldStore.Load(_businessApi, Setup, GetDefaultFields));
        }

        #endregion

        #region Properties

        /// <summary>
        /// This configuration's own copies of the fields; changes are saved by UpdateField or AddEditConfigData.
        /// </summary>
        public ObservableCollection<PatientField> PatientFields
        {
            get { return _patientFields; }
        }

        #endregion

        #region Methods

        public List<PatientField> GetActiveFields()
        {
            return _patientFields.Where(f => f.IsActive).OrderBy(f => f.Index).ToList();
        }

        public PatientField GetSortedField()
        {
            return _patientFields.FirstOrDefault(f => f.IsSorted);
        }

        public void ClearSortValues()
        {
            foreach (PatientField field in _patientFields.Concat(PatientFieldStore.Saved(_businessApi, Setup, GetDefaultFields)))
            {
                field.IsSorted = false;
                field.SortValue = string.Empty;
            }
        }

        /// <summary>
        /// Saves one of this configuration's fields.
        /// </summary>
        public void UpdateField(PatientField field)
        {
            PatientFieldStore.Update(_businessApi, Setup, GetDefaultFields, field);
        }

        public void AddEditConfigData()
        {
            PatientFieldStore.Save(_businessApi, Setup, _patientFields);
        }

        private static IEnumerable<PatientField> GetDefaultFields()
        {
            string[] visible = { "PatientNo", "FirstName", "LastName", "BirthDate" };
            string[] active = { "MiddleName", "Gender", "Address1", "ZipCode", "City", "HomeTelephone", "EMail", "SSNumber", "ActivePatient", "CreateDate" };
            string[] others = { "Salutation", "Title", "Address2", "Address3", "Province", "Country", "WorkTelephone", "MobileTelephone",
                                "Physician", "Referral", "Insurance1", "Insurance2", "Other1", "Other2", "CreatedBy" };

            int index = 0;
            foreach (string id in visible)
            {
                yield return new PatientField(id, index++, true, true, false);
            }
            foreach (string id in active)
            {
                yield return new PatientField(id, index++, true, false, false);
            }
            foreach (string id in others)
            {
                yield return new PatientField(id, index++, false, false, false);
            }
        }

        #endregion
    }
}
