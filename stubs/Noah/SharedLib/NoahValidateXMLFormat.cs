// Stand-in for the Noah host assembly NoahSystemCS_SharedLib: checks that an action's public data is well-formed XML.
using System.IO;
using System.Xml;

namespace NoahSystemCS_SharedLib
{
    public static class NoahValidateXMLFormat
    {
        #region Methods

        /// <summary>
        /// True when the blob is empty or parses as XML; otherwise false with the parser's message in xmlErrors.
        /// </summary>
        public static bool ValidateActionBlob(byte[] publicBlob, int dataTypeCode, int dataFmtStd, ref string xmlErrors)
        {
            if (publicBlob == null || publicBlob.Length == 0)
                return true;

            try
            {
                var settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore };
                using (var reader = XmlReader.Create(new MemoryStream(publicBlob), settings))
                {
                    while (reader.Read())
                    {
                    }
                }
                return true;
            }
            catch (XmlException ex)
            {
                xmlErrors = ex.Message;
                return false;
            }
        }

        #endregion
    }
}
