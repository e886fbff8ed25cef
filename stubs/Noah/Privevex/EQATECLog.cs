// Stand-in for the Noah host's usage logging (Privevex.Noah.EQATECLog): writes which features were used and which
// error codes were shown to the log4net log.
using log4net;

namespace Privevex.Noah.EQATECLog
{
    public enum DataCollectorFeatureLog
    {
        PM_CONFIGURATION,
        PatientAdvancedEditor,
        Noah4ImportNHAXFormat,
        Noah4ExportNHAXFormat,
        Noah4ImportNHAFormat,
        Noah4ExportNHAFormat,
        Noah4ImportCSVFormat,
        Noah4ExportCSVFormat,
        Noah4ImportXMLFormat,
        Noah4ExportXMLFormat
    }

    public static class EQATECLog
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(typeof(EQATECLog));

        #endregion

        #region Methods

        public static void NoahGUILog(DataCollectorFeatureLog feature, object data = null)
        {
            _log.InfoFormat("Feature used: {0} {1}", feature, data);
        }

        public static void Noah4ErrorLog(int id)
        {
            _log.InfoFormat("Error shown: {0}", id);
        }

        #endregion
    }
}
