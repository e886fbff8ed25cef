// Stand-in for the host's BusinessSystemExternalControlsLibrary: arguments of the patient manager's events (active patient, found patient IDs, removed patients). Touches no WPF type.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BusinessSystemExternalControlsLibrary
{
    public class PatientManagerEventArgs : EventArgs
    {
        #region Constructors

        public PatientManagerEventArgs()
        {
        }

        public PatientManagerEventArgs(Patient activePatient)
        {
            ActivePatient = activePatient;
        }

        public PatientManagerEventArgs(List<int> patientIDs)
        {
            PatientIDs = patientIDs;
        }

        #endregion

        #region Properties

        public Patient ActivePatient { get; set; }

        /// <summary>
        /// IDs found by a search; null when no search was performed.
        /// </summary>
        public List<int> PatientIDs { get; set; }

        public string Message { get; set; }

        public ObservableCollection<Patient> RemovedPatients { get; set; }

        #endregion
    }
}
