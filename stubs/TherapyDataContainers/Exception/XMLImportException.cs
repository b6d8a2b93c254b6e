// Stand-in for the outside therapy-data library's XMLImportException: a small working replacement written for this project.
namespace Zentevik.Obtedex.TherapyDataContainers.Exception
{
    /// <summary>An XML import failure with its error code.</summary>
    public class XMLImportException : System.Exception
    {
        private readonly ErrorCodes _errorCode;

        public XMLImportException(string message, ErrorCodes errorCode)
            : base(message)
        {
            this._errorCode = errorCode;
        }

        public ErrorCodes ErrorCode
        {
            get { return this._errorCode; }
        }

        /// <summary>Reasons an XML import fails.</summary>
        public enum ErrorCodes
        {
            NoError = 0,
            NONE,
            XMLStructureError,
            XMLVersionError,
            ImportFailed,
            DataBaseError,
            TherapyDeviceDataError,
            CANT_ASSIGN_DEVICE_RX_TO_PATIENT,
            DEVICE_HAS_MULTIPLE_RXS,
            DEVICE_IS_IN_ANOTHER_PATIENTS_DEVICE_LIST,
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
}
