// Stand-in for the Noah host assembly NoahSystemCS_SharedLib: the command object that BusinessAPI.HandleNoahDataWrapper
// executes against the in-memory Noah database, and the enums the callers pass.
namespace NoahSystemCS_SharedLib
{
    public class Noah4SystemCommand
    {
        #region Properties

        public Noah4SystemCommandEnum Command { get; set; }
        public object Data { get; set; }
        public bool SkipSendEvent { get; set; }

        #endregion
    }

    public enum Noah4SystemCommandEnum
    {
        GET_ALL_CATEGORIES,
        GET_CATEGORIES_FOR_PATIENT,
        GET_PATIENT_ID_FROM_PATIENT_NO,
        PUT_CATEGORY_REFERENCE,
        PUT_CATEGORY_FOR_PATIENT,
        SELECTSessionByPatientID,
        SELECTActionBySession,
        SELECTUserIDByUserInitials,
        SELECTPatientIdByBackEndSystemPatientId,
        SELECTWSIPatientsToResolve,
        UPDATEInsertAction,
        UPDATEInsertSession,
        UPDATEInsertPatient,
        UPDATEPatientIdEntryA4WithBackEndSystemPatientIdEntryB,
        UPDATENoahIdWithWSI,
        SYS_READ_SESSIONS_BY_PATID,
        SYS_READ_ACTIONS_BY_SESID,
        SYS_READ_PATIENTID_BY_PATNO
    }

    public enum Noah4NotificationTypeEnum
    {
        PatientsChanged
    }

    /// <summary>
    /// What an import does with one patient: OVERWRITE_NEW adds it as a new patient, NEW_PATIENTID replaces the patient
    /// forcedid, NO_NEW_PATIENTID merges into the patient forcedid, SKIP leaves it out.
    /// </summary>
    public enum NativeImportOptions
    {
        OVERWRITE_NEW,
        NEW_PATIENTID,
        NO_NEW_PATIENTID,
        SKIP
    }

    public enum PatientDataTypesEnum
    {
        PIC
    }
}
