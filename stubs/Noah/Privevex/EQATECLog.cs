// Stand-in for the Noah host's usage logging (Privevex.Noah.EQATECLog): records which features were used and which
// error codes were shown, in memory and in the log4net log.
using System.Collections.Generic;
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

        private static readonly List<DataCollectorFeatureLog> _features = new List<DataCollectorFeatureLog>();
        private static readonly List<int> _errors = new List<int>();

        #endregion

        #region Properties

        /// <summary>
        /// The features logged so far, oldest first.
        /// </summary>
        public static IList<DataCollectorFeatureLog> Features
        {
            get
            {
                lock (_features)
                {
                    return _features.ToArray();
                }
            }
        }

        /// <summary>
        /// The error codes logged so far, oldest first.
        /// </summary>
        public static IList<int> Errors
        {
            get
            {
                lock (_errors)
                {
                    return _errors.ToArray();
                }
            }
        }

        #endregion

        #region Methods

        public static void NoahGUILog(DataCollectorFeatureLog feature, object data = null)
        {
            lock (_features)
            {
                _features.Add(feature);
            }
            _log.InfoFormat("Feature used: {0} {1}", feature, data);
        }

        public static void Noah4ErrorLog(int id)
        {
            lock (_errors)
            {
                _errors.Add(id);
            }
            _log.InfoFormat("Error shown: {0}", id);
        }

        #endregion
    }
}
