// Stand-in for the Noah host's PatientManagerServer.ImportExport.Nhax_Import: reads an NHAX file of the stand-in layout
// of NhaxLayout (as Nhax_Export writes it) and imports its users and its patients, with their sessions and actions,
// into the in-memory Noah database per ImportOption (PatientImporter).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Himsa.Noah.BusinessAPI;
using log4net;
using NoahSystemCS_SharedLib;
using UserManager;

namespace PatientManagerServer.ImportExport
{
    public class Nhax_Import : IDisposable
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(Nhax_Import));

        private readonly List<PatientSection> _sections;
        private readonly List<User> _users;
        private readonly PatientImporter _importer;

        #endregion

        #region Constructor

        /// <summary>
        /// Reads the whole file; InvalidDataException when it is not an NHAX file of this layout.
        /// </summary>
        public Nhax_Import(string fileName, BusinessAPI businessApi, bool isAutomaticNumbering)
        {
            try
            {
                using (var stream = new GZipStream(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read), CompressionMode.Decompress))
                    NhaxLayout.Read(XDocument.Load(stream), out _sections, out _users);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is XmlException || ex is FormatException || ex is OverflowException)
            {
                _log.ErrorFormat("Nhax_Import: {0} {1}", fileName, ex);
                throw new InvalidDataException(string.Format("The file '{0}' is not an NHAX file that can be imported: {1}.", fileName, ex.Message.TrimEnd('.')), ex);
            }
            _importer = new PatientImporter(businessApi, isAutomaticNumbering, _users);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The patients of the file (ImportOption OVERWRITE_NEW).
        /// </summary>
        public List<Noah4PatientDirectory> GetPatientDirectory()
        {
            return _sections.Select(s => s.Patient).ToList();
        }

        /// <summary>
        /// Adds the file's users whose initials no user of the database has.
        /// </summary>
        public void NHAx_ImportUserSection()
        {
            _importer.ImportUsers(_users);
        }

        /// <summary>
        /// Imports one patient of GetPatientDirectory, with its sessions and actions, as its ImportOption says.
        /// </summary>
        public void ImportPatient(Noah4PatientDirectory patient)
        {
            try
            {
                _importer.ImportPatient(patient, _sections.First(s => s.Patient == patient).Sessions);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Nhax_Import.ImportPatient() {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// flag: tell the host's modules that patients were imported.
        /// </summary>
        public void NHAx_ImportFinalize(bool flag)
        {
            _importer.Finish();
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
