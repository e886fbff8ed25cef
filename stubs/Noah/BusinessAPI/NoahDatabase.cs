// Stand-in for the Noah host's database: one in-memory store of patients, sessions, actions, categories and their
// references, comments, pictures, users, the web-service-import (WSI) queue and patient locks.
// BusinessAPI.HandleNoahDataWrapper, PatientManagerServer.PatientManager, UserManager and the import/export classes
// all read and write it; every method is thread-safe, takes copies in and hands copies out.
using System;
using System.Collections.Generic;
using System.Linq;
using NoahSystemCS_SharedLib;
using UserManager;

namespace Himsa.Noah.BusinessAPI
{
    internal sealed class NoahDatabase
    {
        #region Fields

        private readonly object _sync = new object();

        private readonly Dictionary<int, Noah4Patient> _patients = new Dictionary<int, Noah4Patient>();
        private readonly Dictionary<int, long> _patientChanges = new Dictionary<int, long>();
        private readonly Dictionary<int, Noah4Session> _sessions = new Dictionary<int, Noah4Session>();
        private readonly Dictionary<int, Noah4Action> _actions = new Dictionary<int, Noah4Action>();
        private readonly List<Noah4Category> _categories = new List<Noah4Category>();
        private readonly List<Noah4CategoryReference> _categoryReferences = new List<Noah4CategoryReference>();
        private readonly Dictionary<int, byte[]> _comments = new Dictionary<int, byte[]>();
        private readonly Dictionary<int, byte[]> _pictures = new Dictionary<int, byte[]>();
        private readonly List<User> _users = new List<User>();
        private readonly List<Noah4WSIPatientActions> _wsiQueue = new List<Noah4WSIPatientActions>();
        private readonly Dictionary<int, int> _locks = new Dictionary<int, int>();

        private int _lastPatientId;
        private int _lastSessionId;
        private int _lastActionId;
        private int _lastUserId;
        private int _lastWsiId;
        private int _lastCommentNo;
        private long _changeCounter;

        #endregion

        #region Patients

        /// <summary>
        /// All patients, by ID.
        /// </summary>
        public Noah4Patient[] GetPatients()
        {
            lock (_sync)
            {
                return _patients.Values.OrderBy(p => p.ID).Select(p => p.CopyPatient()).ToArray();
            }
        }

        /// <summary>
        /// The patient with this ID, or null.
        /// </summary>
        public Noah4Patient GetPatient(int patientId)
        {
            lock (_sync)
            {
                Noah4Patient patient;
                return _patients.TryGetValue(patientId, out patient) ? patient.CopyPatient() : null;
            }
        }

        /// <summary>
        /// Inserts the patient when its ID is 0 or unknown (new ID; new GUID and CreateDate now when not given), otherwise
        /// overwrites the stored one (keeping its CreateDate when the given one is empty). Returns the ID.
        /// </summary>
        public int SavePatient(Noah4Patient patient)
        {
            lock (_sync)
            {
                Noah4Patient stored;
                if (_patients.TryGetValue(patient.ID, out stored))
                {
                    DateTime createDate = stored.CreateDate;
                    stored.CopyFrom(patient);
                    if (stored.CreateDate == DateTime.MinValue)
                        stored.CreateDate = createDate;
                }
                else
                {
                    stored = patient.CopyPatient();
                    stored.ID = ++_lastPatientId;
                    if (stored.PatientGUID == Guid.Empty)
                        stored.PatientGUID = Guid.NewGuid();
                    if (stored.CreateDate == DateTime.MinValue)
                        stored.CreateDate = DateTime.Now;
                    _patients.Add(stored.ID, stored);
                }

                _patientChanges[stored.ID] = ++_changeCounter;
                return stored.ID;
            }
        }

        /// <summary>
        /// Deletes the patient with its sessions, actions, comments, picture and category references.
        /// </summary>
        public void DeletePatient(int patientId)
        {
            lock (_sync)
            {
                _patients.Remove(patientId);
                _patientChanges.Remove(patientId);
                foreach (int sessionId in _sessions.Values.Where(s => s.PatientID == patientId).Select(s => s.ID).ToList())
                {
                    _sessions.Remove(sessionId);
                    foreach (int actionId in _actions.Values.Where(a => a.SessionID == sessionId).Select(a => a.ID).ToList())
                        _actions.Remove(actionId);
                }
                _comments.Remove(patientId);
                _pictures.Remove(patientId);
                _categoryReferences.RemoveAll(r => r.PatientId == patientId);
            }
        }

