namespace Encore.DataContainers
{
    /// <summary>
    /// Status of an import job, one for each import error code that an import can report.
    /// </summary>
    public enum ImportJobStatusCode
    {
        NO_IMPORT_ERROR,
        BILL_DATE_INVALID,
        CANT_ASSIGN_DEVICE_RX_TO_PATIENT,
        DEVICE_HAS_MULTIPLE_RXS,
        DEVICE_IN_ANOTHER_PATIENTS_DEVICE_LIST,
        DEVICE_NOT_FOUND_AND_NO_CREATION_INFO,
        HISTORY_REP_DUP_FAIL,
        LOAD_HIST_FAIL,
        NO_VALID_RX_FOUND_IN_DEVICE,
        PARSE_FAILURE,
        RXNOTTHERAPY_AND_NETWORKPATIENT_EXCEPTION,
        RX_INDEX_KEY_NULL,
        SEQ_TRANSACTION_FAIL,
        SP_MASK_NOT_SET,
        SUMMARY_CREATION_FAIL,
        SUMMARY_LOAD_FAILURE,
        UNEXPECTED_ENCOUNTER,
        UNSUPPORTED_XML_SCHEMA,
        DEVICE_HAS_MULTIPLE_PATIENTS,
        MASK_COUNT_EXCEEDED
    }
}
