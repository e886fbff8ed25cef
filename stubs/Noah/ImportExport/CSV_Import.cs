// Stand-in for the Noah host's PatientManagerServer.ImportExport.CSV_Import: reads a CSV file of patients (RFC 4180;
// a header row of field names of PatientFields in any order, as CSV_Export writes or as written by hand; commas or,
// when the header has none, semicolons) and imports its patients into the in-memory Noah database per ImportOption.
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
        /// The file's patients (ImportOption OVERWRITE_NEW); InvalidDataException naming the line when it is not a CSV file of patients.
        /// </summary>
        public List<Noah4PatientDirectory> readCSV()
        {
            string text = File.ReadAllText(_fileName, Encoding.UTF8);
            string[] lines = text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            int headerIndex = Array.FindIndex(lines, l => l.Trim().Length > 0);
            if (headerIndex < 0)
                throw Invalid(1, "it is empty");

            string header = lines[headerIndex];
            char delimiter = header.IndexOf(',') < 0 && header.IndexOf(';') >= 0 ? ';' : ',';
            List<string> columns = Columns(header, delimiter, headerIndex + 1);

            List<KeyValuePair<int, List<string>>> rows = Parse(text, delimiter)
                .Where(r => r.Value.Count > 1 || r.Value[0].Trim().Length > 0)
                .ToList();

            var patients = new List<Noah4PatientDirectory>();
            foreach (KeyValuePair<int, List<string>> row in rows.Skip(1))
            {
                if (row.Value.Count != columns.Count)
                    throw Invalid(row.Key, string.Format("it has {0} values, the header {1}", row.Value.Count, columns.Count));

                var patient = new Noah4PatientDirectory();
                try
                {
                    for (int i = 0; i < columns.Count; i++)
                        PatientFields.SetText(patient, columns[i], row.Value[i]);
                }
                catch (FormatException ex)
                {
                    throw Invalid(row.Key, ex.Message);
                }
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
            _importer.Finish(flag);
        }

        public void Dispose()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The fields named by the header row; InvalidDataException when it is not a header of patient fields.
        /// </summary>
        private List<string> Columns(string header, char delimiter, int line)
        {
            List<string> cells;
            try
            {
                cells = Parse(header, delimiter)[0].Value;
            }
            catch (InvalidDataException)
            {
                cells = new List<string>() { header };
            }

            var columns = new List<string>();
            foreach (string cell in cells)
            {
                string name = PatientFields.Find(cell);
                if (name == null)
                {
                    if (cell.Length > 40 || cell.Any(c => char.IsControl(c) || c == '\uFFFD'))
                        throw Invalid(line, "it does not start with a header row of patient field names");
                    throw Invalid(line, string.Format("the header names '{0}', which is not a patient field", cell));
                }
                if (columns.Contains(name))
                    throw Invalid(line, string.Format("the header names {0} twice", name));
                columns.Add(name);
            }
            if (!columns.Contains("FirstName") && !columns.Contains("LastName"))
                throw Invalid(line, "the header names neither FirstName nor LastName");
            return columns;
        }

        /// <summary>
        /// The rows with the line each starts on.
        /// </summary>
        private List<KeyValuePair<int, List<string>>> Parse(string text, char delimiter)
        {
            var rows = new List<KeyValuePair<int, List<string>>>();
            var row = new List<string>();
            var value = new StringBuilder();
            int line = 1;
            int rowLine = 1;
            bool isQuoted = false;
            bool wasQuoted = false;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (isQuoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        value.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        isQuoted = false;
                        wasQuoted = true;
                    }
                    else
                    {
                        if (c == '\n')
                            line++;
                        value.Append(c);
                    }
                }
                else if (c == delimiter || c == '\r' || c == '\n')
                {
                    row.Add(value.ToString());
                    value.Clear();
                    wasQuoted = false;
                    if (c != delimiter)
                    {
                        if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                            i++;
                        rows.Add(new KeyValuePair<int, List<string>>(rowLine, row));
                        row = new List<string>();
                        rowLine = ++line;
                    }
                }
                else if (wasQuoted)
                {
                    throw Invalid(line, "a quoted value is followed by other text");
                }
                else if (c == '"')
                {
                    if (value.Length > 0)
                        throw Invalid(line, "a value holds a quote without being quoted");
                    isQuoted = true;
                }
                else
                {
                    value.Append(c);
                }
            }

            if (isQuoted)
                throw Invalid(rowLine, "a quoted value is not closed");
            if (value.Length > 0 || row.Count > 0 || wasQuoted)
            {
                row.Add(value.ToString());
                rows.Add(new KeyValuePair<int, List<string>>(rowLine, row));
            }
            return rows;
        }

        private InvalidDataException Invalid(int line, string reason)
        {
            return new InvalidDataException(string.Format("The file '{0}' is not a CSV file of patients: line {1}: {2}.", _fileName, line, reason));
        }

        #endregion
    }
}
