/*
 * Stores therapy device downloads for mapped interactions and rebuilds the patient's summarized
 * data. InsertXMLTherapyDeviceData resolves the download's interaction through its EntityID
 * mapping and skips interactions that are already complete. It then converts and validates the XML
 * and hands the result to InsertEDITherapyDeviceData. That method writes the download row, one row
 * per session and then the summary update, and IsTimeout decides which database failures become
 * the insertTimeout flag. PublishTherapyDataReceived stands apart and only records an event row.
 */
using System;
using System.Text;
using System.Xml;
using Encore.DAL;
using Encore.DAL.Interface.BulkImport;
using Encore.DI;
using Encore.EDI.DataContainers;
using Encore.Exception;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Npgsql;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Main;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// Stores therapy device downloads and their sessions, then rebuilds the patient's summary.
    /// A database time-out sets insertTimeout instead of raising.
    /// </summary>
    public static class DataStore
    {
        /// <summary>
        /// Stores an export file's Download element for the interaction its EntityID maps to;
        /// false with nothing stored when it is unmapped or its data is not valid, true with
        /// nothing stored and deleteInteractionId left 0 when the interaction is already complete.
        /// </summary>
        public static bool InsertXMLTherapyDeviceData(int companyId, XmlDocument download, int patientId, ref int deleteInteractionId, ref string interactionEntityId, ref bool insertTimeout)
        {
            // The data access object is fetched by name from the DI container on each call.
            IBulkImportDataAccess bida = (IBulkImportDataAccess)DIContext.GetObject("BulkImportDataAccess");
            // The entity id is set before any check, so the caller receives it even when false is
            // returned.
            interactionEntityId = download.DocumentElement.GetAttribute("EntityID");
            // This returns 0 when no mapping exists, so any value up to 0 means the download is
            // unmapped.
            int interactionId = bida.GetImportEntityEncoreAnywhereID(companyId, EntityType.Interaction2_1Download, interactionEntityId);
            if (interactionId <= 0)
            {
                return false;
            }
            if (bida.IsImportComplianceInteractionComplete(companyId, interactionEntityId))
            {
                return true;
            }
            // This is set before conversion and validation, so an invalid download returns false
            // with the interaction id still filled in.
            deleteInteractionId = interactionId;

            // The same UTF-8 bytes are both parsed here and stored as the raw download data.
            byte[] data = Encoding.UTF8.GetBytes(download.OuterXml);
            PatientTherapyDeviceData ptd = TherapyDataConversion.ConvertByteArrayToPTD(data, StoredTherapyDataTypes.XmlDownload);
            TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(ptd);
            ValidationResults results = TherapyDataValidation.ValidateTherapyDeviceData(ptd);
            if (!results.IsValid)
            {
                return false;
            }

            DownloadInfo downloadInfo = new DownloadInfo(ptd);
            downloadInfo.InteractionId = interactionId;
            downloadInfo.PatientId = patientId;
            InsertEDITherapyDeviceData(companyId, downloadInfo, ref insertTimeout, data, StoredTherapyDataTypes.XmlDownload);
            // insertTimeout is only ever set to true here, never cleared, so a flag that was
            // already true also makes this return false.
            return !insertTimeout;
        }

        /// <summary>
        /// Stores the download's raw data, its device and its sessions, then rebuilds the
        /// patient's summary.
        /// </summary>
        public static void InsertEDITherapyDeviceData(int companyId, DownloadInfo downloadInfo, ref bool insertTimeout, byte[] therapyData, StoredTherapyDataTypes serializedType)
        {
            PatientTherapyDeviceData ptd = downloadInfo.PTD;
            try
            {
                // The new download id returned by RETURNING id links each session row below.
                int downloadId = Convert.ToInt32(SqlHelper.Scalar(
                    "INSERT INTO therapy_download (company_id, patient_id, interaction_id, serial_number, model_number, firmware_version, transport_source, data_type, data) " +
                    "VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9) RETURNING id",
                    companyId, downloadInfo.PatientId, downloadInfo.InteractionId, ptd.SerialNumber, ptd.ModelNumber, ptd.DeviceFirmwareVersion, ptd.TransportSource, serializedType, therapyData));
                foreach (TherapySession session in ptd.Sessions)
                {
                    // SpecifyKind relabels Start as UTC without shifting it, so a session stored
                    // as 22:00 with no kind stays 22:00.
                    SqlHelper.Execute("INSERT INTO therapy_session (download_id, patient_id, interaction_id, start_time, therapy_seconds, blower_seconds) VALUES ($1, $2, $3, $4, $5, $6)",
                        downloadId, downloadInfo.PatientId, downloadInfo.InteractionId, DateTime.SpecifyKind(session.Start, DateTimeKind.Utc), session.TherapySeconds, session.BlowerSeconds);
                }
                ((IBulkImportDataAccess)DIContext.GetObject("BulkImportDataAccess")).UpdateAllPatientSummarizedData(downloadInfo.PatientId);
            }
            catch (DataAccessException ex) when (IsTimeout(ex))
            {
                // Only time-outs are absorbed; any other exception propagates. Rows written before
                // the time-out are not removed by this method.
                insertTimeout = true;
            }
        }

        /// <summary>
        /// Records that therapy data of the interaction was received.
        /// </summary>
        public static void PublishTherapyDataReceived(int interactionId)
        {
            // The timestamp comes from the database clock.
            SqlHelper.Execute("INSERT INTO therapy_data_received_event (interaction_id, created_date) VALUES ($1, now())", interactionId);
        }

        /// <summary>
        /// Two shapes count as a time-out: an NpgsqlException that wraps a TimeoutException, or a
        /// server error with SQLSTATE query_canceled. Only the first inner exception of the
        /// DataAccessException is checked.
        /// </summary>
        private static bool IsTimeout(DataAccessException ex)
        {
            PostgresException postgresException = ex.InnerException as PostgresException;
            return ex.InnerException is NpgsqlException && ex.InnerException.InnerException is TimeoutException
                || (postgresException != null && postgresException.SqlState == PostgresErrorCodes.QueryCanceled);
        }
    }
}
