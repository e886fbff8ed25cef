// Stand-in for the Noah host's PatientManagerServer.ImportExport.NHA_Writer: writes patients of the in-memory Noah
// database, with their sessions and actions, and its users to an NHA file of the stand-in layout of NhaLayout
// (header, patient sections, users, client info, root), which NHA_Import reads back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Himsa.Noah.BusinessAPI;
using log4net;
using NoahSystemCS_SharedLib;

namespace PatientManagerServer.ImportExport
{
    /// <summary>
    /// The root section of an NHA file: where its other sections are.
    /// </summary>
    public class RootSection
    {
        #region Properties

        public int UserOffset { get; set; }

        internal int PatientCount { get; set; }

        internal long ClientInfoOffset { get; set; }

        internal int CountryCode { get; set; }

        internal int LanguageCode { get; set; }

        #endregion
    }

    public class NHA_Writer : IDisposable
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(NHA_Writer));

        /// <summary>
        /// Written by NHA_Finalize; the caller sets UserOffset to what ExportUsers returned.
        /// </summary>
        public RootSection rootsection;

        private readonly BusinessAPI _businessApi;
        private BinaryWriter _writer;

        #endregion

        #region Constructor

        public NHA_Writer(string fileName, int countryCode, int languageCode, BusinessAPI businessApi)
        {
            if (businessApi == null)
                throw new ArgumentNullException("businessApi");

            _businessApi = businessApi;
            rootsection = new RootSection() { CountryCode = countryCode, LanguageCode = languageCode };
            _writer = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);
            NhaLayout.WriteHeader(_writer, countryCode, languageCode);
        }

        #endregion

        #region Properties

        private BinaryWriter Writer
        {
            get
            {
                if (_writer == null)
                    throw new ObjectDisposedException("NHA_Writer", "The NHA file is already finished.");
                return _writer;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// One empty client-info entry per patient to export, for the caller to fill.
        /// </summary>
        public PatientSectionClientInfo[] InitalizeNhaFile(int patientCount)
        {
            rootsection.PatientCount = patientCount;
            return Enumerable.Range(0, Math.Max(0, patientCount)).Select(i => new PatientSectionClientInfo()).ToArray();
        }

        /// <summary>
        /// Writes the patient's section and returns its offset; ArgumentException when there is no such patient.
        /// </summary>
        public long ExportPatient(int patientId)
        {
            PatientSection section = PatientSection.FromDatabase(_businessApi.Database, patientId);
            long offset = Writer.BaseStream.Position;
            NhaLayout.WritePatient(Writer, section);
            return offset;
        }

        /// <summary>
        /// Writes the users section; returns its offset.
        /// </summary>
        public long ExportUsers()
        {
            long offset = Writer.BaseStream.Position;
            NhaLayout.WriteUsers(Writer, _businessApi.Database.GetUsers());
            return offset;
        }

        /// <summary>
        /// Writes the client-info section: the entries whose patient section was written (FileOffset set).
        /// </summary>
        public void WriteClientInfo(PatientSectionClientInfo[] clientInfo)
        {
            rootsection.ClientInfoOffset = Writer.BaseStream.Position;
            NhaLayout.WriteClients(Writer, (clientInfo ?? new PatientSectionClientInfo[0]).Where(c => c != null && c.FileOffset >= NhaLayout.HeaderSize).ToList());
        }

        /// <summary>
        /// Writes the root section, points the header at it and closes the file.
        /// </summary>
        public void NHA_Finalize()
        {
            try
            {
                long rootOffset = Writer.BaseStream.Position;
                NhaLayout.WriteRoot(Writer, rootsection);
                Writer.BaseStream.Position = NhaLayout.RootOffsetPosition;
                Writer.Write(rootOffset);
                Dispose();
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("NHA_Writer.NHA_Finalize() {0}", ex);
                throw;
            }
        }

        public void Dispose()
        {
            if (_writer != null)
            {
                _writer.Dispose();
                _writer = null;
            }
        }

        #endregion
    }
}
