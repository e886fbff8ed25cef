// Stand-in for the Noah host's error texts (PRIVEVEX.Noah.CommonUtil.Text): a small table of the errors the patient
// manager shows, each with its code, scope (the caption after "Noah 4 - ") and message.
using System;
using System.Collections.Generic;

namespace PRIVEVEX.Noah.CommonUtil
{
    public static class Text
    {
        #region Fields

        private static readonly Dictionary<string, Tuple<int, string, string>> _errors = new Dictionary<string, Tuple<int, string, string>>()
        {
            { "tbExportPartialFailed", Tuple.Create(4101, "Patient Manager", "Some patients could not be exported:") },
            { "tbExportPartialFailedToMany", Tuple.Create(4102, "Patient Manager", "Many patients could not be exported. See the log for the details.") },
            { "tbExportException", Tuple.Create(4103, "Patient Manager", "The patients could not be exported. See the log for the details.") }
        };

        #endregion

        #region Methods

        /// <summary>
        /// The error's code, scope and message; errorLog is called with the code.
        /// </summary>
        public static void GetError(string key, out int code, out string scope, out string internalMessage, Action<int> errorLog)
        {
            Tuple<int, string, string> error = _errors[key];
            code = error.Item1;
            scope = error.Item2;
            internalMessage = error.Item3;
            errorLog(code);
        }

        #endregion
    }
}
