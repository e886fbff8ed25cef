// Stand-in for the host's BusinessSystemExternalControlsLibrary: the patient record the patient list shows and the patient manager reads and writes. Touches no WPF type.
using System;

namespace BusinessSystemExternalControlsLibrary
{
    public class Patient
    {
        #region Properties

        public int ID { get; set; }
        public Guid PatientGUID { get; set; }
        public string PatientNo { get; set; }
        public DateTime CreateDate { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// 1 = active.
        /// </summary>
        public short ActivePatient { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        /// <summary>
        /// 1 = male, 2 = female, anything else = unknown.
        /// </summary>
        public short Gender { get; set; }
        /// <summary>
        /// DateTime.MinValue = no birth date.
        /// </summary>
        public DateTime BirthDate { get; set; }
        public string Salutation { get; set; }
        public string Title { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Province { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string HomeTelephone { get; set; }
        public string WorkTelephone { get; set; }
        public string MobileTelephone { get; set; }
        public string EMail { get; set; }
        public string SSNumber { get; set; }
        public string Physician { get; set; }
        public string Referral { get; set; }
        public string Insurance1 { get; set; }
        public string Insurance2 { get; set; }
        public string Other1 { get; set; }
        public string Other2 { get; set; }
        public int UserID { get; set; }

        #endregion
    }
}