        /// <summary>
        /// Order of the last change: the higher, the more recently the patient was created or changed (0 if unknown).
        /// </summary>
        public long GetChangeStamp(int patientId)
        {
            lock (_sync)
            {
                long stamp;
                return _patientChanges.TryGetValue(patientId, out stamp) ? stamp : 0;
            }
        }

        /// <summary>
        /// ID of the (first) patient with this patient number, 0 if none or the number is empty.
        /// </summary>
        public int FindPatientIdByPatientNo(string patientNo)
        {
            if (string.IsNullOrEmpty(patientNo))
                return 0;

            lock (_sync)
            {
                return _patients.Values.Where(p => p.PatientNo == patientNo).Select(p => p.ID).DefaultIfEmpty(0).Min();
            }
        }

        /// <summary>
        /// ID of the patient linked to this back-end system patient ID, 0 if none or the ID is empty.
        /// </summary>
        public int FindPatientIdByBackEndSystemPatientId(string backEndSystemPatientId)
        {
            if (string.IsNullOrEmpty(backEndSystemPatientId))
                return 0;

            lock (_sync)
            {
                return _patients.Values.Where(p => p.BackEndSystemPatientId == backEndSystemPatientId).Select(p => p.ID).DefaultIfEmpty(0).Min();
            }
        }

        public void SetBackEndSystemPatientId(int patientId, string backEndSystemPatientId)
        {
            lock (_sync)
            {
                _patients[patientId].BackEndSystemPatientId = backEndSystemPatientId;
                _patientChanges[patientId] = ++_changeCounter;
            }
        }

        #endregion

        #region Sessions and Actions

        /// <summary>
        /// The patient's sessions, oldest first.
        /// </summary>
        public Noah4Session[] GetSessions(int patientId)
        {
            lock (_sync)
            {
                return _sessions.Values.Where(s => s.PatientID == patientId).OrderBy(s => s.CreateDate).ThenBy(s => s.ID)
                    .Select(s => s.Copy()).ToArray();
            }
        }

        /// <summary>
        /// Inserts a session of a patient under a new ID; returns the stored session.
        /// </summary>
        public Noah4Session SaveSession(Noah4Session session)
        {
            lock (_sync)
            {
                var stored = session.Copy();
                if (stored.CreateDate == DateTime.MinValue)
                    stored.CreateDate = DateTime.Now;
                stored.ID = ++_lastSessionId;
                _sessions.Add(stored.ID, stored);
                _patientChanges[stored.PatientID] = ++_changeCounter;
                return stored.Copy();
            }
        }

        /// <summary>
        /// The session's actions, in the order they were stored.
        /// </summary>
        public Noah4Action[] GetActions(int sessionId)
        {
            lock (_sync)
            {
                return _actions.Values.Where(a => a.SessionID == sessionId).OrderBy(a => a.ID).Select(a => a.Copy()).ToArray();
            }
        }

        /// <summary>
        /// Inserts an action of a session under a new ID; returns the stored action.
        /// </summary>
        public Noah4Action SaveAction(Noah4Action action)
        {
            lock (_sync)
            {
                var stored = action.Copy();
                if (stored.CreateDate == DateTime.MinValue)
                    stored.CreateDate = DateTime.Now;
                stored.ID = ++_lastActionId;
                _actions.Add(stored.ID, stored);
                _patientChanges[_sessions[stored.SessionID].PatientID] = ++_changeCounter;
                return stored.Copy();
            }
        }

        #endregion

        #region Comments and Pictures

        /// <summary>
        /// The patient's comment as stored, or null.
        /// </summary>
        public byte[] GetComment(int patientId)
        {
            lock (_sync)
            {
                byte[] data;
                return _comments.TryGetValue(patientId, out data) ? (byte[])data.Clone() : null;
            }
        }

        /// <summary>
        /// Stores the patient's comment; returns the number of this save.
        /// </summary>
        public int SaveComment(int patientId, byte[] data)
        {
            lock (_sync)
            {
                _comments[patientId] = (byte[])data.Clone();
                _patientChanges[patientId] = ++_changeCounter;
                return ++_lastCommentNo;
            }
        }

