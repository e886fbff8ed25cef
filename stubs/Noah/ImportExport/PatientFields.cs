// Stand-in for the Noah host's PatientManagerServer.ImportExport: the patient fields that its CSV, XML, NHA and NHAX
// files carry, by name, with their text form (dates yyyy-MM-dd[THH:mm:ss], numbers and GUIDs invariant, empty for none).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using NoahSystemCS_SharedLib;

namespace PatientManagerServer.ImportExport
{
    internal static class PatientFields
    {
        #region Fields

        /// <summary>
        /// The exported fields, in file order (the database's own IDs, UserID and BackEndSystemPatientId stay out).
        /// </summary>
        public static readonly string[] Names =
        {
            "PatientNo", "FirstName", "MiddleName", "LastName", "Gender", "BirthDate", "Title", "Salutation",
            "Address1", "Address2", "Address3", "Zip", "City", "Province", "Country",
            "HomePhone", "WorkPhone", "MobilePhone", "EMail", "SSNumber", "Physician", "Referral",
            "Insurance1", "Insurance2", "Other1", "Other2", "ActivePatient", "PatientGUID", "CreateDate", "CreatedBy"
        };

        private static readonly string[] _dateFormats = { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" };

        private static readonly Dictionary<string, PropertyInfo> _properties = Names.ToDictionary(n => n, n => typeof(Noah4Patient).GetProperty(n));

        #endregion

        #region Methods

        public static bool IsField(string name)
        {
            return _properties.ContainsKey(name);
        }

        public static string GetText(Noah4Patient patient, string name)
        {
            object value = _properties[name].GetValue(patient, null);
            if (value is DateTime)
            {
                var date = (DateTime)value;
                if (date == DateTime.MinValue)
                    return string.Empty;
                return date.ToString(date.TimeOfDay == TimeSpan.Zero ? _dateFormats[0] : _dateFormats[1], CultureInfo.InvariantCulture);
            }
            if (value is Guid)
                return (Guid)value == Guid.Empty ? string.Empty : ((Guid)value).ToString("D");
            if (value is short)
                return ((short)value).ToString(CultureInfo.InvariantCulture);
            return (string)value ?? string.Empty;
        }

        /// <summary>
        /// Sets the field from its text as GetText writes it; FormatException when the text is not a value of the field.
        /// </summary>
        public static void SetText(Noah4Patient patient, string name, string text)
        {
            PropertyInfo property = _properties[name];
            if (property.PropertyType == typeof(string))
                property.SetValue(patient, text, null);
            else if (property.PropertyType == typeof(DateTime))
                property.SetValue(patient, text.Length == 0 ? DateTime.MinValue : DateTime.ParseExact(text, _dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None), null);
            else if (property.PropertyType == typeof(Guid))
                property.SetValue(patient, text.Length == 0 ? Guid.Empty : Guid.Parse(text), null);
            else
                property.SetValue(patient, text.Length == 0 ? (short)0 : short.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture), null);
        }

        /// <summary>
        /// Writes every field as a child element of the element that is open.
        /// </summary>
        public static void WriteXml(XmlWriter writer, Noah4Patient patient)
        {
            foreach (string name in Names)
                writer.WriteElementString(name, GetText(patient, name));
        }

        /// <summary>
        /// Sets the fields from the child elements of element that are named after one (other children are left alone).
        /// </summary>
        public static void ReadXml(XElement element, Noah4Patient patient)
        {
            foreach (XElement child in element.Elements().Where(c => IsField(c.Name.LocalName)))
                SetText(patient, child.Name.LocalName, child.Value);
        }

        #endregion
    }
}
