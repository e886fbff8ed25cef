// Stand-in for the host's BusinessSystemExternalControlsLibrary: the host's resource texts, as a small English table keyed "Res:key";
// each text carries the {0}/{1} placeholders its caller formats. Touches no WPF type.
using System.Collections.Generic;

namespace BusinessSystemExternalControlsLibrary.Implementation
{
    public static class DefaultConfigurationData
    {
        #region Fields

        private static readonly Dictionary<string, string> _resources = new Dictionary<string, string>()
        {
            { "AdvanceSearchRes:tbAdvancedSearch", "Advanced search" },

            { "ErrorMessagesRes:tbBirthDateFieldValidation", "The birth date cannot be in the future." },
            { "ErrorMessagesRes:tbInvalidImportFileExtension", "The file '{0}' cannot be imported. Only .nha, .nhax and .csv files can be imported." },
            { "ErrorMessagesRes:tbPatientListUncheckLastField", "At least one field must stay visible in the patient list." },
            { "ErrorMessagesRes:tbPatientLocked", "The patient {0} {1} is in use and cannot be deleted." },
            { "ErrorMessagesRes:tbRequiredFieldsValidation", "Please fill in all required fields." },

            { "MiscRes:cmdAddNewPatient", "Add new patient" },
            { "MiscRes:cmdCancel", "Cancel" },
            { "MiscRes:cmdDeletePatientsToolTip", "Delete patients" },
            { "MiscRes:colMostRecent", "Most recent" },
            { "MiscRes:lblSelectActiveField", "Please select at least one active field." },
            { "MiscRes:lblSelectVisibleField", "Please select at least one visible field." },
            { "MiscRes:tbCannotAddPatient", "A patient cannot be added while modules are running. Close the running modules and try again." },
            { "MiscRes:tbConfirmDelete", "Do you want to delete the selected patients ({0})?" },
            { "MiscRes:tbInsufficientPrevilages", "You do not have the rights to do this." },
            { "MiscRes:tbInvalidEmailFormat", "The e-mail address is not valid." },
            { "MiscRes:tbPatientDetail", "Patient details" },
            { "MiscRes:tbSaveChangedPatientFields", "Patient fields have been changed. Do you want to save the changes?" },
            { "MiscRes:tbUnsavedData", "Unsaved data" },

            { "NumberingManagerRes:nmAllreadyAssigned", "This patient number is already assigned to another patient." },
            { "NumberingManagerRes:nmPleaseEnter", "Please enter another patient number." },
            { "NumberingManagerRes:nmWarning", "Warning" },

            { "PatientDataRes:cmdFinish", "Finish" },
            { "PatientDataRes:fieldActivePatient", "Active patient" },
            { "PatientDataRes:fieldAddress1", "Address 1" },
            { "PatientDataRes:fieldAddress2", "Address 2" },
            { "PatientDataRes:fieldAddress3", "Address 3" },
            { "PatientDataRes:fieldBirthDate", "Birth date" },
            { "PatientDataRes:fieldCategory", "Category" },
            { "PatientDataRes:fieldCity", "City" },
            { "PatientDataRes:fieldComments", "Comments" },
            { "PatientDataRes:fieldCountry", "Country" },
            { "PatientDataRes:fieldCreateDate", "Create date" },
            { "PatientDataRes:fieldCreatedBy", "Created by" },
            { "PatientDataRes:fieldEMail", "E-mail" },
            { "PatientDataRes:fieldFirstName", "First name" },
            { "PatientDataRes:fieldGender", "Gender" },
            { "PatientDataRes:fieldHomeTelephone", "Home telephone" },
            { "PatientDataRes:fieldImage", "Image" },
            { "PatientDataRes:fieldInsurance1", "Insurance 1" },
            { "PatientDataRes:fieldInsurance2", "Insurance 2" },
            { "PatientDataRes:fieldLastName", "Last name" },
            { "PatientDataRes:fieldMiddleName", "Middle name" },
            { "PatientDataRes:fieldMobileTelephone", "Mobile telephone" },
            { "PatientDataRes:fieldOther1", "Other 1" },
            { "PatientDataRes:fieldOther2", "Other 2" },
            { "PatientDataRes:fieldPatientNo", "Patient no." },
            { "PatientDataRes:fieldPhysician", "Physician" },
            { "PatientDataRes:fieldProvince", "Province" },
            { "PatientDataRes:fieldReferral", "Referral" },
            { "PatientDataRes:fieldSSNumber", "Social security number" },
            { "PatientDataRes:fieldSalutation", "Salutation" },
            { "PatientDataRes:fieldTitle", "Title" },
            { "PatientDataRes:fieldWorkTelephone", "Work telephone" },
            { "PatientDataRes:fieldZipCode", "Zip code" },
            { "PatientDataRes:rbExportListPatients", "Export the patients in the list ({0})" },
            { "PatientDataRes:rbExportSelectedPatients", "Export the selected patients ({0})" },
            { "PatientDataRes:tbCheckingPatientsForConflicts", "Checking patients for conflicts..." },
            { "PatientDataRes:tbConflictFound", " {0} conflict(s) found among {1} patients." },
            { "PatientDataRes:tbConflictFoundInWSI", "{0} patient(s) from the web service import need to be resolved." },
            { "PatientDataRes:tbDuplicatePatientInfo", "A patient with the same details already exists. Do you want to add this patient anyway?" },
            { "PatientDataRes:tbDuplicatePatients", "Duplicate patients" },
            { "PatientDataRes:tbExportingPatients", "Exporting patient {0} of {1}..." },
            { "PatientDataRes:tbImportingPatients", "Importing patient {0} of {1}..." },
            { "PatientDataRes:tbPatientsExportedSuccessfully", "The patients were exported successfully." },
            { "PatientDataRes:tbPatientsImportedSuccessfully", "The patients were imported successfully." },
            { "PatientDataRes:tbResolvingConflicts", "Resolving conflict {0} of {1}..." },
            { "PatientDataRes:tbResolvingConflictsInWSI", "Resolving web service import patient {0} of {1}..." }
        };

        #endregion

        #region Methods

        public static string GetResourceByName(string name)
        {
            return _resources[name];
        }

        #endregion
    }
}
