using System;
using System.Collections.Generic;
using Compression;
using Encore.EDI.DataContainers.Import;

namespace Encore.DAL
{
    public partial class BulkImportDataAccess
    {
        #region Queues

        /// <summary>
        /// Sets the entity job's priority (1 high, 0 normal), refreshing the job and its set.
        /// </summary>
        public void SetEDIEntityJobPriority(int ediEntityJobId, int priority)
        {
            SqlHelper.Execute("WITH j AS (UPDATE edi_entity_job SET priority = $2, last_updated_date = now() WHERE id = $1 RETURNING job_set_id) " +
                "UPDATE edi_job_set SET last_updated_date = now() WHERE id IN (SELECT job_set_id FROM j)", ediEntityJobId, priority);
        }

        /// <summary>
        /// Queued priority-1 compliance import jobs in the set of the given entity job.
        /// </summary>
        public int GetEDIHighPriorityJobCountForJobSet(int ediEntityJobId)
        {
            return Convert.ToInt32(SqlHelper.Scalar("SELECT count(*) FROM edi_compliance_import_queue q JOIN edi_entity_job j ON j.id = q.entity_job_id " +
                "WHERE j.priority = 1 AND j.job_set_id = (SELECT job_set_id FROM edi_entity_job WHERE id = $1)", ediEntityJobId));
        }

        /// <summary>
        /// Queues the entity job's compliance data, replacing a row already queued for it.
        /// </summary>
        public void InsertEDIComplianceImportJob(int ediEntityJobId, byte[] complianceData, EDIDataSourceType dataSourceType, CompressionTypes compression)
        {
            SqlHelper.Execute("INSERT INTO edi_compliance_import_queue (entity_job_id, data, data_source_type, compression, queued_date) VALUES ($1, $2, $3, $4, now()) " +
                "ON CONFLICT (entity_job_id) DO UPDATE SET data = $2, data_source_type = $3, compression = $4, queued_date = now()",
                ediEntityJobId, complianceData, dataSourceType, compression);
        }

        /// <summary>
        /// Up to requestedAmount queued entity job ids, oldest first: priority 1 only when
        /// highPriority, the others only when not.
        /// </summary>
        public IList<int> GetEDIComplianceImportJobs(int requestedAmount, bool highPriority)
        {
            return SqlHelper.Query("SELECT q.entity_job_id FROM edi_compliance_import_queue q JOIN edi_entity_job j ON j.id = q.entity_job_id " +
                "WHERE (j.priority = 1) = $2 ORDER BY q.queued_date, q.entity_job_id LIMIT $1", r => r.GetInt32(0), requestedAmount, highPriority);
        }

        /// <summary>
        /// The queued compliance import of the entity job with its job and set details, or null.
        /// </summary>
        public EDIComplianceImportJob GetEDIComplianceImportJob(int ediEntityJobId)
        {
            List<EDIComplianceImportJob> jobs = SqlHelper.Query("SELECT q.entity_job_id, j.company_id, j.entity_identifier, j.interaction_data_success, s.user_name, " +
                "q.data, q.compression, q.data_source_type FROM edi_compliance_import_queue q JOIN edi_entity_job j ON j.id = q.entity_job_id " +
                "JOIN edi_job_set s ON s.id = j.job_set_id WHERE q.entity_job_id = $1",
                r => new EDIComplianceImportJob
                {
                    EDIEntityJobID = r.GetInt32(0),
                    CompanyID = r.GetInt32(1),
                    EntityIdentifier = SqlHelper.Get<string>(r, "entity_identifier"),
                    AllInteractionDataSuccessful = r.GetBoolean(3),
                    UserName = SqlHelper.Get<string>(r, "user_name"),
                    ComplianceData = SqlHelper.Get<byte[]>(r, "data"),
                    Compression = (CompressionTypes)r.GetInt32(6),
                    ImportJobType = (EDIDataSourceType)r.GetInt32(7) == EDIDataSourceType.JSON ? EDIComplianceImportJobType.TherapyDeviceData : EDIComplianceImportJobType.TherapyXML
                }, ediEntityJobId);
            return jobs.Count > 0 ? jobs[0] : null;
        }

        public void DeleteEDIComplianceImportJob(int ediEntityJobId, string userName)
        {
            SqlHelper.Execute("DELETE FROM edi_compliance_import_queue WHERE entity_job_id = $1", ediEntityJobId);
        }

        public void InsertEDIPatientCreationJob(int ediJobSetId, byte[] patientData, CompressionTypes compression)
        {
            SqlHelper.Execute("INSERT INTO edi_patient_creation_queue (job_set_id, data, compression, queued_date) VALUES ($1, $2, $3, now())",
                ediJobSetId, patientData, compression);
        }

        /// <summary>
        /// Up to requestedAmount untaken patient creation jobs, oldest first, marked taken.
        /// </summary>
        public IList<EDIPatientCreationJob> GetEDIPatientCreationJobs(int requestedAmount)
        {
            return SqlHelper.Query("WITH t AS (UPDATE edi_patient_creation_queue SET taken_date = now() WHERE id IN (SELECT id FROM edi_patient_creation_queue " +
                "WHERE taken_date IS NULL ORDER BY queued_date, id LIMIT $1 FOR UPDATE SKIP LOCKED) RETURNING id, job_set_id, data, compression, queued_date) " +
                "SELECT * FROM t ORDER BY queued_date, id",
                r => new EDIPatientCreationJob
                {
                    Id = r.GetInt32(0),
                    EDIJobSetID = r.GetInt32(1),
                    PatientData = SqlHelper.Get<byte[]>(r, "data"),
                    Compression = (CompressionTypes)r.GetInt32(3),
                    QueuedDate = r.GetDateTime(4)
                }, requestedAmount);
        }

        public void DeleteEDIPatientCreationJob(int ediPatientCreationJobId, string userName)
        {
            SqlHelper.Execute("DELETE FROM edi_patient_creation_queue WHERE id = $1", ediPatientCreationJobId);
        }

        /// <summary>
        /// Hands out again the patient creation jobs taken stallTime ago or earlier; returns how many.
        /// </summary>
        public int RecoverStalledEDIPatientCreationJobs(TimeSpan stallTime)
        {
            return SqlHelper.Execute("UPDATE edi_patient_creation_queue SET taken_date = NULL WHERE taken_date <= now() - $1", stallTime);
        }

        #endregion
    }
}
