/*
 * Maps ids from import files to the system's rows and tracks each imported interaction's
 * compliance status. An entity_mapping row links a company, entity type and file id to a system id
 * or guid, and interaction mappings point at their patient through ea_patient_guid.
 * compliance_interaction_status holds one pending or complete flag per company and file id. The
 * two pending counts join interaction mappings to those statuses, so an interaction without a
 * status row is never counted as pending.
 */
using System;
using System.Collections.Generic;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;

namespace Encore.DAL
{
    public partial class BulkImportDataAccess
    {
        #region Entity mappings and compliance interaction status

        /// <summary>
        /// The trailing space lets a WHERE clause be appended directly, and QueryMappings reads
        /// these columns by name.
        /// </summary>
        private const string MAPPING_COLUMNS = "SELECT entity_type, entity_id, ea_id, ea_guid, ea_patient_guid, job_set_id FROM entity_mapping ";

        /// <summary>
        /// The company's mapping of that type and import file id: its EAId, 0 when none.
        /// </summary>
        public int GetImportEntityEncoreAnywhereID(int companyId, EntityType entityType, string entityId)
        {
            // A null scalar means no matching row, which is reported as 0.
            object eaId = SqlHelper.Scalar("SELECT ea_id FROM entity_mapping WHERE company_id = $1 AND entity_type = $2 AND entity_id = $3", companyId, entityType, entityId);
            return eaId == null ? 0 : (int)eaId;
        }

        /// <summary>
        /// The company's mapping of that type and import file id: its EAGuid, Guid.Empty when none.
        /// </summary>
        public Guid GetImportEntityEncoreAnywhereGUID(int companyId, EntityType entityType, string entityId)
        {
            object eaGuid = SqlHelper.Scalar("SELECT ea_guid FROM entity_mapping WHERE company_id = $1 AND entity_type = $2 AND entity_id = $3", companyId, entityType, entityId);
            return eaGuid == null ? Guid.Empty : (Guid)eaGuid;
        }

        public void GetEntityMappings(int companyId, EntityType entityType, out List<EntityMapping> entityMappings)
        {
            // Ordering by id returns the mappings in insertion order.
            entityMappings = QueryMappings("WHERE company_id = $1 AND entity_type = $2 ORDER BY id", companyId, entityType);
        }

        /// <summary>
        /// Stores the mapping; Guid.Empty guids are stored as null.
        /// </summary>
        public void AddEntityMapping(string userName, int companyId, EntityMapping entityMapping)
        {
            // Because of NullIfEmpty, a mapping added without an EAGuid gets a null ea_guid, as
            // the example program's interaction mappings do. GetPatientMappings then leaves such
            // rows out.
            SqlHelper.Execute("INSERT INTO entity_mapping (company_id, entity_type, entity_id, ea_id, ea_guid, ea_patient_guid, job_set_id, created_by, created_date) " +
                "VALUES ($1, $2, $3, $4, $5, $6, $7, $8, now())", companyId, entityMapping.EntityType, entityMapping.EntityId, entityMapping.EAId,
                NullIfEmpty(entityMapping.EAGuid), NullIfEmpty(entityMapping.EAPatientGuid), entityMapping.EDIJobSetID, userName);
        }

        /// <summary>
        /// Only company, type and file id are compared; EAId and the guids are ignored.
        /// </summary>
        public bool DoesEntityMappingExist(int companyId, EntityMapping entityMapping)
        {
            return SqlHelper.Scalar("SELECT 1 FROM entity_mapping WHERE company_id = $1 AND entity_type = $2 AND entity_id = $3",
                companyId, entityMapping.EntityType, entityMapping.EntityId) != null;
        }

        /// <summary>
        /// The set's patient mappings, with or without a guid.
        /// </summary>
        public void GetPatientEntityMappingsByJobSet(int ediJobSetId, out List<EntityMapping> entityMappings)
        {
            // Unlike GetPatientMappings, this also returns patient mappings whose ea_guid is null.
            entityMappings = QueryMappings("WHERE job_set_id = $1 AND entity_type = $2 ORDER BY id", ediJobSetId, EntityType.Patient1_0);
        }

        /// <summary>
        /// The set's patient mappings that have a guid.
        /// </summary>
        public void GetPatientMappings(int ediJobSetId, out List<EntityMapping> patientMappings)
        {
            patientMappings = QueryMappings("WHERE job_set_id = $1 AND entity_type = $2 AND ea_guid IS NOT NULL ORDER BY id", ediJobSetId, EntityType.Patient1_0);
        }

        public void GetReminderMappings(Guid eaPatientGuid, out List<EntityMapping> reminderMappings)
        {
            // Reminders are matched by patient guid alone, with no company filter.
            reminderMappings = QueryMappings("WHERE ea_patient_guid = $1 AND entity_type = $2 ORDER BY id", eaPatientGuid, EntityType.Reminder1_0);
        }

        public void GetInteractionMappings(Guid eaPatientGuid, out List<EntityMapping> interactionMappings)
        {
            // Both interaction types are returned together, in one id order.
            interactionMappings = QueryMappings("WHERE ea_patient_guid = $1 AND entity_type IN ($2, $3) ORDER BY id",
                eaPatientGuid, EntityType.Interaction2_1PhoneIn, EntityType.Interaction2_1Download);
        }

