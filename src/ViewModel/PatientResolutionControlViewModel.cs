/*
 * PatientResolutionControlViewModel adds nothing to PatientMergeControlViewModel. Its constructor
 * passes the sender, patients to import, existing database patients, automatic-numbering flag and
 * business API to the base, giving the resolution control its own view-model type.
 */
using System.Windows;
using NoahSystemCS_SharedLib;
using Unity;
using BusinessSystemExternalControlsLibrary;
using log4net;

namespace PatientManagerControlsLibrary.ViewModel
{
    public class PatientResolutionControlViewModel : PatientMergeControlViewModel
    {
        public PatientResolutionControlViewModel(object sender, System.Collections.Generic.List<CommonControlsLibrary.Model.BindablePatientData> patientsToImport, Noah4Patient[] existingDbPatients, bool isAutomaticNumbering, Himsa.Noah.BusinessAPI.BusinessAPI businessApi)
            : base(sender, patientsToImport, existingDbPatients, isAutomaticNumbering, businessApi)
        {
        }
    }
};
