/*
 * Declares the bulk import data contract: job sets and their entity jobs, the compliance-import
 * and patient-creation queues, entity mappings, compliance interaction status and the daily
 * summary rebuild. Many reads hand their results back through out parameters rather than return
 * values. BulkImportDataAccess stores the status enums as integers.
 */
using System;
using System.Collections.Generic;
using Compression;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.People;

namespace Encore.DAL.Interface.BulkImport
{
    /// <summary>
    /// Job sets, entity jobs, the import queues, entity mappings and compliance interaction status.
    /// Calls with a machine id touch only that machine's job sets and their jobs.
    /// </summary>
    public interface IBulkImportDataAccess
    {
        #region Job sets
        void AddEDIJobSet(int companyId, EDIJobSet ediJobSet);
        EDIJobSet GetJobSetInfo(int ediJobSetId);
        EDIJobSet GetJobSetInfo(int ediJobSetId, string machineId);
        List<EDIJobSet> GetEDIJobSetsForCompany(int companyId, bool activeOnly);
        void GetEDIMappingJobSet(int companyId, out EDIJobSet ediJobSet);
        /// <summary>
        /// A job counts as matched when its status number lies between PROCESSED and
        /// ImportComplianceComplete inclusive; both outs are 0 for a set without jobs.
        /// </summary>
        void GetJobStatusCounts(int ediJobSetId, out int numMatched, out int numNotMatched);
        /// <summary>
        /// The update applies only when the set belongs to companyId.
        /// </summary>
        void UpdateEDIJobSetEDIEntityJobCount(int ediJobSetId, int ediEntityJobCount, string userName, int companyId);
        /// <summary>
        /// Setting COMPLETED also empties the set's queued compliance and patient-creation rows,
        /// but only when a row was actually updated.
        /// </summary>
        void SetEDIJobSetStatus(int ediJobSetId, EDIJobSetStatus ediJobSetStatus);
        void SetEDIJobSetStatus(int ediJobSetId, EDIJobSetStatus ediJobSetStatus, string machineId);
        void GetEDIJobSetPatientDemographicsTransferCount(int ediJobSetId, out int processedDemoCount);
        EDIDataSourceType GetEDIJobSetDataSourceTypeByEntityJobID(int ediEntityJobId);
        /// <summary>
        /// Sets without any entity jobs are never returned, because sets are joined to their jobs.
        /// </summary>
        List<int> GetJobSetsThatNeedMarkedAsCompleted();
        /// <summary>
        /// daysOfStaleness counts whole days back from the database's now.
        /// </summary>
        List<EDIJobSet> GetStaleEDIJobSets(int daysOfStaleness);
        void UpdateEDIJobSetUserNotifiedFlag(int ediJobSetId, bool userNotified, string userName);
        #endregion

        #region Entity jobs
        int AddEDIPatientEntityJob(int companyId, int ediJobSetId, string entityIdentifier, string userName, PatientDT patientContainer);
        bool DoesEDIEntityJobExistByEntityID(int companyId, int ediJobSetId, string entityId);
        void GetEDIPatientJobs(out List<EDIPatientJob> ediPatientJobs);
        void GetEDIPatientJobs(string machineId, out List<EDIPatientJob> ediPatientJobs);
        void GetEDIJobsPendingCompliance(int ediJobSetId, string machineId, out List<EDIJob> ediJobs);
        void SetEDIJobStatus(int ediJobId, EDIJobStatus ediJobStatus);
        void SetEDIJobStatus(int ediJobId, EDIJobStatus ediJobStatus, string machineId);
        /// <summary>
        /// A missing job and a stored CREATED_NEW give the same result.
        /// </summary>
        void GetEDIJobStatus(int ediJobId, out EDIJobStatus ediJobStatus);
        void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus);
        /// <summary>
        /// ediJobSetId is 0 when no job on that machine matches.
        /// </summary>
        void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus, out int ediJobSetId);
        void SetEDIEntityJobInteractionDataSuccess(int ediEntityJobId, bool success);
        /// <summary>
        /// False for a missing job, a job of another company, or a null flag.
        /// </summary>
        bool GetEDIInteractionStatus(int companyId, int ediEntityJobId);
        IList<int> GetStalledEDIEntityJobs(TimeSpan stallTime);
        IList<int> GetStalledEDIEntityJobs(TimeSpan stallTime, EDIJobStatus ediEntityJobStatus);
        /// <summary>
        /// A null list throws before anything is deleted; an empty one deletes nothing.
        /// </summary>
        void ClearEDIEntityJobs(List<int> ediEntityJobIds);
        #endregion

        #region Queues
        void SetEDIEntityJobPriority(int ediEntityJobId, int priority);
        int GetEDIHighPriorityJobCountForJobSet(int ediEntityJobId);
        void InsertEDIComplianceImportJob(int ediEntityJobId, byte[] complianceData, EDIDataSourceType dataSourceType, CompressionTypes compression);
        IList<int> GetEDIComplianceImportJobs(int requestedAmount, bool highPriority);
        EDIComplianceImportJob GetEDIComplianceImportJob(int ediEntityJobId);
        void DeleteEDIComplianceImportJob(int ediEntityJobId, string userName);
        void InsertEDIPatientCreationJob(int ediJobSetId, byte[] patientData, CompressionTypes compression);
        IList<EDIPatientCreationJob> GetEDIPatientCreationJobs(int requestedAmount);
        void DeleteEDIPatientCreationJob(int ediPatientCreationJobId, string userName);
        int RecoverStalledEDIPatientCreationJobs(TimeSpan stallTime);
        #endregion

        #region Entity mappings and compliance interaction status
        int GetImportEntityEncoreAnywhereID(int companyId, EntityType entityType, string entityId);
        Guid GetImportEntityEncoreAnywhereGUID(int companyId, EntityType entityType, string entityId);
        void GetEntityMappings(int companyId, EntityType entityType, out List<EntityMapping> entityMappings);
        void AddEntityMapping(string userName, int companyId, EntityMapping entityMapping);
        bool DoesEntityMappingExist(int companyId, EntityMapping entityMapping);
        void GetPatientEntityMappingsByJobSet(int ediJobSetId, out List<EntityMapping> entityMappings);
        void GetPatientMappings(int ediJobSetId, out List<EntityMapping> patientMappings);
        void GetReminderMappings(Guid eaPatientGuid, out List<EntityMapping> reminderMappings);
        void GetInteractionMappings(Guid eaPatientGuid, out List<EntityMapping> interactionMappings);
        void InsertImportComplianceInteractionStatus(int companyId, string userName, string entityId);
        bool IsImportComplianceInteractionComplete(int companyId, string entityId);
        void UpdateImportComplianceInteractionStatus(int companyId, string entityId);
        int GetPatientsPendingComplianceCountbyJobSet(int companyId, int ediJobSetId);
        int GetIncompleteComplianceCountForEDIImportPatient(int companyId, Guid patientGuid);
        void DeleteEDIComplianceInteractionStub(int interactionId, string userName, int companyId);
        #endregion

        #region Summarized therapy data
        /// <summary>
        /// Same as the two-argument overload, with a null user name recorded as updated_by.
        /// </summary>
        void UpdateAllPatientSummarizedData(int patientId);
        /// <summary>
        /// Deletes and recomputes every day of the patient's summary, so a patient without sessions
        /// ends up with no summary rows. Example: with an office offset of -5 and a start-of-day
        /// hour of 4, a session starting at 02:00 UTC shifts by -9 hours to 17:00 and counts on the
        /// previous day.
        /// </summary>
        void UpdateAllPatientSummarizedData(int patientId, string userName);
        #endregion
    }
}
