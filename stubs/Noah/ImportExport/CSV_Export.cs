// Stand-in for the Noah host's PatientManagerServer.ImportExport.CSV_Export: writes patients of the in-memory Noah
// database to a CSV file (RFC 4180: comma-separated, CRLF, quoted where needed, UTF-8), a header row of the field
// names of PatientFields, then one row per patient.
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
    public class CSV_Export : IDisposable
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(CSV_Export));

        private readonly BusinessAPI _businessApi;
        private StreamWriter _writer;

        #endregion

        #region Constructor

        public CSV_Export(BusinessAPI businessApi)
        {
            _businessApi = businessApi;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the file and writes the header row.
        /// </summary>
        public void CSV_Initialize(string fileName, bool append, bool writeHeader)
        {
            try
            {
                _writer = new StreamWriter(fileName, false, Encoding.UTF8);
                WriteRow(PatientFields.Names);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("CSV_Export.CSV_Initialize({0}) {1}", fileName, ex);
                throw;
            }
        }

        /// <summary>
        /// Writes the patient's row; ArgumentException when there is no such patient.
        /// </summary>
        public void ExportPatient(int patientId)
        {
            Noah4Patient patient = _businessApi.Database.GetPatient(patientId);
            if (patient == null)
                throw new ArgumentException("There is no patient with ID " + patientId, "patientId");

            WriteRow(PatientFields.Names.Select(n => PatientFields.GetText(patient, n)));
        }

        public void CSV_Finalize()
        {
            Close();
        }

        public void Dispose()
        {
            Close();
        }

        #endregion

        #region Private Methods

        private void WriteRow(IEnumerable<string> values)
        {
            _writer.Write(string.Join(",", values.Select(Quote)));
            _writer.Write("\r\n");
        }

        private static string Quote(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private void Close()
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
