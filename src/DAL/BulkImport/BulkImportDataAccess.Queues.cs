using System;
using System.Collections.Generic;
using Compression;
using Encore.DAL.Interface.BulkImport;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.People;

namespace Encore.DAL
{
    public partial class BulkImportDataAccess
    {
        #region Queues

        public void SetEDIEntityJobPriority(int ediEntityJobId, int priority)
        {
            throw new NotImplementedException("Issue 4 delivers this");
        }

        public int GetEDIHighPriorityJobCountForJobSet(int ediEntityJobId)
        {
            throw new NotImplementedException("Issue 4 delivers this");
        }

        public void InsertEDIComplianceImportJob(int ediEntityJobId, byte[] complianceData, EDIDataSourceType dataSourceType, CompressionTypes compression)
        {
            throw new NotImplementedException("Issue 4 delivers this");
        }

        public IList<int> GetEDIComplianceImportJobs(int requestedAmount, bool highPriority)
        {
            throw new NotImplementedException("Issue 4 delivers this");
        }

        public EDIComplianceImportJob GetEDIComplianceImportJob(int ediEntityJobId)
        {
            throw new NotImplementedException("Issue 4 delivers this");
        }

        public void DeleteEDIComplianceImportJob(int ediEntityJobId, string userName)
        {
            throw new NotImplementedException("Issue 4 delivers this");
        }

        public void InsertEDIPatientCreationJob(int ediJobSetId, byte[] patientData, CompressionTypes compression)
        {
            throw new NotImplementedException("Issue 4 delivers this");
        }

        public IList<EDIPatientCreationJob> GetEDIPatientCreationJobs(int requestedAmount)
        {
            throw new NotImplementedException("Issue 4 delivers this");
        }

        public void DeleteEDIPatientCreationJob(int ediPatientCreationJobId, string userName)
        {
            throw new NotImplementedException("Issue 4 delivers this");
        }

        public int RecoverStalledEDIPatientCreationJobs(TimeSpan stallTime)
        {
            throw new NotImplementedException("Issue 4 delivers this");
        }

        #endregion
    }
}
