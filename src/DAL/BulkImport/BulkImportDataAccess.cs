using System;
using System.Collections.Generic;
using Compression;
using Encore.DAL.Interface.BulkImport;
using Encore.EDI.DataContainers;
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

        public void AddEDIJobSet(int companyId, EDIJobSet ediJobSet)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public EDIJobSet GetJobSetInfo(int ediJobSetId)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public EDIJobSet GetJobSetInfo(int ediJobSetId, string machineId)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public List<EDIJobSet> GetEDIJobSetsForCompany(int companyId, bool activeOnly)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void GetEDIMappingJobSet(int companyId, out EDIJobSet ediJobSet)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void GetJobStatusCounts(int ediJobSetId, out int numMatched, out int numNotMatched)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void UpdateEDIJobSetEDIEntityJobCount(int ediJobSetId, int ediEntityJobCount, string userName, int companyId)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void SetEDIJobSetStatus(int ediJobSetId, EDIJobSetStatus ediJobSetStatus)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void SetEDIJobSetStatus(int ediJobSetId, EDIJobSetStatus ediJobSetStatus, string machineId)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void GetEDIJobSetPatientDemographicsTransferCount(int ediJobSetId, out int processedDemoCount)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public EDIDataSourceType GetEDIJobSetDataSourceTypeByEntityJobID(int ediEntityJobId)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public List<int> GetJobSetsThatNeedMarkedAsCompleted()
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public List<EDIJobSet> GetStaleEDIJobSets(int daysOfStaleness)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void UpdateEDIJobSetUserNotifiedFlag(int ediJobSetId, bool userNotified, string userName)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        #endregion

        #region Entity jobs

        public int AddEDIPatientEntityJob(int companyId, int ediJobSetId, string entityIdentifier, string userName, PatientDT patientContainer)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public bool DoesEDIEntityJobExistByEntityID(int companyId, int ediJobSetId, string entityId)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void GetEDIPatientJobs(out List<EDIPatientJob> ediPatientJobs)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void GetEDIPatientJobs(string machineId, out List<EDIPatientJob> ediPatientJobs)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void GetEDIJobsPendingCompliance(int ediJobSetId, string machineId, out List<EDIJob> ediJobs)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void SetEDIJobStatus(int ediJobId, EDIJobStatus ediJobStatus)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void SetEDIJobStatus(int ediJobId, EDIJobStatus ediJobStatus, string machineId)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void GetEDIJobStatus(int ediJobId, out EDIJobStatus ediJobStatus)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus, out int ediJobSetId)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void SetEDIEntityJobInteractionDataSuccess(int ediEntityJobId, bool success)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public bool GetEDIInteractionStatus(int companyId, int ediEntityJobId)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public IList<int> GetStalledEDIEntityJobs(TimeSpan stallTime)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public IList<int> GetStalledEDIEntityJobs(TimeSpan stallTime, EDIJobStatus ediEntityJobStatus)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        public void ClearEDIEntityJobs(List<int> ediEntityJobIds)
        {
            throw new NotImplementedException("Issue 3 delivers this");
        }

        #endregion
    }
}
