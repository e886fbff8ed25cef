/*
 * Checks that the custom-data view model shows the current patient set on BusinessAPI, with the
 * first and last name joined by a space and the birth date in short date form.
 */
using System;
using Himsa.Noah.BusinessAPI;
using NoahSystemCS_SharedLib;
using PatientManagerControlsLibrary.ViewModel;
using Xunit;

namespace PatientManagerControlsLibrary.Tests
{
    public class ManuelWebExportCustomDataViewModelTests
    {
        [Fact]
        public void ShowsTheHostsCurrentPatient()
        {
            var birthDate = new DateTime(1950, 3, 4);
            var viewModel = ForCurrentPatient(new Noah4Patient() { PatientNo = "1001", FirstName = "Ann", LastName = "Lee", BirthDate = birthDate });

            Assert.Equal("1001", viewModel.PatientNo);
            Assert.Equal("Ann Lee", viewModel.PatientName);
            Assert.Equal(birthDate.ToShortDateString(), viewModel.DateOfBirth);
        }

        [Fact]
        public void LeavesOutAMissingBirthDateAndFirstName()
        {
            // With no first name the space separator stays, giving " Lee". DateTime.MinValue
            // counts as no birth date and yields an empty string rather than a formatted date.
            var viewModel = ForCurrentPatient(new Noah4Patient() { PatientNo = "1002", LastName = "Lee", BirthDate = DateTime.MinValue });

            Assert.Equal(" Lee", viewModel.PatientName);
            Assert.Equal("", viewModel.DateOfBirth);
        }

        private static ManuelWebExportCustomDataViewModel ForCurrentPatient(Noah4Patient patient)
        {
            var businessApi = new BusinessAPI();
            // The current patient is set before construction because the assertions read the
            // values straight after construction.
            businessApi.CurrentPatient = patient;
            return new ManuelWebExportCustomDataViewModel(businessApi);
        }
    }
}
