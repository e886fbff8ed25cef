// Stand-in for the host's CommonControlsLibrary: BindablePatientData is one patient waiting in the web-service-import
// queue (the patient, its actions, its back-end id and queue id) with a short readable description.
using System;
using System.Collections.Generic;
using System.Text;
using NoahSystemCS_SharedLib;

namespace CommonControlsLibrary.Model
{
    public class BindablePatientData
    {
        #region Fields

        private readonly Noah4WSIPatientActions _wsiPatient;

        #endregion

        #region Constructors

        public BindablePatientData(Noah4WSIPatientActions wsiPatient)
        {
            _wsiPatient = wsiPatient;
            PatientDescription = Describe(wsiPatient.Patient);
        }

        #endregion

        #region Properties

        public Noah4Patient Patient
        {
            get { return _wsiPatient.Patient; }
        }

        public List<Noah4Action> Noah4Actions
        {
            get { return _wsiPatient.Actions; }
        }

        public string Bespid
        {
            get { return _wsiPatient.Bespid; }
        }

        public int WsiID
        {
            get { return _wsiPatient.WsiID; }
        }

        public string PatientDescription { get; private set; }

        #endregion

        #region Methods

        private static string Describe(Noah4Patient patient)
        {
            var sb = new StringBuilder();
            sb.Append(Join(" ", patient.FirstName, patient.MiddleName, patient.LastName));

            if (patient.BirthDate != DateTime.MinValue)
            {
                sb.AppendLine();
                sb.Append("Birth date: " + patient.BirthDate.ToShortDateString());
            }

            if (!string.IsNullOrWhiteSpace(patient.PatientNo))
            {
                sb.AppendLine();
                sb.Append("Patient no.: " + patient.PatientNo);
            }

            string address = Join(", ", patient.Address1, Join(" ", patient.Zip, patient.City));
            if (address.Length > 0)
            {
                sb.AppendLine();
                sb.Append("Address: " + address);
            }

            return sb.ToString();
        }

        private static string Join(string separator, params string[] parts)
        {
            var filled = new List<string>();
            foreach (string part in parts)
            {
                if (!string.IsNullOrWhiteSpace(part))
                {
                    filled.Add(part.Trim());
                }
            }
            return string.Join(separator, filled);
        }

        #endregion
    }
}
