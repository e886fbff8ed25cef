// Stand-in for the Noah host assembly PatientManagerServer: a patient list read from the in-memory Noah database and
// handed to the patient list view page by page (the first page at once, the next ones as the view scrolls).
using System.Collections.Generic;
using System.Linq;
using BusinessSystemExternalControlsLibrary;

namespace PatientManagerServer
{
    public class PatientList
    {
        #region Fields

        private readonly List<Patient> _patients;
        private int _position;

        #endregion

        #region Constructor

        internal PatientList(List<Patient> patients, int bufferSize)
        {
            _patients = patients;
            LoadFromBuffer(bufferSize);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The patients moved out of the buffer by the last load.
        /// </summary>
        public List<Patient> patientsToAdd { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Moves the next count patients of the list into patientsToAdd (fewer, or none, at the end of the list).
        /// </summary>
        public void LoadFromBuffer(int count)
        {
            patientsToAdd = _patients.Skip(_position).Take(count).ToList();
            _position += patientsToAdd.Count;
        }

        #endregion
    }
}
