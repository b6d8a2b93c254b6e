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
        #region Entity mappings and compliance interaction status

        public int GetImportEntityEncoreAnywhereID(int companyId, EntityType entityType, string entityId)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public Guid GetImportEntityEncoreAnywhereGUID(int companyId, EntityType entityType, string entityId)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public void GetEntityMappings(int companyId, EntityType entityType, out List<EntityMapping> entityMappings)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public void AddEntityMapping(string userName, int companyId, EntityMapping entityMapping)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public bool DoesEntityMappingExist(int companyId, EntityMapping entityMapping)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public void GetPatientEntityMappingsByJobSet(int ediJobSetId, out List<EntityMapping> entityMappings)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public void GetPatientMappings(int ediJobSetId, out List<EntityMapping> patientMappings)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public void GetReminderMappings(Guid eaPatientGuid, out List<EntityMapping> reminderMappings)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public void GetInteractionMappings(Guid eaPatientGuid, out List<EntityMapping> interactionMappings)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public void InsertImportComplianceInteractionStatus(int companyId, string userName, string entityId)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public bool IsImportComplianceInteractionComplete(int companyId, string entityId)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public void UpdateImportComplianceInteractionStatus(int companyId, string entityId)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public int GetPatientsPendingComplianceCountbyJobSet(int companyId, int ediJobSetId)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public int GetIncompleteComplianceCountForEDIImportPatient(int companyId, Guid patientGuid)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        public void DeleteEDIComplianceInteractionStub(int interactionId, string userName, int companyId)
        {
            throw new NotImplementedException("Issue 5 delivers this");
        }

        #endregion
    }
}
