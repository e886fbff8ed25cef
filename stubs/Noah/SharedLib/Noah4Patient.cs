// Stand-in for the Noah host assembly NoahSystemCS_SharedLib: the patient records of the in-memory Noah database
// (Noah4Patient) and of an import file (Noah4PatientDirectory, PatientSectionClientInfo).
using System;
using System.Reflection;

namespace NoahSystemCS_SharedLib
{
    public class Noah4Patient
    {
        #region Fields

        private static readonly PropertyInfo[] _properties = typeof(Noah4Patient).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

        #endregion

        #region Properties

        public int ID { get; set; }
        public Guid PatientGUID { get; set; }
        public string PatientNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public short Gender { get; set; }
        public DateTime BirthDate { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string SSNumber { get; set; }
        public string Title { get; set; }
        public string Salutation { get; set; }
        public string Physician { get; set; }
        public short ActivePatient { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }
        public string EMail { get; set; }
        public string HomePhone { get; set; }
        public string MobilePhone { get; set; }
        public string WorkPhone { get; set; }
        public string Insurance1 { get; set; }
        public string Insurance2 { get; set; }
        public string Other1 { get; set; }
        public string Other2 { get; set; }
        public string Referral { get; set; }
        public int UserID { get; set; }
        public string BackEndSystemPatientId { get; set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Copies every Noah4Patient field of the source into this record; null texts become empty, as the database keeps them.
        /// </summary>
        internal void CopyFrom(Noah4Patient source)
        {
            foreach (PropertyInfo property in _properties)
            {
                object value = property.GetValue(source, null);
                if (value == null && property.PropertyType == typeof(string))
                    value = string.Empty;
                property.SetValue(this, value, null);
            }
        }

        /// <summary>
        /// A plain Noah4Patient copy (also of a Noah4PatientDirectory).
        /// </summary>
        internal Noah4Patient CopyPatient()
        {
            var copy = new Noah4Patient();
            copy.CopyFrom(this);
            return copy;
        }

        #endregion
    }

    public class Noah4PatientDirectory : Noah4Patient
    {
        #region Properties

        public NativeImportOptions ImportOption { get; set; }
        public int forcedid { get; set; }
        public bool ForceUseThisPatientNo { get; set; }

        #endregion
    }

    public class PatientSectionClientInfo
    {
        #region Properties

        public string PatientNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string BirthDay { get; set; }
        public int FileOffset { get; set; }

        #endregion
    }
}