        /// <summary>
        /// The patient's picture as stored, or null.
        /// </summary>
        public byte[] GetPicture(int patientId)
        {
            lock (_sync)
            {
                byte[] data;
                return _pictures.TryGetValue(patientId, out data) ? (byte[])data.Clone() : null;
            }
        }

        public void SavePicture(int patientId, byte[] data)
        {
            lock (_sync)
            {
                _pictures[patientId] = (byte[])data.Clone();
                _patientChanges[patientId] = ++_changeCounter;
            }
        }

        #endregion

        #region Categories

        /// <summary>
        /// The defined categories, by Order.
        /// </summary>
        public Noah4Category[] GetCategories()
        {
            lock (_sync)
            {
                return _categories.OrderBy(c => c.Order).ThenBy(c => c.id).Select(c => c.Copy()).ToArray();
            }
        }

        public Noah4Category AddCategory(Noah4Category category)
        {
            lock (_sync)
            {
                var stored = category.Copy();
                stored.id = _categories.Count + 1;
                _categories.Add(stored);
                return stored.Copy();
            }
        }

        public Noah4CategoryReference[] GetCategoryReferences(int patientId)
        {
            lock (_sync)
            {
                return _categoryReferences.Where(r => r.PatientId == patientId)
                    .Select(r => new Noah4CategoryReference() { PatientId = r.PatientId, CategoryId = r.CategoryId }).ToArray();
            }
        }

        public void AddCategoryReference(int patientId, int categoryId)
        {
            lock (_sync)
            {
                _categoryReferences.Add(new Noah4CategoryReference() { PatientId = patientId, CategoryId = categoryId });
            }
        }

        public bool RemoveCategoryReference(int patientId, int categoryId)
        {
            lock (_sync)
            {
                return _categoryReferences.RemoveAll(r => r.PatientId == patientId && r.CategoryId == categoryId) > 0;
            }
        }

        #endregion

        #region Users

        /// <summary>
        /// Adds a user; returns it with its new UserID.
        /// </summary>
        public User AddUser(User user)
        {
            lock (_sync)
            {
                var stored = user.Copy();
                stored.UserID = ++_lastUserId;
                _users.Add(stored);
                return stored.Copy();
            }
        }

        public User GetUser(int userId)
        {
            lock (_sync)
            {
                return _users.First(u => u.UserID == userId).Copy();
            }
        }

        public User[] GetUsers()
        {
            lock (_sync)
            {
                return _users.Select(u => u.Copy()).ToArray();
            }
        }

        /// <summary>
        /// ID of the user with these initials (case-insensitive), 0 if none.
        /// </summary>
        public int FindUserIdByInitials(string initials)
        {
            lock (_sync)
            {
                var user = _users.FirstOrDefault(u => string.Equals(u.Initials, initials, StringComparison.OrdinalIgnoreCase));
                return user == null ? 0 : user.UserID;
            }
        }

        #endregion

        #region Web Service Import Queue

        /// <summary>
        /// Queues an entry with a new WsiID; the patient takes the entry's Bespid as its back-end system ID.
        /// </summary>
        public void AddWsiEntry(Noah4WSIPatientActions entry)
        {
            lock (_sync)
            {
                var stored = entry.Copy();
                stored.WsiID = ++_lastWsiId;
                stored.Patient.BackEndSystemPatientId = stored.Bespid;
                _wsiQueue.Add(stored);
            }
        }

        public List<Noah4WSIPatientActions> GetWsiEntries()
        {
            lock (_sync)
            {
                return _wsiQueue.Select(e => e.Copy()).ToList();
            }
        }

        public bool RemoveWsiEntry(int wsiId)
        {
            lock (_sync)
            {
                return _wsiQueue.RemoveAll(e => e.WsiID == wsiId) > 0;
            }
        }

        #endregion

        #region Locks

        /// <summary>
        /// Locks the patient for the user, true, when it is free or already the user's; otherwise false with the holder in lockedBy.
        /// </summary>
        public bool TryLockPatient(int patientId, int userId, out int lockedBy)
        {
            lock (_sync)
            {
                if (_locks.TryGetValue(patientId, out lockedBy) && lockedBy != userId)
                    return false;

                _locks[patientId] = userId;
                lockedBy = userId;
                return true;
            }
        }

        public void UnlockPatient(int patientId)
        {
            lock (_sync)
            {
                _locks.Remove(patientId);
            }
        }

        #endregion
    }
}
