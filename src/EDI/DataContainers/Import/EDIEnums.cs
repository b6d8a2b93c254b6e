namespace Encore.EDI.DataContainers.Import
{
    /// <summary>
    /// Status of an entity job. The numeric order matters: a job only moves upward, except
    /// BAD_JSON_VERSION to PROCESSED and CANCELLED to ENTERED_QUEUE.
    /// </summary>
    public enum EDIJobStatus
    {
        CREATED_NEW = 0,
        ENTERED_QUEUE = 1,
        PROCESSED = 2,
        ImportComplianceIncomplete = 3,
        ImportComplianceError = 4,
        ImportComplianceComplete = 5,
        BAD_JSON_VERSION = 6,
        CANCELLED = 7
    }

    public enum EDIJobSetStatus
    {
        NEW,
        COMPLETED
    }

    public enum EDIJobSetDisplayStatus
    {
        NEW,
        NEW_TRASHABLE,
        COMPLETED,
        COMPLETED_WITH_ERRORS
    }

    /// <summary>
    /// Where a job set's data comes from: CSV sends compliance as export XML, JSON as serialized
    /// therapy downloads.
    /// </summary>
    public enum EDIDataSourceType
    {
        CSV,
        JSON
    }

    public enum EDIComplianceImportJobType
    {
        TherapyXML,
        TherapyDeviceData
    }
}
