/*
 * Checks that the import view model lists the patients queued through AddWSIPatient, in the order
 * they were added. It also checks that each entry's description contains the patient's full name
 * and that each entry keeps its Bespid.
 */
using System.Linq;
using Himsa.Noah.BusinessAPI;
using NoahSystemCS_SharedLib;
using PatientManagerControlsLibrary.Implementation;
using PatientManagerControlsLibrary.ViewModel;
using PatientManagerServer;
using Xunit;

namespace PatientManagerControlsLibrary.Tests
{
    public class PatientsToImportControlViewModelTests
    {
        [Fact]
        public void ListsThePatientsWaitingInTheWebServiceImportQueue()
        {
            var businessApi = new BusinessAPI();
            var patientManager = new PatientManager(businessApi);

            // An empty queue must give an empty list, not an error.
            Assert.Empty(new PatientsToImportControlViewModel(businessApi, patientManager, new GPDPForWSI(businessApi)).Patients);

            businessApi.AddWSIPatient(new Noah4WSIPatientActions() { Bespid = "BS-1", Patient = new Noah4Patient() { FirstName = "Ann", LastName = "Lee" } });
            businessApi.AddWSIPatient(new Noah4WSIPatientActions() { Bespid = "BS-2", Patient = new Noah4Patient() { FirstName = "Bob", LastName = "Smith" } });

            // A fresh view model is built after queueing, so its list reflects both entries.
            var viewModel = new PatientsToImportControlViewModel(businessApi, patientManager, new GPDPForWSI(businessApi));

            Assert.Equal(2, viewModel.Patients.Count);
            Assert.Contains("Ann Lee", viewModel.Patients[0].PatientDescription);
            Assert.Contains("Bob Smith", viewModel.Patients[1].PatientDescription);
            // The Bespid order must match the order of the AddWSIPatient calls.
            Assert.Equal(new[] { "BS-1", "BS-2" }, viewModel.Patients.Select(p => p.Bespid));
        }
    }
}
