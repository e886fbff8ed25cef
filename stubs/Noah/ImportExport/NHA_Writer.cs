// Stand-in for the Noah host's PatientManagerServer.ImportExport.NHA_Writer: writes patients of the in-memory Noah
// database, with their sessions and actions, and its users to an NHA file of the stand-in layout of NhaLayout
// (header, patient sections, users, client info, root), which NHA_Import reads back.
using System;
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

        internal long ClientInfoOffset { get; set; }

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
            _businessApi = businessApi;
            rootsection = new RootSection();
            _writer = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8);
            NhaLayout.WriteHeader(_writer);
        }

        #endregion

        #region Methods

        /// <summary>
        /// One empty client-info entry per patient to export, for the caller to fill.
        /// </summary>
        public PatientSectionClientInfo[] InitalizeNhaFile(int patientCount)
        {
            return Enumerable.Range(0, patientCount).Select(i => new PatientSectionClientInfo()).ToArray();
        }

        /// <summary>
        /// Writes the patient's section and returns its offset; ArgumentException when there is no such patient.
        /// </summary>
        public long ExportPatient(int patientId)
        {
            PatientSection section = PatientSection.FromDatabase(_businessApi.Database, patientId);
            long offset = _writer.BaseStream.Position;
            NhaLayout.WritePatient(_writer, section);
            return offset;
        }

        /// <summary>
        /// Writes the users section; returns its offset.
        /// </summary>
        public long ExportUsers()
        {
            long offset = _writer.BaseStream.Position;
            NhaLayout.WriteUsers(_writer, _businessApi.Database.GetUsers());
            return offset;
        }

        /// <summary>
        /// Writes the client-info section: the entries whose patient section was written (FileOffset set).
        /// </summary>
        public void WriteClientInfo(PatientSectionClientInfo[] clientInfo)
        {
            rootsection.ClientInfoOffset = _writer.BaseStream.Position;
            NhaLayout.WriteClients(_writer, clientInfo.Where(c => c.FileOffset > 0).ToList());
        }

        /// <summary>
        /// Writes the root section, points the header at it and closes the file.
        /// </summary>
        public void NHA_Finalize()
        {
            try
            {
                long rootOffset = _writer.BaseStream.Position;
                NhaLayout.WriteRoot(_writer, rootsection);
                _writer.BaseStream.Position = NhaLayout.RootOffsetPosition;
                _writer.Write(rootOffset);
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
