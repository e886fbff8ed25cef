using System.Collections.Generic;
using Himsa.Noah.BusinessAPI;
using NoahSystemCS_SharedLib;

namespace PatientManagerControlsLibrary.Implementation
{
    /// <summary>
    /// Reports whether patients are waiting to be resolved by sending a query through the business
    /// API.
    /// </summary>
    public class GPDPForWSI
    {
        #region Fields

        private readonly BusinessAPI _businessApi;

        #endregion

        #region Constructor

        public GPDPForWSI(BusinessAPI businessApi)
        {
            _businessApi = businessApi;
        }

        #endregion

        #region Properties

        public bool IsWSIEnabled
        {
            get { return _businessApi.IsWSIEnabled; }
        }

        /// <summary>
        /// Runs the query on every read.
        /// </summary>
        public bool IsResolveNeeded
        {
            get { return GetPatientToResolve().Count > 0; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The command object is passed by ref and the reply comes back in its place. Any reply
        /// other than the list yields an empty list.
        /// </summary>
        public List<Noah4WSIPatientActions> GetPatientToResolve()
        {
            object data = new Noah4SystemCommand() { Command = Noah4SystemCommandEnum.SELECTWSIPatientsToResolve };
            _businessApi.HandleNoahDataWrapper(ref data);
            return data as List<Noah4WSIPatientActions> ?? new List<Noah4WSIPatientActions>();
        }

        #endregion
    }
}
