// Stand-in for the Noah host assembly PatientManagerServer: a patient list read from the in-memory Noah database and
// handed to the patient list view page by page (the first page at once, the next ones as the view scrolls).
using System;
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
            _patients = patients ?? new List<Patient>();
            patientsToAdd = new List<Patient>();
            LoadFromBuffer(bufferSize > 0 ? bufferSize : _patients.Count);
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
            int take = Math.Max(0, Math.Min(count, _patients.Count - _position));
            patientsToAdd = _patients.Skip(_position).Take(take).ToList();
            _position += take;
        }

        #endregion
    }
}
