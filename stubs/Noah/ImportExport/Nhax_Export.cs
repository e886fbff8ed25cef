// Stand-in for the Noah host's PatientManagerServer.ImportExport.Nhax_Export: writes patients of the in-memory Noah
// database, with their sessions and actions, and its users to an NHAX file of the stand-in layout of NhaxLayout
// (GZip-compressed XML), which Nhax_Import reads back.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using Himsa.Noah.BusinessAPI;
using log4net;

namespace PatientManagerServer.ImportExport
{
    public class Nhax_Export : IDisposable
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(Nhax_Export));

        private readonly BusinessAPI _businessApi;
        private XmlWriter _writer;

        #endregion

        #region Constructor

        public Nhax_Export(string fileName, BusinessAPI businessApi)
        {
            _businessApi = businessApi;
            var stream = new GZipStream(new FileStream(fileName, FileMode.Create, FileAccess.Write), CompressionMode.Compress);
            _writer = XmlWriter.Create(stream, new XmlWriterSettings() { Indent = true, NewLineHandling = NewLineHandling.Entitize, Encoding = new UTF8Encoding(false), CloseOutput = true });
            _writer.WriteStartDocument();
            _writer.WriteStartElement(NhaxLayout.RootElement);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the patient with its sessions and actions; ArgumentException when there is no such patient.
        /// </summary>
        public void ExportPatient(int patientId)
        {
            PatientSection section = PatientSection.FromDatabase(_businessApi.Database, patientId);
            NhaxLayout.WritePatient(_writer, section);
        }

        public void ExportUsers()
        {
            NhaxLayout.WriteUsers(_writer, _businessApi.Database.GetUsers());
        }

        /// <summary>
        /// Ends the package and closes the file.
        /// </summary>
        public void NHA_Finalize()
        {
            try
            {
                _writer.WriteEndDocument();
                Dispose();
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Nhax_Export.NHA_Finalize() {0}", ex);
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
