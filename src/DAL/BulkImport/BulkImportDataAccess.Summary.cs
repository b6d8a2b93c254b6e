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
        #region Summarized therapy data

        public void UpdateAllPatientSummarizedData(int patientId)
        {
            throw new NotImplementedException("Issue 6 delivers this");
        }

        public void UpdateAllPatientSummarizedData(int patientId, string userName)
        {
            throw new NotImplementedException("Issue 6 delivers this");
        }

        #endregion
    }
}
