// Stand-in for the Noah host assembly PatientManagerServer: the patient service of the host. It reads and writes the
// in-memory Noah database behind BusinessAPI (the same one HandleNoahDataWrapper uses), converts its Noah4Patient
// records to and from BusinessSystemExternalControlsLibrary.Patient, and searches, sorts and pages them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BusinessSystemExternalControlsLibrary;
using Himsa.Noah.BusinessAPI;
using log4net;
using NoahSystemCS_SharedLib;

namespace PatientManagerServer
{
    public class PatientManager
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(PatientManager));

        private readonly BusinessAPI _businessApi;

        #endregion

        #region Delegates

        public delegate void Progress(int current, int total);

        #endregion

        #region Constructor

        public PatientManager(BusinessAPI businessApi)
        {
            _businessApi = businessApi;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The host's setting that it numbers new patients itself (else the user enters the patient numbers).
        /// </summary>
        public bool isAutomaticNumbering { get; set; }

        private NoahDatabase Database
        {
            get { return _businessApi.Database; }
        }

        #endregion

        #region Single Patient

        /// <summary>
        /// The patient with this ID, or null when there is none.
        /// </summary>
        public void GetPatient(int patientId, ref Patient patient)
        {
            Noah4Patient record = Database.GetPatient(patientId);
            patient = record == null ? null : ToPatient(record);
        }

        /// <summary>
        /// ID 0 (or unknown): inserts the patient (new ID, GUID and CreateDate; with automatic numbering a number made of its
        /// ID); otherwise updates it, keeping what Patient does not carry and, with automatic numbering, its number. The
        /// changed fields go to the HIPAA log when it is on. The patient comes back as stored.
        /// </summary>
        public void PutPatient(ref Patient patient, string changedFields)
        {
            Noah4Patient record = Database.GetPatient(patient.ID);
            bool isNew = record == null;
            string storedPatientNo = isNew ? string.Empty : record.PatientNo;
            record = record ?? new Noah4Patient();
            CopyToNoah4Patient(patient, record);
            if (isAutomaticNumbering && string.IsNullOrWhiteSpace(record.PatientNo))
                record.PatientNo = storedPatientNo;
            int id = Database.SavePatient(record);

            if (isNew && isAutomaticNumbering && string.IsNullOrWhiteSpace(record.PatientNo))
            {
                record = Database.GetPatient(id);
                record.PatientNo = id.ToString("D7");
                Database.SavePatient(record);
            }

            if (_businessApi.HIPAALogEnabled && !string.IsNullOrEmpty(changedFields))
                _log.InfoFormat("HIPAA: user {0} changed patient {1}: {2}", _businessApi.CurrentUser == null ? 0 : _businessApi.CurrentUser.UserID, id, changedFields);

            CopyToPatient(Database.GetPatient(id), patient);
        }

        /// <summary>
        /// Deletes the patient with its sessions, actions, comments, picture and category references.
        /// </summary>
        public void DeletePatient(Patient patient)
        {
            Database.DeletePatient(patient.ID);
        }

        /// <summary>
        /// The patient's comment as a SimpleTextComment (text stored as UTF-16 bytes); null when none.
        /// </summary>
        public void GetPatientComments(int patientId, int commentType, ref object comment)
        {
            byte[] data = Database.GetComment(patientId);
            comment = data == null ? null : new SimpleTextComment() { Comments = Encoding.Unicode.GetString(data) };
        }

        public void PutPatientComments(int patientId, int commentType, byte[] data, out int sessionNo)
        {
            sessionNo = Database.SaveComment(patientId, data);
        }

        /// <summary>
        /// The patient's picture, or null.
        /// </summary>
        public Noah4PatientData GetPatientData(int patientId, PatientDataTypesEnum dataType)
        {
            byte[] data = Database.GetPicture(patientId);
            return data == null ? null : new Noah4PatientData() { Data = data };
        }

        public void PutPatientData(int patientId, PatientDataTypesEnum dataType, byte[] data)
        {
            Database.SavePicture(patientId, data);
        }

        /// <summary>
        /// True when a patient has the same first name, last name (case-insensitive) and birth date.
        /// </summary>
        public bool CheckDuplicatePatient(string firstName, string lastName, DateTime birthDate)
        {
            return Database.GetPatients().Any(p =>
                SameText(p.FirstName, firstName) && SameText(p.LastName, lastName) && p.BirthDate.Date == birthDate.Date);
        }

        #endregion

        #region Patient Lists

        /// <summary>
        /// All patients as Noah4Patient records, by ID; progress (if given) is called after each one.
        /// </summary>
        public void GetAllNoah4Patients(out Noah4Patient[] patients, Progress progress)
        {
            patients = Database.GetPatients();
            if (progress != null)
            {
                for (int i = 0; i < patients.Length; i++)
                    progress(i + 1, patients.Length);
            }
        }

        /// <summary>
        /// All patients, by ID.
        /// </summary>
        public void GetPatients(out List<Patient> patients, object reserved)
        {
            patients = Database.GetPatients().Select(ToPatient).ToList();
        }

        /// <summary>
        /// The patients (only those in inIDs when given), sorted.
        /// </summary>
        public void GetPatientSorted(int startIndex, int maxCount, string columnsToDisplay, string sortInfo, out List<Patient> patients,
                                     bool sortByMostRecent, int categoryId, int[] inIDs)
        {
            patients = Query(columnsToDisplay, null, null, sortInfo, sortByMostRecent, inIDs);
        }

        /// <summary>
        /// The patients (only those in inIDs when given) that match searchValue in searchField or a displayed column, sorted.
        /// </summary>
        public void GetPatientBySearchField(string columnsToDisplay, string searchField, string searchValue, string sortInfo,
                                            out List<Patient> patients, bool sortByMostRecent, int categoryId, int[] inIDs)
        {
            patients = Query(columnsToDisplay, searchField, searchValue, sortInfo, sortByMostRecent, inIDs);
        }

        /// <summary>
        /// All patients, sorted, as a list whose first bufferSize patients are in patientsToAdd.
        /// </summary>
        public PatientList GetPatientList(int bufferSize, string columnsToDisplay, string sortInfo, bool sortByMostRecent, int categoryId)
        {
            return new PatientList(Query(columnsToDisplay, null, null, sortInfo, sortByMostRecent, null), bufferSize);
        }

        /// <summary>
        /// The number of all patients.
        /// </summary>
        public int GetPatientCountBySearchField(string searchField, string searchValue)
        {
            return Database.GetPatients().Length;
        }

        #endregion

        #region Conversion

        private static Patient ToPatient(Noah4Patient source)
        {
            var patient = new Patient();
            CopyToPatient(source, patient);
            return patient;
        }

        private static void CopyToPatient(Noah4Patient source, Patient target)
        {
            target.ID = source.ID;
            target.PatientGUID = source.PatientGUID;
            target.PatientNo = source.PatientNo;
            target.CreateDate = source.CreateDate;
            target.CreatedBy = source.CreatedBy;
            target.ActivePatient = source.ActivePatient;
            target.FirstName = source.FirstName;
            target.LastName = source.LastName;
            target.MiddleName = source.MiddleName;
            target.Gender = source.Gender;
            target.BirthDate = source.BirthDate;
            target.Salutation = source.Salutation;
            target.Title = source.Title;
            target.Address1 = source.Address1;
            target.Address2 = source.Address2;
            target.Address3 = source.Address3;
            target.Province = source.Province;
            target.ZipCode = source.Zip;
            target.City = source.City;
            target.Country = source.Country;
            target.HomeTelephone = source.HomePhone;
            target.WorkTelephone = source.WorkPhone;
            target.MobileTelephone = source.MobilePhone;
            target.EMail = source.EMail;
            target.SSNumber = source.SSNumber;
            target.Physician = source.Physician;
            target.Referral = source.Referral;
            target.Insurance1 = source.Insurance1;
            target.Insurance2 = source.Insurance2;
            target.Other1 = source.Other1;
            target.Other2 = source.Other2;
            target.UserID = source.UserID;
        }

        /// <summary>
        /// Copies the Patient's fields into the record; what Patient does not carry (BackEndSystemPatientId) stays.
        /// </summary>
        private static void CopyToNoah4Patient(Patient source, Noah4Patient target)
        {
            target.ID = source.ID;
            target.PatientGUID = source.PatientGUID;
            target.PatientNo = source.PatientNo;
            target.CreateDate = source.CreateDate;
            target.CreatedBy = source.CreatedBy;
            target.ActivePatient = source.ActivePatient;
            target.FirstName = source.FirstName;
            target.LastName = source.LastName;
            target.MiddleName = source.MiddleName;
            target.Gender = source.Gender;
            target.BirthDate = source.BirthDate;
            target.Salutation = source.Salutation;
            target.Title = source.Title;
            target.Address1 = source.Address1;
            target.Address2 = source.Address2;
            target.Address3 = source.Address3;
            target.Province = source.Province;
            target.Zip = source.ZipCode;
            target.City = source.City;
            target.Country = source.Country;
            target.HomePhone = source.HomeTelephone;
            target.WorkPhone = source.WorkTelephone;
            target.MobilePhone = source.MobileTelephone;
            target.EMail = source.EMail;
            target.SSNumber = source.SSNumber;
            target.Physician = source.Physician;
            target.Referral = source.Referral;
            target.Insurance1 = source.Insurance1;
            target.Insurance2 = source.Insurance2;
            target.Other1 = source.Other1;
            target.Other2 = source.Other2;
            target.UserID = source.UserID;
        }

        #endregion

        #region Searching and Sorting

        /// <summary>
        /// columnsToDisplay: Patient property names separated by commas ("ID,PatientNo,FirstName,..."); searchValue: terms
        /// separated by blanks, each of which must be found (case-insensitive, '%' matching any text) in searchField or a
        /// displayed text or date column; empty or "%" matches all. sortInfo: "Column [asc|desc]"; sortByMostRecent puts
        /// the most recently created or changed first; else by ID.
        /// </summary>
        private List<Patient> Query(string columnsToDisplay, string searchField, string searchValue, string sortInfo,
                                    bool sortByMostRecent, int[] inIDs)
        {
            IEnumerable<Noah4Patient> records = Database.GetPatients();

            if (inIDs != null)
            {
                var ids = new HashSet<int>(inIDs);
                records = records.Where(p => ids.Contains(p.ID));
            }

            List<Patient> patients = records.Select(ToPatient).ToList();

            List<Regex> terms = SearchTerms(searchValue);
            if (terms.Count > 0)
            {
                List<PropertyInfo> columns = SearchColumns(searchField, columnsToDisplay);
                patients = patients.Where(p => terms.All(t => columns.Any(c => t.IsMatch(ColumnText(c, p))))).ToList();
            }

            return Sort(patients, sortInfo, sortByMostRecent);
        }

        private static List<Regex> SearchTerms(string searchValue)
        {
            if (string.IsNullOrWhiteSpace(searchValue))
                return new List<Regex>();

            return searchValue.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Where(t => t.Trim('%').Length > 0)
                .Select(t => new Regex(Regex.Escape(t).Replace("%", ".*"), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
                .ToList();
        }

        private static List<PropertyInfo> SearchColumns(string searchField, string columnsToDisplay)
        {
            var names = new List<string>();
            if (!string.IsNullOrWhiteSpace(searchField))
                names.Add(searchField);
            names.AddRange(columnsToDisplay.Split(','));

            return names.Select(n => typeof(Patient).GetProperty(n))
                .Where(p => p.PropertyType == typeof(string) || p.PropertyType == typeof(DateTime))
                .Distinct()
                .ToList();
        }

        private static string ColumnText(PropertyInfo column, Patient patient)
        {
            object value = column.GetValue(patient, null);
            if (value is DateTime)
                return (DateTime)value == DateTime.MinValue ? string.Empty : ((DateTime)value).ToShortDateString();
            return value as string ?? string.Empty;
        }

        private List<Patient> Sort(List<Patient> patients, string sortInfo, bool sortByMostRecent)
        {
            IOrderedEnumerable<Patient> sorted;

            if (sortByMostRecent)
                sorted = patients.OrderByDescending(p => Database.GetChangeStamp(p.ID));
            else if (!string.IsNullOrWhiteSpace(sortInfo))
            {
                string[] words = sortInfo.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                PropertyInfo column = typeof(Patient).GetProperty(words[0]);
                Func<Patient, object> key = p => column.GetValue(p, null);
                sorted = words.Length > 1 && words[1] == "desc"
                    ? patients.OrderByDescending(key, ValueComparer.Instance)
                    : patients.OrderBy(key, ValueComparer.Instance);
            }
            else
                sorted = patients.OrderBy(p => p.ID);

            return sorted.ThenBy(p => p.ID).ToList();
        }

        private static bool SameText(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.CurrentCultureIgnoreCase);
        }

        private sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x is string || y is string)
                    return StringComparer.CurrentCultureIgnoreCase.Compare(x as string ?? string.Empty, y as string ?? string.Empty);
                return Comparer.Default.Compare(x, y);
            }
        }

        #endregion
    }
}
