// Stand-in for the Noah host's PatientManagerServer.ImportExport.NHA_Import: reads an NHA file of the stand-in layout
// of NhaLayout (as NHA_Writer writes it) and imports its users and its patients, with their sessions and actions, into
// the in-memory Noah database per ImportOption (PatientImporter).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Himsa.Noah.BusinessAPI;
using log4net;
using NoahSystemCS_SharedLib;
using UserManager;

namespace PatientManagerServer.ImportExport
{
    public class NHA_Import : IDisposable
    {
        #region Delegates

        public delegate void Progress(int current, int total);

        #endregion

        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(NHA_Import));

        /// <summary>
        /// Sessions and actions that could not be imported: none here, a patient that cannot be imported throws.
        /// </summary>
        public int importerrors;

        private readonly string _fileName;
        private readonly RootSection _root;
        private readonly List<User> _users;
        private readonly PatientImporter _importer;
        private readonly Dictionary<Noah4PatientDirectory, PatientSection> _sections = new Dictionary<Noah4PatientDirectory, PatientSection>();
        private readonly BinaryReader _reader;

        #endregion

        #region Constructor

        /// <summary>
        /// Opens the file and reads its root and users; InvalidDataException when it is not an NHA file of this layout.
        /// </summary>
        public NHA_Import(string fileName, BusinessAPI businessApi, bool isAutomaticNumbering)
        {
            _fileName = fileName;
            _reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read), Encoding.UTF8);
            _root = Read(() => NhaLayout.ReadHeaderAndRoot(_reader));
            _users = Read(() => NhaLayout.ReadUsers(_reader, _root.UserOffset));
            _importer = new PatientImporter(businessApi, isAutomaticNumbering, _users);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The client-info entries: number, names, birthday and section offset of each patient in the file.
        /// </summary>
        public PatientSectionClientInfo[] GetPatientInfo()
        {
            return Read(() => NhaLayout.ReadClients(_reader, _root.ClientInfoOffset)).ToArray();
        }

        /// <summary>
        /// The patients of the file (ImportOption OVERWRITE_NEW), read from their sections; progress after each.
        /// </summary>
        public List<Noah4PatientDirectory> GetNoah4PatientDirectory(int countryCode, int languageCode, Progress progress)
        {
            PatientSectionClientInfo[] clients = GetPatientInfo();
            var patients = new List<Noah4PatientDirectory>();
            for (int i = 0; i < clients.Length; i++)
            {
                PatientSection section = Read(() => NhaLayout.ReadPatient(_reader, clients[i].FileOffset));
                _sections[section.Patient] = section;
                patients.Add(section.Patient);
                progress(i + 1, clients.Length);
            }
            return patients;
        }

        /// <summary>
        /// Adds the file's users whose initials no user of the database has.
        /// </summary>
        public void NHA_ImportUserSection()
        {
            _importer.ImportUsers(_users);
        }

        /// <summary>
        /// Imports one patient of GetNoah4PatientDirectory, with its sessions and actions, as its ImportOption says.
        /// </summary>
        public void ImportPatient(Noah4PatientDirectory patient, int countryCode, int languageCode)
        {
            try
            {
                _importer.ImportPatient(patient, _sections[patient].Sessions);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("NHA_Import.ImportPatient() {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// flag: tell the host's modules that patients were imported.
        /// </summary>
        public void NHA_ImportFinalize(bool flag)
        {
            _importer.Finish();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }

        #endregion

        #region Private Methods

        private T Read<T>(Func<T> read)
        {
            try
            {
                return read();
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is FormatException || ex is ArgumentException)
            {
                _log.ErrorFormat("NHA_Import: {0} {1}", _fileName, ex);
                throw new InvalidDataException(string.Format("The file '{0}' is not an NHA file that can be imported: {1}.",
                    _fileName, ex is EndOfStreamException ? "it ends too early" : ex.Message.TrimEnd('.')), ex);
            }
        }

        #endregion
    }
}
