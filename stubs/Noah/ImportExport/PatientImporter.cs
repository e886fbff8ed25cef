// Stand-in for the Noah host's PatientManagerServer.ImportExport: what its CSV, NHA and NHAX importers share, putting
// one imported patient (and its sessions and actions) into the in-memory Noah database as its ImportOption says:
// OVERWRITE_NEW adds it as a new patient; NEW_PATIENTID replaces the patient forcedid (deleted with everything it held)
// by it under a new ID; NO_NEW_PATIENTID merges it into the patient forcedid (which keeps its data and gains the
// sessions and actions it lacks). Users are matched by their initials.
using System;
using System.Collections.Generic;
using System.Linq;
using Himsa.Noah.BusinessAPI;
using NoahSystemCS_SharedLib;
using UserManager;

namespace PatientManagerServer.ImportExport
{
    internal sealed class PatientImporter
    {
        #region Fields

        private readonly BusinessAPI _businessApi;
        private readonly bool _isAutomaticNumbering;
        private readonly Dictionary<int, string> _fileUserInitials = new Dictionary<int, string>();
        private bool _isChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// fileUsers: the users of the import file (null: none), whose IDs the file's patients and actions carry.
        /// </summary>
        public PatientImporter(BusinessAPI businessApi, bool isAutomaticNumbering, IEnumerable<User> fileUsers)
        {
            _businessApi = businessApi;
            _isAutomaticNumbering = isAutomaticNumbering;
            foreach (User user in fileUsers ?? Enumerable.Empty<User>())
                _fileUserInitials[user.UserID] = user.Initials;
        }

        #endregion

        #region Properties

        private NoahDatabase Database
        {
            get { return _businessApi.Database; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the users whose initials no user of the database has.
        /// </summary>
        public void ImportUsers(IEnumerable<User> users)
        {
            foreach (User user in users)
            {
                if (Database.FindUserIdByInitials(user.Initials) == 0)
                    Database.AddUser(user);
            }
        }

        /// <summary>
        /// Imports the patient as its ImportOption (not SKIP) says.
        /// </summary>
        public void ImportPatient(Noah4PatientDirectory patient, IEnumerable<SessionSection> sessions)
        {
            int patientId;
            switch (patient.ImportOption)
            {
                case NativeImportOptions.NO_NEW_PATIENTID:
                    patientId = Merge(patient);
                    break;
                case NativeImportOptions.NEW_PATIENTID:
                    Noah4Patient replaced = Database.GetPatient(patient.forcedid);
                    Database.DeletePatient(replaced.ID);
                    patientId = AddNew(patient, replaced);
                    break;
                default:
                    patientId = AddNew(patient, null);
                    break;
            }

            _isChanged = true;
            if (sessions != null)
                AddSessions(patientId, sessions, patient.ImportOption == NativeImportOptions.NO_NEW_PATIENTID);
        }

        /// <summary>
        /// Tells the host's modules (notification PatientsChanged) when patients were imported since the last call.
        /// </summary>
        public void Finish()
        {
            if (_isChanged)
            {
                _businessApi.SendNotification(new Noah4Notification() { NotificationType = Noah4NotificationTypeEnum.PatientsChanged });
                _isChanged = false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds the patient under a new ID. Its number stays when forced, or when numbering is manual and it is empty or
        /// free; otherwise it takes the replaced patient's number or, failing that, one made of its new ID.
        /// </summary>
        private int AddNew(Noah4PatientDirectory patient, Noah4Patient replaced)
        {
            Noah4Patient record = patient.CopyPatient();
            record.ID = 0;
            record.UserID = Database.FindUserIdByInitials(FileUserInitials(patient.UserID));
            if (record.PatientGUID != Guid.Empty && Database.GetPatients().Any(p => p.PatientGUID == record.PatientGUID))
                record.PatientGUID = Guid.Empty;
            if (record.PatientGUID == Guid.Empty && replaced != null)
                record.PatientGUID = replaced.PatientGUID;

            bool hasNumber = !string.IsNullOrWhiteSpace(record.PatientNo);
            bool keepNumber = patient.ForceUseThisPatientNo
                || (!_isAutomaticNumbering && (!hasNumber || Database.FindPatientIdByPatientNo(record.PatientNo) == 0));
            if (!keepNumber)
                record.PatientNo = replaced == null ? string.Empty : replaced.PatientNo;

            record.ID = Database.SavePatient(record);
            if (!keepNumber && string.IsNullOrWhiteSpace(record.PatientNo))
            {
                record.PatientNo = FreePatientNo(record.ID);
                record.PatientGUID = Database.GetPatient(record.ID).PatientGUID;
                Database.SavePatient(record);
            }
            return record.ID;
        }

        /// <summary>
        /// The stored patient keeps its data; only a patient number the user entered replaces its number.
        /// </summary>
        private int Merge(Noah4PatientDirectory patient)
        {
            Noah4Patient existing = Database.GetPatient(patient.forcedid);
            if (patient.ForceUseThisPatientNo)
                existing.PatientNo = patient.PatientNo;
            return Database.SavePatient(existing);
        }

        /// <summary>
        /// Adds the sessions and their actions; when merging, a session created at the same time as a stored one goes
        /// into that one, and an action that the stored session already holds is left out.
        /// </summary>
        private void AddSessions(int patientId, IEnumerable<SessionSection> sessions, bool merge)
        {
            Noah4Session[] stored = merge ? Database.GetSessions(patientId) : new Noah4Session[0];
            foreach (SessionSection section in sessions)
            {
                Noah4Session session = stored.FirstOrDefault(s => s.CreateDate == section.CreateDate)
                    ?? Database.SaveSession(new Noah4Session() { PatientID = patientId, CreateDate = section.CreateDate });

                Noah4Action[] present = Database.GetActions(session.ID);
                foreach (Noah4Action action in section.Actions.Where(a => !present.Any(p => IsSameAction(p, a))))
                {
                    Noah4Action copy = action.Copy();
                    copy.SessionID = session.ID;
                    copy.UserInitials = string.IsNullOrWhiteSpace(action.UserInitials) ? FileUserInitials(action.UserID) : action.UserInitials;
                    copy.UserID = Database.FindUserIdByInitials(copy.UserInitials);
                    Database.SaveAction(copy);
                }
            }
        }

        private static bool IsSameAction(Noah4Action a, Noah4Action b)
        {
            return a.CreateDate == b.CreateDate && a.ModuleID == b.ModuleID && a.DataTypeCode == b.DataTypeCode && a.DataFmtStd == b.DataFmtStd
                && (a.Description ?? string.Empty) == (b.Description ?? string.Empty)
                && (a.PublicBlob ?? new byte[0]).SequenceEqual(b.PublicBlob ?? new byte[0]);
        }

        private string FileUserInitials(int fileUserId)
        {
            string initials;
            return _fileUserInitials.TryGetValue(fileUserId, out initials) ? initials : string.Empty;
        }

        /// <summary>
        /// The patient's ID as a seven-digit number, with a suffix when another patient holds that number.
        /// </summary>
        private string FreePatientNo(int patientId)
        {
            string baseNumber = patientId.ToString("D7");
            string number = baseNumber;
            int holderId;
            for (int i = 1; (holderId = Database.FindPatientIdByPatientNo(number)) != 0 && holderId != patientId; i++)
                number = baseNumber + "-" + i;
            return number;
        }

        #endregion
    }
}
