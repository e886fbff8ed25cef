// Stand-in for the Noah host assembly Himsa.Noah.BusinessAPI: the host's business object. It owns the one in-memory Noah
// database, executes the Noah4SystemCommands of HandleNoahDataWrapper against it, holds the host's current patient and
// user, its settings, modules and manufacturers, patient locks and the notifications sent to the other modules.
using System;
using System.Collections.Generic;
using NoahSystemCS_SharedLib;

namespace Himsa.Noah.BusinessAPI
{
    public class BusinessAPI
    {
        #region Fields

        private readonly NoahDatabase _database = new NoahDatabase();

        #endregion

        #region Constructor

        public BusinessAPI()
        {
            Manufactures = new List<Manufacturer>();
            Modules = new List<Module>();
            ModuleAliases = new List<ModuleAlias>();
            RunningModules = new List<object>();
        }

        #endregion

        #region Properties

        internal NoahDatabase Database
        {
            get { return _database; }
        }

        public Noah4Patient CurrentPatient { get; set; }

        public UserManager.User CurrentUser { get; set; }

        public bool HIPAALogEnabled { get; set; }

        /// <summary>
        /// The host's setting: whether patients come in through the web-service import.
        /// </summary>
        public bool IsWSIEnabled { get; set; }

        public List<Manufacturer> Manufactures { get; private set; }

        public List<Module> Modules { get; private set; }

        public List<ModuleAlias> ModuleAliases { get; private set; }

        public List<object> RunningModules { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised for each notification sent, so that the host can pass it on to its modules.
        /// </summary>
        public event Action<Noah4Notification> NotificationSent;

        #endregion

        #region Host Set-up

        /// <summary>
        /// Adds a Noah user; returns it with its new UserID.
        /// </summary>
        public UserManager.User AddUser(UserManager.User user)
        {
            return _database.AddUser(user);
        }

        /// <summary>
        /// Defines a patient category; returns it with its new id.
        /// </summary>
        public Noah4Category AddCategory(Noah4Category category)
        {
            return _database.AddCategory(category);
        }

        /// <summary>
        /// Puts a patient sent by a back-end system in the web-service-import queue.
        /// </summary>
        public void AddWSIPatient(Noah4WSIPatientActions wsiPatient)
        {
            _database.AddWsiEntry(wsiPatient);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the Noah4SystemCommand in data against the database; data is replaced by the result.
        /// </summary>
        public void HandleNoahDataWrapper(ref object data)
        {
            var command = (Noah4SystemCommand)data;

            bool isWrite;
            data = Execute(command, out isWrite);

            if (isWrite && !command.SkipSendEvent)
                SendNotification(new Noah4Notification() { NotificationType = Noah4NotificationTypeEnum.PatientsChanged });
        }

        /// <summary>
        /// Locks the patient for the current user: true when it was free or already the current user's, otherwise false
        /// with the user holding it.
        /// </summary>
        public bool LockPatientIDForDelete(int patientId, out int lockedByUserId)
        {
            return _database.TryLockPatient(patientId, CurrentUser.UserID, out lockedByUserId);
        }

        public void UnlockPatientID(int patientId)
        {
            _database.UnlockPatient(patientId);
        }

        public void SendNotification(Noah4Notification notification)
        {
            var handler = NotificationSent;
            if (handler != null)
                handler(notification);
        }

        #endregion

        #region Private Methods

        private object Execute(Noah4SystemCommand command, out bool isWrite)
        {
            object data = command.Data;
            isWrite = false;

            switch (command.Command)
            {
                case Noah4SystemCommandEnum.GET_ALL_CATEGORIES:
                    return _database.GetCategories();

                case Noah4SystemCommandEnum.GET_CATEGORIES_FOR_PATIENT:
                    return _database.GetCategoryReferences(Convert.ToInt32(data));

                case Noah4SystemCommandEnum.GET_PATIENT_ID_FROM_PATIENT_NO:
                case Noah4SystemCommandEnum.SYS_READ_PATIENTID_BY_PATNO:
                    return _database.FindPatientIdByPatientNo(data as string);

                case Noah4SystemCommandEnum.PUT_CATEGORY_REFERENCE:
                    isWrite = true;
                    var oldReference = (Noah4CategoryReference)data;
                    return _database.RemoveCategoryReference(oldReference.PatientId, oldReference.CategoryId);

                case Noah4SystemCommandEnum.PUT_CATEGORY_FOR_PATIENT:
                    isWrite = true;
                    var newReference = (Noah4CategoryReference)data;
                    _database.AddCategoryReference(newReference.PatientId, newReference.CategoryId);
                    return null;

                case Noah4SystemCommandEnum.SELECTSessionByPatientID:
                case Noah4SystemCommandEnum.SYS_READ_SESSIONS_BY_PATID:
                    return _database.GetSessions(Convert.ToInt32(data));

                case Noah4SystemCommandEnum.SELECTActionBySession:
                case Noah4SystemCommandEnum.SYS_READ_ACTIONS_BY_SESID:
                    return _database.GetActions(Convert.ToInt32(data));

                case Noah4SystemCommandEnum.SELECTUserIDByUserInitials:
                    return _database.FindUserIdByInitials(data as string);

                case Noah4SystemCommandEnum.SELECTPatientIdByBackEndSystemPatientId:
                    return _database.FindPatientIdByBackEndSystemPatientId(data as string);

                case Noah4SystemCommandEnum.SELECTWSIPatientsToResolve:
                    return _database.GetWsiEntries();

                case Noah4SystemCommandEnum.UPDATEInsertPatient:
                    isWrite = true;
                    return _database.SavePatient((Noah4Patient)data);

                case Noah4SystemCommandEnum.UPDATEInsertSession:
                    isWrite = true;
                    return _database.SaveSession((Noah4Session)data);

                case Noah4SystemCommandEnum.UPDATEInsertAction:
                    isWrite = true;
                    return _database.SaveAction((Noah4Action)data);

                case Noah4SystemCommandEnum.UPDATEPatientIdEntryA4WithBackEndSystemPatientIdEntryB:
                    isWrite = true;
                    var link = (Noah4UpdatePatientIdBackEndSystemPatientId)data;
                    _database.SetBackEndSystemPatientId(link.PatientID, link.BackEndSystemPatientID);
                    return null;

                case Noah4SystemCommandEnum.UPDATENoahIdWithWSI:
                    isWrite = true;
                    return _database.RemoveWsiEntry(Convert.ToInt32(data));

                default:
                    throw new NotSupportedException("Noah4SystemCommand " + command.Command);
            }
        }

        #endregion
    }

    public class Manufacturer
    {
        #region Properties

        public int Code { get; set; }
        public string Name { get; set; }

        #endregion
    }

    public class Module
    {
        #region Properties

        public int ModuleID { get; set; }
        public string Name { get; set; }
        public Manufacturer Manufacturer { get; set; }

        #endregion
    }

    public class ModuleAlias
    {
        #region Properties

        public int ModuleID { get; set; }
        public int CanReplaceModuleID { get; set; }

        #endregion
    }
}
