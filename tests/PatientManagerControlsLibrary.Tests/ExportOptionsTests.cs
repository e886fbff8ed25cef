/*
 * Builds export option view models over a patient manager that holds three stored patients and
 * checks which purpose option is preselected and whether the export targets the selected patients
 * or the whole list. The patients are stored before any view model is built, so the list count
 * read in ForExport is 3 throughout. Each case varies only the selection and the two rights flags
 * passed to ForExport, and one case also changes the purpose after construction.
 */
using System.Collections.ObjectModel;
using BusinessSystemExternalControlsLibrary;
using Himsa.Noah.BusinessAPI;
using PatientManagerControlsLibrary.ViewModel;
using PatientManagerServer;
using Xunit;

namespace PatientManagerControlsLibrary.Tests
{
    public class ExportOptionsTests
    {
        [Fact]
        public void PreselectsThePurposeTheRightsAllowAndTheSelectionOrTheWholeList()
        {
            var businessApi = new BusinessAPI();
            var patientManager = new PatientManager(businessApi);
            var ann = new Patient() { FirstName = "Ann", LastName = "Lee" };
            var bob = new Patient() { FirstName = "Bob", LastName = "Lee" };
            var eve = new Patient() { FirstName = "Eve", LastName = "Lee" };
            patientManager.PutPatient(ref ann, null);
            patientManager.PutPatient(ref bob, null);
            patientManager.PutPatient(ref eve, null);

            // With only the native-format right the expected index is 1, and with only the
            // other-format right it is 3, so the preselected purpose follows whichever right is
            // granted.
            Assert.Equal(1, ForExport(businessApi, patientManager, null, true, false).PurposeOptionIndex);
            Assert.Equal(3, ForExport(businessApi, patientManager, null, false, true).PurposeOptionIndex);

            // Two of the three patients are selected and both rights are granted, so the
            // selected-patients option is expected to be checked and enabled, with counts of 2 and
            // 3 in the two labels.
            var both = ForExport(businessApi, patientManager, new ObservableCollection<object>() { ann, bob }, true, true);
            Assert.Equal(1, both.PurposeOptionIndex);
            Assert.True(both.IsExportUseOnAnotherInstallation);
            Assert.True(both.IsExportSelectedPatients);
            Assert.True(both.IsExportSelectedPatientsEnabled);
            Assert.False(both.IsExportListPatients);
            Assert.Equal("Export the selected patients (2)", both.ExportSelectedPatientsText);
            Assert.Equal("Export the patients in the list (3)", both.ExportListPatientsText);

            // WPF checks the chosen radio button first, then unchecks the old one
            both.IsExportInXmlFormat = true;
            // Once both changes are applied the index must be 4, so the later false on the old
            // option must not undo the purpose set by the earlier true.
            both.IsExportUseOnAnotherInstallation = false;
            Assert.Equal(4, both.PurposeOptionIndex);

            // An empty selection, unlike null, still reaches the constructor and is expected to
            // fall back to the whole list and disable the selected-patients option.
            var noSelection = ForExport(businessApi, patientManager, new ObservableCollection<object>(), true, true);
            Assert.True(noSelection.IsExportListPatients);
            Assert.False(noSelection.IsExportSelectedPatients);
            Assert.False(noSelection.IsExportSelectedPatientsEnabled);
            Assert.Equal("Export the selected patients (0)", noSelection.ExportSelectedPatientsText);
        }

        /// <summary>
        /// Sets the two enabled flags from the same booleans as the constructor arguments, after
        /// construction, in the same order each time.
        /// </summary>
        private static ProgressBarControlViewModel ForExport(BusinessAPI businessApi, PatientManager patientManager, ObservableCollection<object> selectedPatients, bool exportNHAX, bool exportOLS)
        {
            // Null search fields are expected to count every stored patient, which is where the 3
            // in the list label comes from.
            int allorSearchedCount = patientManager.GetPatientCountBySearchField(null, null);
            var vm = new ProgressBarControlViewModel(businessApi, patientManager, selectedPatients, allorSearchedCount, exportNHAX, exportOLS);
            vm.IsExportInNativeFormatsEnabled = exportNHAX;
            vm.IsExportInOtherFormatsEnabled = exportOLS;
            return vm;
        }
    }
}
