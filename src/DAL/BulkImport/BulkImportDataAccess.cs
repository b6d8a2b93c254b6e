/*
 * Stores and reads bulk import job sets and their entity jobs in PostgreSQL through SqlHelper,
 * passing every value as a positional parameter. Job-set reads share one column list and one row
 * mapper. Each entity-job write here goes through one statement that also refreshes the owning
 * set's last-updated time. Overloads that take a machine id add a condition, so they touch only
 * sets registered to that machine and those sets' jobs. Statuses are stored as the integers of
 * their enums, so the range and ordering checks on job status depend on the enum's numeric order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.DAL.Interface.BulkImport;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.People;

namespace Encore.DAL
{
    /// <summary>
    /// Job sets, entity jobs, queues, mappings and compliance status against PostgreSQL; each
    /// part of the class stands in its own file.
    /// </summary>
    public partial class BulkImportDataAccess : IBulkImportDataAccess
    {
        #region Job sets

        /// <summary>
        /// Ends in WHERE so each caller appends its own condition, which may also carry ORDER BY
        /// and LIMIT; JobSets reads these columns by name.
        /// </summary>
        private const string JOB_SET_COLUMNS = "SELECT id, company_id, user_name, machine_id, status, data_source_type, entity_job_count, user_notified, created_date, last_updated_date FROM edi_job_set WHERE ";

        /// <summary>
        /// Inserts the set and sets its Id.
        /// </summary>
        public void AddEDIJobSet(int companyId, EDIJobSet ediJobSet)
        {
            // RETURNING hands back the generated id in the same round trip; the created and
            // last-updated times come from the database clock, not from the caller's object.
            ediJobSet.Id = (int)SqlHelper.Scalar("INSERT INTO edi_job_set (company_id, user_name, machine_id, status, data_source_type, entity_job_count, user_notified, created_date, last_updated_date) " +
                "VALUES ($1, $2, $3, $4, $5, $6, $7, now(), now()) RETURNING id",
                companyId, ediJobSet.Username, ediJobSet.MachineID, ediJobSet.Status, ediJobSet.DataSourceType, ediJobSet.EDIEntityJobCount, ediJobSet.UserNotified);
        }

        public EDIJobSet GetJobSetInfo(int ediJobSetId)
        {
            // A set id with no row yields null rather than an error.
            return JobSets("id = $1", ediJobSetId).FirstOrDefault();
        }

        public EDIJobSet GetJobSetInfo(int ediJobSetId, string machineId)
        {
            // Also null when the set exists but is registered to another machine.
            return JobSets("id = $1 AND machine_id = $2", ediJobSetId, machineId).FirstOrDefault();
        }

        /// <summary>
        /// The company's sets, only those not COMPLETED when activeOnly.
        /// </summary>
        public List<EDIJobSet> GetEDIJobSetsForCompany(int companyId, bool activeOnly)
        {
            // When activeOnly is false the bracket is false for every row, so all of the company's
            // sets come back; when it is true, rows whose status is COMPLETED drop out. Example:
            // with set 4 COMPLETED and set 7 open, the result is [4, 7] for false and [7] for
            // true.
            return JobSets("company_id = $1 AND NOT ($2 AND status = $3) ORDER BY id", companyId, activeOnly, EDIJobSetStatus.COMPLETED);
        }

        /// <summary>
        /// The company's newest set not COMPLETED, or null.
        /// </summary>
        public void GetEDIMappingJobSet(int companyId, out EDIJobSet ediJobSet)
        {
            // The highest id counts as newest; when there is no open set, the out value is null.
            ediJobSet = JobSets("company_id = $1 AND status <> $2 ORDER BY id DESC LIMIT 1", companyId, EDIJobSetStatus.COMPLETED).FirstOrDefault();
        }

        /// <summary>
        /// Matched: the set's jobs in PROCESSED or an ImportCompliance status; not matched: the rest.
        /// </summary>
        public void GetJobStatusCounts(int ediJobSetId, out int numMatched, out int numNotMatched)
        {
            // Both counts come from one scan using FILTER, and BETWEEN is inclusive on the stored
            // integers, so every status numbered from PROCESSED to ImportComplianceComplete counts
            // as matched. An aggregate without GROUP BY always yields one row, so [0] exists even
            // for a set without jobs, and both counts are then 0.
            int[] counts = SqlHelper.Query("SELECT count(*) FILTER (WHERE status BETWEEN $2 AND $3)::int, count(*) FILTER (WHERE status NOT BETWEEN $2 AND $3)::int FROM edi_entity_job WHERE job_set_id = $1",
                r => new[] { r.GetInt32(0), r.GetInt32(1) }, ediJobSetId, EDIJobStatus.PROCESSED, EDIJobStatus.ImportComplianceComplete)[0];
            numMatched = counts[0];
            numNotMatched = counts[1];
        }

        public void UpdateEDIJobSetEDIEntityJobCount(int ediJobSetId, int ediEntityJobCount, string userName, int companyId)
        {
            // Because of the company condition, a set of another company is left unchanged and no
            // error is raised.
            SqlHelper.Execute("UPDATE edi_job_set SET entity_job_count = $2, last_updated_date = now() WHERE id = $1 AND company_id = $3", ediJobSetId, ediEntityJobCount, companyId);
        }

        /// <summary>
        /// Sets the status; COMPLETED also deletes the set's queued rows.
        /// </summary>
        public void SetEDIJobSetStatus(int ediJobSetId, EDIJobSetStatus ediJobSetStatus)
        {
            // Only the id and status are passed here, so the shared update uses $1 and $2 alone.
            SetJobSetStatus("id = $1", ediJobSetId, ediJobSetStatus);
        }

        public void SetEDIJobSetStatus(int ediJobSetId, EDIJobSetStatus ediJobSetStatus, string machineId)
        {
            // machineId becomes $3 because SetJobSetStatus fixes $1 as the id and $2 as the
            // status.
            SetJobSetStatus("id = $1 AND machine_id = $3", ediJobSetId, ediJobSetStatus, machineId);
        }

        /// <summary>
        /// The number of the set's entity jobs.
        /// </summary>
        public void GetEDIJobSetPatientDemographicsTransferCount(int ediJobSetId, out int processedDemoCount)
        {
            // count(*) is bigint in PostgreSQL, so Convert.ToInt32 narrows it; jobs of every
            // status are counted.
            processedDemoCount = Convert.ToInt32(SqlHelper.Scalar("SELECT count(*) FROM edi_entity_job WHERE job_set_id = $1", ediJobSetId));
        }

        public EDIDataSourceType GetEDIJobSetDataSourceTypeByEntityJobID(int ediEntityJobId)
        {
            // When the job doesn't exist, Scalar yields null and Convert.ToInt32 turns that into
            // 0, so the enum value 0 comes back.
            return (EDIDataSourceType)Convert.ToInt32(SqlHelper.Scalar("SELECT s.data_source_type FROM edi_job_set s JOIN edi_entity_job j ON j.job_set_id = s.id WHERE j.id = $1", ediEntityJobId));
        }

        /// <summary>
        /// Sets not COMPLETED with jobs, none of them in CREATED_NEW, ENTERED_QUEUE or PROCESSED.
        /// </summary>
        public List<int> GetJobSetsThatNeedMarkedAsCompleted()
        {
            // The inner join drops sets that have no jobs. bool_and is true only when every job's
            // status is numerically above PROCESSED, so a set with one job still in PROCESSED is
            // left out.
            return SqlHelper.Query("SELECT s.id FROM edi_job_set s JOIN edi_entity_job j ON j.job_set_id = s.id WHERE s.status <> $1 GROUP BY s.id HAVING bool_and(j.status > $2) ORDER BY s.id",
                r => r.GetInt32(0), EDIJobSetStatus.COMPLETED, EDIJobStatus.PROCESSED);
        }

        /// <summary>
        /// Sets not updated for that many days whose user isn't notified.
        /// </summary>
        public List<EDIJobSet> GetStaleEDIJobSets(int daysOfStaleness)
        {
            // make_interval takes the day count as an integer. With 7, the result holds sets last
            // updated more than a week before the database's now.
            return JobSets("last_updated_date < now() - make_interval(days => $1) AND NOT user_notified ORDER BY id", daysOfStaleness);
        }

        public void UpdateEDIJobSetUserNotifiedFlag(int ediJobSetId, bool userNotified, string userName)
        {
            // Also refreshes last_updated_date, which moves the set out of the window that
            // GetStaleEDIJobSets checks.
            SqlHelper.Execute("UPDATE edi_job_set SET user_notified = $2, last_updated_date = now() WHERE id = $1", ediJobSetId, userNotified);
        }

        private static List<EDIJobSet> JobSets(string where, params object[] values)
        {
            // Builds one EDIJobSet per row. SqlHelper.Get turns a null column into the type's
            // default: a null user_notified becomes false and a null date becomes
            // DateTime.MinValue.
            return SqlHelper.Query(JOB_SET_COLUMNS + where, r => new EDIJobSet
            {
                Id = SqlHelper.Get<int>(r, "id"),
                CompanyID = SqlHelper.Get<int>(r, "company_id"),
                Username = SqlHelper.Get<string>(r, "user_name"),
                MachineID = SqlHelper.Get<string>(r, "machine_id"),
                Status = (EDIJobSetStatus)SqlHelper.Get<int>(r, "status"),
                DataSourceType = (EDIDataSourceType)SqlHelper.Get<int>(r, "data_source_type"),
                EDIEntityJobCount = SqlHelper.Get<int>(r, "entity_job_count"),
                UserNotified = SqlHelper.Get<bool>(r, "user_notified"),
                CreatedDate = SqlHelper.Get<DateTime>(r, "created_date"),
                LastUpdatedDate = SqlHelper.Get<DateTime>(r, "last_updated_date")
            }, values);
        }

        /// <summary>
        /// values: set id, status, then those of the extra condition.
        /// </summary>
        private static void SetJobSetStatus(string where, params object[] values)
        {
            // Execute returns the number of updated rows, and that count decides whether the queue
            // cleanup below runs.
            int updated = SqlHelper.Execute("UPDATE edi_job_set SET status = $2, last_updated_date = now() WHERE " + where, values);
            // Queues are cleared only when the status change hit a row, so a machine-filtered call
            // for another machine's set leaves them intact. values[1] is the status enum that the
            // public overloads pass.
            if (updated > 0 && (EDIJobSetStatus)values[1] == EDIJobSetStatus.COMPLETED)
            {
                // The compliance-queue delete sits in a CTE. PostgreSQL runs a data-modifying WITH
                // clause even when the main statement doesn't read it, so both queues are emptied
                // in one statement. Only values[0], the set id, is bound, as $1.
                SqlHelper.Execute("WITH c AS (DELETE FROM edi_compliance_import_queue WHERE entity_job_id IN (SELECT id FROM edi_entity_job WHERE job_set_id = $1)) " +
                    "DELETE FROM edi_patient_creation_queue WHERE job_set_id = $1", values[0]);
            }
        }

        #endregion

        #region Entity jobs

        /// <summary>
        /// Inserts the job CREATED_NEW and returns its id.
        /// </summary>
        public int AddEDIPatientEntityJob(int companyId, int ediJobSetId, string entityIdentifier, string userName, PatientDT patientContainer)
        {
            // WriteJobs returns max(id) of the inserted rows, which for a single row is the new
            // id. The insert also refreshes the set's last-updated time.
            return (int)WriteJobs("INSERT INTO edi_entity_job (job_set_id, company_id, entity_identifier, first_name, last_name, birth_date, status, created_by) VALUES ($1, $2, $3, $4, $5, $6, $7, $8)",
                ediJobSetId, companyId, entityIdentifier, patientContainer.FirstName, patientContainer.LastName, patientContainer.BirthDate, EDIJobStatus.CREATED_NEW, userName);
        }

        public bool DoesEDIEntityJobExistByEntityID(int companyId, int ediJobSetId, string entityId)
        {
            // EXISTS always yields true or false, so the cast to bool always has a value to unbox.
            return (bool)SqlHelper.Scalar("SELECT EXISTS (SELECT 1 FROM edi_entity_job WHERE company_id = $1 AND job_set_id = $2 AND entity_identifier = $3)", companyId, ediJobSetId, entityId);
        }

        /// <summary>
        /// Jobs in ENTERED_QUEUE.
        /// </summary>
        public void GetEDIPatientJobs(out List<EDIPatientJob> ediPatientJobs)
        {
            // Status is $1 in PatientJobs and no extra filter is added, so queued jobs of all
            // machines come back.
            ediPatientJobs = PatientJobs("", EDIJobStatus.ENTERED_QUEUE);
        }

        public void GetEDIPatientJobs(string machineId, out List<EDIPatientJob> ediPatientJobs)
        {
            // The machine id is parameter $2 because the status is already $1.
            ediPatientJobs = PatientJobs(OfMachine(2), EDIJobStatus.ENTERED_QUEUE, machineId);
        }

        /// <summary>
        /// The set's jobs in PROCESSED.
        /// </summary>
        public void GetEDIJobsPendingCompliance(int ediJobSetId, string machineId, out List<EDIJob> ediJobs)
        {
            // OfMachine(3) is used because the set id and status hold $1 and $2; rows come back in
            // ascending id order.
            ediJobs = SqlHelper.Query("SELECT id, job_set_id, entity_identifier, status, priority FROM edi_entity_job WHERE job_set_id = $1 AND status = $2" + OfMachine(3) + " ORDER BY id",
                r => new EDIJob { Id = r.GetInt32(0), EDIJobSetID = r.GetInt32(1), EntityIdentifier = r.GetString(2), Status = (EDIJobStatus)r.GetInt32(3), Priority = r.GetInt32(4) },
                ediJobSetId, EDIJobStatus.PROCESSED, machineId);
        }

        public void SetEDIJobStatus(int ediJobId, EDIJobStatus ediJobStatus)
        {
            // Going through WriteJobs also bumps the owning set's last_updated_date, which keeps
            // an active set out of GetStaleEDIJobSets.
            WriteJobs("UPDATE edi_entity_job SET status = $2, last_updated_date = now() WHERE id = $1", ediJobId, ediJobStatus);
        }

        public void SetEDIJobStatus(int ediJobId, EDIJobStatus ediJobStatus, string machineId)
        {
            // If the job's set belongs to another machine, no row is updated and no error is
            // raised.
            WriteJobs("UPDATE edi_entity_job SET status = $2, last_updated_date = now() WHERE id = $1" + OfMachine(3), ediJobId, ediJobStatus, machineId);
        }

        /// <summary>
        /// The stored status; CREATED_NEW when there is no such job.
        /// </summary>
        public void GetEDIJobStatus(int ediJobId, out EDIJobStatus ediJobStatus)
        {
            // This value is discarded; JobStatus always fills both outs.
            int ediJobSetId;
            JobStatus("", out ediJobStatus, out ediJobSetId, ediJobId);
        }

        public void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus)
        {
            int ediJobSetId;
            GetEDIJobStatus(ediJobId, machineId, out ediJobStatus, out ediJobSetId);
        }

        public void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus, out int ediJobSetId)
        {
            // A missing job, or one whose set is on another machine, reads as CREATED_NEW with set
            // id 0.
            JobStatus(OfMachine(2), out ediJobStatus, out ediJobSetId, ediJobId, machineId);
        }

        public void SetEDIEntityJobInteractionDataSuccess(int ediEntityJobId, bool success)
        {
            WriteJobs("UPDATE edi_entity_job SET interaction_data_success = $2, last_updated_date = now() WHERE id = $1", ediEntityJobId, success);
        }

        public bool GetEDIInteractionStatus(int companyId, int ediEntityJobId)
        {
            // The as-cast turns both a missing row (null from Scalar) and a null column into
            // false; only a stored true returns true.
            return SqlHelper.Scalar("SELECT interaction_data_success FROM edi_entity_job WHERE company_id = $1 AND id = $2", companyId, ediEntityJobId) as bool? == true;
        }

        /// <summary>
        /// Jobs in ENTERED_QUEUE not updated for stallTime.
        /// </summary>
        public IList<int> GetStalledEDIEntityJobs(TimeSpan stallTime)
        {
            return GetStalledEDIEntityJobs(stallTime, EDIJobStatus.ENTERED_QUEUE);
        }

        public IList<int> GetStalledEDIEntityJobs(TimeSpan stallTime, EDIJobStatus ediEntityJobStatus)
        {
            // The TimeSpan is bound as a PostgreSQL interval. With 30 minutes, the result holds
            // jobs in the given status last touched more than 30 minutes before now.
            return SqlHelper.Query("SELECT id FROM edi_entity_job WHERE status = $1 AND last_updated_date < now() - $2 ORDER BY id", r => r.GetInt32(0), ediEntityJobStatus, stallTime);
        }

        /// <summary>
        /// Deletes the jobs and their queued rows.
        /// </summary>
        public void ClearEDIEntityJobs(List<int> ediEntityJobIds)
        {
            // An int array binds to ANY($1); an empty list matches no rows, so nothing is deleted.
            int[] ids = ediEntityJobIds.ToArray();
            // These are two separate statements. Outside a DALTransaction each runs on its own
            // connection, so if the second fails, the queue rows are already gone.
            SqlHelper.Execute("DELETE FROM edi_compliance_import_queue WHERE entity_job_id = ANY($1)", ids);
            // Through WriteJobs, the delete also refreshes the sets that the removed jobs belonged
            // to, found through RETURNING.
            WriteJobs("DELETE FROM edi_entity_job WHERE id = ANY($1)", ids);
        }

        /// <summary>
        /// Runs a write on entity jobs and refreshes their sets' last-updated time; returns the
        /// highest id written.
        /// </summary>
        private static object WriteJobs(string sql, params object[] values)
        {
            // sql must be a single INSERT, UPDATE or DELETE on edi_entity_job with no RETURNING of
            // its own, since one is appended here. The set update runs even though the final
            // SELECT ignores it, and max(id) is null when no row was written. Example: updating
            // job 12 in set 3 refreshes set 3 and returns 12.
            return SqlHelper.Scalar("WITH j AS (" + sql + " RETURNING id, job_set_id), s AS (UPDATE edi_job_set SET last_updated_date = now() WHERE id IN (SELECT job_set_id FROM j)) SELECT max(id) FROM j", values);
        }

        /// <summary>
        /// The condition that a job's set belongs to the machine given as parameter $n.
        /// </summary>
        private static string OfMachine(int n)
        {
            // n must be the next free parameter number of the caller's statement; the machine id
            // is bound as a parameter, not pasted into the text.
            return " AND job_set_id IN (SELECT id FROM edi_job_set WHERE machine_id = $" + n + ")";
        }

        private static List<EDIPatientJob> PatientJobs(string filter, params object[] values)
        {
            // filter comes after the status condition, so its parameters start at $2.
            return SqlHelper.Query("SELECT id, job_set_id, entity_identifier, status FROM edi_entity_job WHERE status = $1" + filter + " ORDER BY id",
                r => new EDIPatientJob { Id = r.GetInt32(0), EDIJobSetID = r.GetInt32(1), EntityIdentifier = r.GetString(2), Status = (EDIJobStatus)r.GetInt32(3) }, values);
        }

        private static void JobStatus(string filter, out EDIJobStatus ediJobStatus, out int ediJobSetId, params object[] values)
        {
            // Binds the id, plus the filter's machine id when there is one; only the first row is
            // used.
            List<int[]> rows = SqlHelper.Query("SELECT status, job_set_id FROM edi_entity_job WHERE id = $1" + filter, r => new[] { r.GetInt32(0), r.GetInt32(1) }, values);
            ediJobStatus = rows.Count == 0 ? EDIJobStatus.CREATED_NEW : (EDIJobStatus)rows[0][0];
            ediJobSetId = rows.Count == 0 ? 0 : rows[0][1];
        }

        #endregion
    }
}
