// Stand-in for the Noah host assembly NoahSystemCS_SharedLib: the session, action, category, comment, picture,
// notification and web-service-import (WSI) records that the in-memory Noah database keeps and hands out.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NoahSystemCS_SharedLib
{
    public class Noah4Session
    {
        #region Properties

        public int ID { get; set; }
        public int PatientID { get; set; }
        public DateTime CreateDate { get; set; }

        #endregion

        #region Internal Methods

        internal Noah4Session Copy()
        {
            return (Noah4Session)MemberwiseClone();
        }

        #endregion
    }

    public class Noah4Action
    {
        #region Properties

        public int ID { get; set; }
        public int SessionID { get; set; }
        public int ModuleID { get; set; }
        public int DataTypeCode { get; set; }
        public int DataFmtStd { get; set; }
        public string Description { get; set; }
        public int UserID { get; set; }
        public string UserInitials { get; set; }
        public DateTime CreateDate { get; set; }
        public byte[] PublicBlob { get; set; }

        #endregion

        #region Internal Methods

        internal Noah4Action Copy()
        {
            var copy = (Noah4Action)MemberwiseClone();
            copy.PublicBlob = PublicBlob == null ? null : (byte[])PublicBlob.Clone();
            return copy;
        }

        #endregion
    }

    public class Noah4Category
    {
        #region Properties

        public int id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// "#RRGGBB"
        /// </summary>
        public string Color { get; set; }
        public int Order { get; set; }

        #endregion

        #region Internal Methods

        internal Noah4Category Copy()
        {
            return (Noah4Category)MemberwiseClone();
        }

        #endregion
    }

    public class Noah4CategoryReference
    {
        #region Properties

        public int PatientId { get; set; }
        public int CategoryId { get; set; }

        #endregion
    }

    public class Noah4PatientData
    {
        #region Properties

        public byte[] Data { get; set; }

        #endregion
    }

    public class SimpleTextComment
    {
        #region Properties

        public string Comments { get; set; }

        #endregion
    }

    public class Noah4Notification
    {
        #region Properties

        public Noah4NotificationTypeEnum NotificationType { get; set; }

        #endregion
    }

    public class Noah4UpdatePatientIdBackEndSystemPatientId
    {
        #region Properties

        public int PatientID { get; set; }
        public string BackEndSystemPatientID { get; set; }

        #endregion
    }

    /// <summary>
    /// One entry of the web-service-import queue: a patient sent by a back-end system, with its actions, waiting to be resolved.
    /// </summary>
    public class Noah4WSIPatientActions
    {
        #region Properties

        public int WsiID { get; set; }
        public string Bespid { get; set; }
        public Noah4Patient Patient { get; set; }
        public List<Noah4Action> Actions { get; set; }

        #endregion

        #region Internal Methods

        internal Noah4WSIPatientActions Copy()
        {
            return new Noah4WSIPatientActions()
            {
                WsiID = WsiID,
                Bespid = Bespid,
                Patient = Patient.CopyPatient(),
                Actions = Actions == null ? new List<Noah4Action>() : Actions.Select(a => a.Copy()).ToList()
            };
        }

        #endregion
    }
}
