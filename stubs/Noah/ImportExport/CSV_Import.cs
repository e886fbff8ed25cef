// Stand-in for the Noah host's PatientManagerServer.ImportExport.CSV_Import: reads a CSV file of patients (RFC 4180;
// a header row of field names of PatientFields in any order, as CSV_Export writes) and imports its patients into the
// in-memory Noah database per ImportOption.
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
    public class CSV_Import : IDisposable
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(CSV_Import));

        private readonly string _fileName;
        private readonly PatientImporter _importer;

        #endregion

        #region Constructor

        public CSV_Import(string fileName, BusinessAPI businessApi, bool isAutomaticNumbering)
        {
            _fileName = fileName;
            _importer = new PatientImporter(businessApi, isAutomaticNumbering, null);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The file's patients (ImportOption OVERWRITE_NEW); InvalidDataException when it is not a CSV file of patients.
        /// </summary>
        public List<Noah4PatientDirectory> readCSV()
        {
            List<List<string>> rows = Parse(File.ReadAllText(_fileName, Encoding.UTF8));
            var patients = new List<Noah4PatientDirectory>();
            if (rows.Count == 0)
                return patients;

            List<string> columns = rows[0];
            string unknown = columns.FirstOrDefault(c => !PatientFields.IsField(c));
            if (unknown != null)
                throw Invalid(string.Format("the header names '{0}', which is not a patient field", unknown));

            for (int r = 1; r < rows.Count; r++)
            {
                if (rows[r].Count != columns.Count)
                    throw Invalid(string.Format("row {0} has {1} values, the header {2}", r + 1, rows[r].Count, columns.Count));

                var patient = new Noah4PatientDirectory();
                for (int i = 0; i < columns.Count; i++)
                    PatientFields.SetText(patient, columns[i], rows[r][i]);
                patients.Add(patient);
            }
            return patients;
        }

        public void ImportPatient(Noah4PatientDirectory patient)
        {
            try
            {
                _importer.ImportPatient(patient, null);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("CSV_Import.ImportPatient() {0}", ex);
                throw;
            }
        }

        /// <summary>
        /// flag: tell the host's modules that patients were imported; the import may go on after it.
        /// </summary>
        public void CSV_ImportFinalize(bool flag)
        {
            _importer.Finish();
        }

        public void Dispose()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The rows that hold a value: comma-separated values, quoted where needed ("" for a quote in a quoted value).
        /// </summary>
        private static List<List<string>> Parse(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var value = new StringBuilder();
            bool isQuoted = false;

            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (isQuoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        value.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        isQuoted = false;
                    else
                        value.Append(c);
                }
                else if (c == '"')
                    isQuoted = true;
                else if (c == ',' || c == '\r' || c == '\n')
                {
                    row.Add(value.ToString());
                    value.Clear();
                    if (c != ',')
                    {
                        if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                            i++;
                        if (row.Count > 1 || row[0].Length > 0)
                            rows.Add(row);
                        row = new List<string>();
                    }
                }
                else
                    value.Append(c);
            }
            return rows;
        }

        private InvalidDataException Invalid(string reason)
        {
            return new InvalidDataException(string.Format("The file '{0}' is not a CSV file of patients: {1}.", _fileName, reason));
        }

        #endregion
    }
}