        /// <summary>
        /// Makes the interaction's compliance status pending.
        /// </summary>
        public void InsertImportComplianceInteractionStatus(int companyId, string userName, string entityId)
        {
            // The upsert overwrites complete, so calling this for an interaction that is already
            // complete makes it pending again.
            SetComplianceStatus(companyId, entityId, false, userName);
        }

        public bool IsImportComplianceInteractionComplete(int companyId, string entityId)
        {
            // A missing row reads as not complete, just like a pending one.
            return SqlHelper.Scalar("SELECT 1 FROM compliance_interaction_status WHERE company_id = $1 AND entity_id = $2 AND complete", companyId, entityId) != null;
        }

        /// <summary>
        /// Completes the interaction's compliance status, adding it when missing.
        /// </summary>
        public void UpdateImportComplianceInteractionStatus(int companyId, string entityId)
        {
            // updated_by is cleared to null on completion.
            SetComplianceStatus(companyId, entityId, true, null);
        }

        /// <summary>
        /// The set's patients with at least one pending compliance interaction.
        /// </summary>
        public int GetPatientsPendingComplianceCountbyJobSet(int companyId, int ediJobSetId)
        {
            // The database returns count(*) as a bigint, hence the long-then-int unboxing. EXISTS
            // counts each patient once, so a patient with two pending interactions adds 1.
            return (int)(long)SqlHelper.Scalar("SELECT count(*) FROM entity_mapping p WHERE p.company_id = $1 AND p.job_set_id = $2 AND p.entity_type = $3 " +
                "AND EXISTS (SELECT 1 FROM entity_mapping i JOIN compliance_interaction_status s ON s.company_id = i.company_id AND s.entity_id = i.entity_id " +
                "WHERE i.company_id = $1 AND i.ea_patient_guid = p.ea_guid AND i.entity_type IN ($4, $5) AND NOT s.complete)",
                companyId, ediJobSetId, EntityType.Patient1_0, EntityType.Interaction2_1PhoneIn, EntityType.Interaction2_1Download);
        }

        /// <summary>
        /// Pending compliance statuses of the patient's interactions.
        /// </summary>
        public int GetIncompleteComplianceCountForEDIImportPatient(int companyId, Guid patientGuid)
        {
            // Unlike the job-set count, this counts each pending interaction, so two pending
            // interactions give 2.
            return (int)(long)SqlHelper.Scalar("SELECT count(*) FROM entity_mapping i JOIN compliance_interaction_status s ON s.company_id = i.company_id AND s.entity_id = i.entity_id " +
                "WHERE i.company_id = $1 AND i.ea_patient_guid = $2 AND i.entity_type IN ($3, $4) AND NOT s.complete",
                companyId, patientGuid, EntityType.Interaction2_1PhoneIn, EntityType.Interaction2_1Download);
        }

        /// <summary>
        /// Archives the interaction; the row stays.
        /// </summary>
        public void DeleteEDIComplianceInteractionStub(int interactionId, string userName, int companyId)
        {
            // The row is only marked ARCHIVED, and only when it belongs to the given company;
            // otherwise nothing changes.
            SqlHelper.Execute("UPDATE interaction SET status = 'ARCHIVED' WHERE id = $1 AND company_id = $2", interactionId, companyId);
        }

        private static void SetComplianceStatus(int companyId, string entityId, bool complete, string userName)
        {
            // ON CONFLICT requires a unique key on (company_id, entity_id), so the same file id
            // under two entity types shares one status.
            SqlHelper.Execute("INSERT INTO compliance_interaction_status (company_id, entity_id, complete, updated_by, updated_date) VALUES ($1, $2, $3, $4, now()) " +
                "ON CONFLICT (company_id, entity_id) DO UPDATE SET complete = $3, updated_by = $4, updated_date = now()", companyId, entityId, complete, userName);
        }

        /// <summary>
        /// Every mapping query shares the column list and this row mapping, and the where text
        /// carries its own ordering.
        /// </summary>
        private static List<EntityMapping> QueryMappings(string where, params object[] values)
        {
            return SqlHelper.Query(MAPPING_COLUMNS + where, reader => new EntityMapping
            {
                EntityType = (EntityType)SqlHelper.Get<int>(reader, "entity_type"),
                EntityId = SqlHelper.Get<string>(reader, "entity_id"),
                EAId = SqlHelper.Get<int>(reader, "ea_id"),
                EAGuid = SqlHelper.Get<Guid>(reader, "ea_guid"),
                EAPatientGuid = SqlHelper.Get<Guid>(reader, "ea_patient_guid"),
                EDIJobSetID = SqlHelper.Get<int>(reader, "job_set_id")
            }, values);
        }

        private static object NullIfEmpty(Guid guid)
        {
            // Guid.Empty becomes null, and any other guid is passed on boxed.
            return guid == Guid.Empty ? null : (object)guid;
        }

        #endregion
    }
}
