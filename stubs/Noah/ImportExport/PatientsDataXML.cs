// Stand-in for the Noah host's PatientManagerServer.ImportExport.PatientsDataXML: writes patients of the in-memory Noah
// database to an XML file: <Patients> with one <Patient ID=".."> per patient holding one element per field of PatientFields.
using System;
using System.Text;
using System.Xml;
using Himsa.Noah.BusinessAPI;
using log4net;
using NoahSystemCS_SharedLib;

namespace PatientManagerServer.ImportExport
{
    public class PatientsDataXML : IDisposable
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(PatientsDataXML));

        private readonly BusinessAPI _businessApi;
        private XmlWriter _writer;

        #endregion

        #region Constructor

        public PatientsDataXML(string fileName, BusinessAPI businessApi)
        {
            _businessApi = businessApi;
            _writer = XmlWriter.Create(fileName, new XmlWriterSettings() { Indent = true, NewLineHandling = NewLineHandling.Entitize, Encoding = new UTF8Encoding(false) });
            _writer.WriteStartDocument();
            _writer.WriteStartElement("Patients");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the patient; false when there is no such patient.
        /// </summary>
        public bool ExportPatient(int patientId)
        {
            Noah4Patient patient = _businessApi.Database.GetPatient(patientId);
            if (patient == null)
                return false;

            try
            {
                _writer.WriteStartElement("Patient");
                _writer.WriteAttributeString("ID", XmlConvert.ToString(patient.ID));
                PatientFields.WriteXml(_writer, patient);
                _writer.WriteEndElement();
                return true;
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("PatientsDataXML.ExportPatient({0}) {1}", patientId, ex);
                throw;
            }
        }

        public void XML_Finalize()
        {
            _writer.WriteEndDocument();
            Dispose();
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
