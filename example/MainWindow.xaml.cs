/*
 * Sets up a sample patient list window: a business API with WSI enabled, a current user, two
 * categories, four saved patients and one queued WSI patient, then a list view model bound to the
 * control. Everything happens in the constructor in dependency order, since the patient manager
 * and view model both take the API instance. API notifications then cause the list to refresh on
 * the UI thread.
 */
using System;
using System.Windows;
using BusinessSystemExternalControlsLibrary;
using BusinessSystemExternalControlsLibrary.Model;
using CommonControlsLibrary.Implementation;
using CommonControlsLibrary.ViewModel;
using Himsa.Noah.BusinessAPI;
using NoahSystemCS_SharedLib;
using PatientManagerControlsLibrary.ViewModel;
using PatientManagerServer;

namespace PatientManagerExample
{
    public partial class MainWindow : Window
    {
        #region Constructor

        /// <summary>
        /// Does the host's part: the host with its user, patients and WSI queue, then the patient list on it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            var businessApi = new BusinessAPI() { IsWSIEnabled = true };
            // The user returned by AddUser, not the object passed in, becomes the current user.
            businessApi.CurrentUser = businessApi.AddUser(new UserManager.User() { UserName = "Example User", Initials = "EU" });
            businessApi.AddCategory(new Noah4Category() { Name = "Tinnitus", Color = "#FFCC00", Order = 1 });
            businessApi.AddCategory(new Noah4Category() { Name = "Children", Color = "#3399FF", Order = 2 });

            var patientManager = new PatientManager(businessApi);
            PutPatient(patientManager, "1001", "Anna", "Berg", 2, new DateTime(1948, 3, 12));
            PutPatient(patientManager, "1002", "Jens", "Holm", 1, new DateTime(1955, 11, 2));
            PutPatient(patientManager, "1003", "Maria", "Lund", 2, new DateTime(1962, 7, 25));
            PutPatient(patientManager, "1004", "Peter", "Nielsen", 1, new DateTime(1939, 1, 30));

            // This patient goes to the API's WSI queue rather than through the patient manager,
            // and it is keyed by Bespid instead of a patient number.
            businessApi.AddWSIPatient(new Noah4WSIPatientActions()
            {
                Bespid = "BS-2001",
                Patient = new Noah4Patient() { FirstName = "Karen", LastName = "Dahl", Gender = 2, BirthDate = new DateTime(1951, 5, 8), ActivePatient = 1 }
            });

            var viewModel = new PatientListControlViewModel(businessApi, new PatientListFieldsSetupConfiguration(businessApi))
            {
                View = new ViewProperties() { IsShowAllPatientsChecked = true },
                NoahUserRights = new BindableUserRights() { ImpExpNativeNoahFormat = true, ImpExpOtherFormat = true },
                StyleProperties = new PatientManagerStyleProperties(),
                AdvancedSearchControlViewModel = new AdvancedSearchControlViewModel(businessApi),
                _Window = this
            };
            // Init runs after the initializer so the view model's properties are already set when
            // it receives the patient manager.
            viewModel.Init(patientManager);
            // BeginInvoke queues the refresh on this window's dispatcher without blocking whoever
            // raised the notification, and the notification argument itself is ignored.
            businessApi.NotificationSent += notification => Dispatcher.BeginInvoke(new Action(viewModel.OnRefreshPatientList));

            patientListControl.DataContext = viewModel;
        }

        #endregion

        #region Private Methods

        private static void PutPatient(PatientManager patientManager, string patientNo, string firstName, string lastName, short gender, DateTime birthDate)
        {
            var patient = new Patient()
            {
                PatientNo = patientNo,
                FirstName = firstName,
                LastName = lastName,
                Gender = gender,
                BirthDate = birthDate,
                ActivePatient = 1
            };
            // The patient is passed by ref, so PutPatient may reassign the local, which is
            // discarded afterwards.
            patientManager.PutPatient(ref patient, "");
        }

        #endregion
    }
}
