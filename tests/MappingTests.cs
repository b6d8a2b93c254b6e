/*
 * Tests entity mappings, which link an import entity id of a given type and company to a record id
 * or GUID. Covered are adding, lookup, skipping of existing mappings and rollback of a failed
 * batch. Also covered are how a job set's patient mappings gather their reminder and interaction
 * mappings, and the pending compliance status kept per interaction entity id. Every test resets
 * the database first, directly or through PatientWithInteraction, and maps for company 1.
 */
using System;
using System.Collections.Generic;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.Exception;
using Xunit;

namespace Encore.BulkImport.Tests
{
    public class MappingTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own facade and a fresh
        /// patient GUID.
        /// </summary>
        private readonly BulkImportFacade _facade = BulkImportFacade.Factory();
        private readonly Guid _patientGuid = Guid.NewGuid();

        private static EntityMapping Map(EntityType type, string entityId, int eaId = 0, Guid eaGuid = default(Guid), Guid patientGuid = default(Guid), int jobSetId = 0)
        {
            return new EntityMapping { EntityType = type, EntityId = entityId, EAId = eaId, EAGuid = eaGuid, EAPatientGuid = patientGuid, EDIJobSetID = jobSetId };
        }

        private void Add(params EntityMapping[] mappings)
        {
            foreach (EntityMapping mapping in mappings)
            {
                this._facade.AddEntityMapping("tester", 1, mapping);
            }
        }

        // A job set with a patient (mapped, its file id a guid string) and one download interaction.
        private int PatientWithInteraction(out int interactionId)
        {
            TestDb.Reset();
            interactionId = TestDb.Interaction(1, TestDb.Patient(1, TestDb.Office(1, 0, 12), this._patientGuid));
            int jobSetId = (int)TestDb.Scalar("INSERT INTO edi_job_set (company_id) VALUES (1) RETURNING id");
            // The patient mapping's entity id is a new GUID string, its EAGuid is the patient's
            // GUID, and it belongs to the job set. The download mapping D1 points at the
            // interaction and names the patient through EAPatientGuid. The job-set test relies on
            // that link to find D1 under the patient.
            Add(Map(EntityType.Patient1_0, Guid.NewGuid().ToString(), 0, this._patientGuid, default(Guid), jobSetId),
                Map(EntityType.Interaction2_1Download, "D1", interactionId, default(Guid), this._patientGuid));
            return jobSetId;
        }

        [Fact]
        public void AddedMappingIsFoundByIdGuidAndExistence()
        {
            int interactionId;
            PatientWithInteraction(out interactionId);

            Assert.Equal(interactionId, this._facade.GetImportEntityEncoreAnywhereID(1, EntityType.Interaction2_1Download, "D1"));
            // Lookups are per company, so company 2 gets 0 for D1. Existence also depends on the
            // type: PhoneIn with the same id is not found.
            Assert.Equal(0, this._facade.GetImportEntityEncoreAnywhereID(2, EntityType.Interaction2_1Download, "D1"));
            Assert.True(this._facade.DoesEntityMappingExist(1, Map(EntityType.Interaction2_1Download, "D1")));
            Assert.False(this._facade.DoesEntityMappingExist(1, Map(EntityType.Interaction2_1PhoneIn, "D1")));

            Add(Map(EntityType.Patient1_0, "P9", 0, this._patientGuid));
            Assert.Equal(this._patientGuid, this._facade.GetImportEntityEncoreAnywhereGUID(1, EntityType.Patient1_0, "P9"));
            // An unmapped entity id is expected to give Guid.Empty rather than throw.
            Assert.Equal(Guid.Empty, this._facade.GetImportEntityEncoreAnywhereGUID(1, EntityType.Patient1_0, "P8"));
        }

        [Fact]
        public void MlEventsReturnsAllThreeComplianceTypes()
        {
            TestDb.Reset();
            // Four types with distinct EAIds. Asking for MLEVENTS is expected to return the
            // MLEVENTS, MASKFITTING and RX mappings in insertion order, without the reminder;
            // asking for RX returns only its own mapping.
            Add(Map(EntityType.MLEVENTS, "M1", 1), Map(EntityType.MASKFITTING, "F1", 2), Map(EntityType.RX, "R1", 3), Map(EntityType.Reminder1_0, "N1", 4));
            List<EntityMapping> mappings;

            this._facade.GetEntityMappings(1, EntityType.MLEVENTS, out mappings);
            Assert.Equal(new[] { "M1", "F1", "R1" }, mappings.ConvertAll(m => m.EntityId));

            this._facade.GetEntityMappings(1, EntityType.RX, out mappings);
            Assert.Equal(3, Assert.Single(mappings).EAId);
        }

        [Fact]
        public void AddEntityMappingsSkipsExistingOnes()
        {
            TestDb.Reset();
            Add(Map(EntityType.RX, "R1", 3));
            // R1 already exists with EAId 3, so the batch is expected to keep 3 and ignore 9. R2
            // is new and gets added.
            this._facade.AddEntityMappings("tester", 1, new List<EntityMapping> { Map(EntityType.RX, "R1", 9), Map(EntityType.RX, "R2", 4) });

            Assert.Equal(3, this._facade.GetImportEntityEncoreAnywhereID(1, EntityType.RX, "R1"));
            Assert.Equal(4, this._facade.GetImportEntityEncoreAnywhereID(1, EntityType.RX, "R2"));
        }

        [Fact]
        public void AddEntityMappingsRollsBackWhenOneFails()
        {
            TestDb.Reset();
            // The null entity id makes the second insert fail. The whole batch is expected to be
            // undone, so even R1 is absent and the table stays empty.
            Assert.Throws<DataAccessException>(() => this._facade.AddEntityMappings("tester", 1,
                new List<EntityMapping> { Map(EntityType.RX, "R1", 3), Map(EntityType.RX, null, 4) }));

            Assert.False(this._facade.DoesEntityMappingExist(1, Map(EntityType.RX, "R1")));
            Assert.Equal(0L, TestDb.Scalar("SELECT count(*) FROM entity_mapping"));
        }

        [Fact]
        public void JobSetPatientMappingsCarryTheirReminderAndInteractionMappings()
        {
            int interactionId;
            int jobSetId = PatientWithInteraction(out interactionId);
            // NoGuid is a second patient mapping of the set with no EAGuid and an entity id that
            // is not a GUID string. The reminder is tied to the patient through EAPatientGuid.
            Add(Map(EntityType.Patient1_0, "NoGuid", 0, default(Guid), default(Guid), jobSetId),
                Map(EntityType.Reminder1_0, "N1", 5, default(Guid), this._patientGuid));
            List<EntityMapping> mappings;

            this._facade.GetPatientEntityMappingsByJobSet(jobSetId, out mappings);
            // Both patient mappings of the set are listed here, but GetPatientMappings is expected
            // to return only the one with an EAGuid.
            Assert.Equal(2, mappings.Count);
            this._facade.GetPatientMappings(jobSetId, out mappings);
            Assert.Equal(this._patientGuid, Assert.Single(mappings).EAGuid);

            GetPatientEntityMappings job = new GetPatientEntityMappings(jobSetId);
            job.Get();
            PatientEntityMapping patient = Assert.Single(job.PatientEntityMappings);
            // PatientGuid is expected to be the patient mapping's entity id read as a GUID, with
            // NoGuid yielding no entry. The reminder and interaction come from their EAPatientGuid
            // links.
            Assert.Equal(new Guid(mappings[0].EntityId), patient.PatientGuid);
            Assert.Equal("N1", Assert.Single(patient.ReminderMappings).EntityId);
            Assert.Equal(interactionId, Assert.Single(patient.InteractionMappings).EAId);
        }

        [Fact]
        public void ComplianceStatusIsPendingUntilUpdatedOnlyForDeviceTypesAndStubsAreArchived()
        {
            int interactionId;
            int jobSetId = PatientWithInteraction(out interactionId);
            this._facade.InsertImportComplianceInteractionStatus("tester", 1, "D1", InteractionTypes.DEVICE_OFFLINE_COMPLIANT);
            // The cast value is not a device interaction type and is expected not to be stored, so
            // only D1 gets a status row.
            this._facade.InsertImportComplianceInteractionStatus("tester", 1, "D3", (InteractionTypes)99);
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM compliance_interaction_status"));

            Assert.False(this._facade.IsImportComplianceInteractionComplete(1, "D1"));
            Assert.Equal(1, this._facade.GetIncompleteComplianceCountForEDIImportPatient(1, this._patientGuid));
            Assert.Equal(1, this._facade.GetPatientsPendingComplianceCountbyJobSet(1, jobSetId));

            this._facade.UpdateImportComplianceInteractionStatus(1, "D1");
            // D2 never had a status row, yet after the update it is expected to read as complete.
            this._facade.UpdateImportComplianceInteractionStatus(1, "D2");
            Assert.True(this._facade.IsImportComplianceInteractionComplete(1, "D1"));
            Assert.True(this._facade.IsImportComplianceInteractionComplete(1, "D2"));
            Assert.Equal(0, this._facade.GetIncompleteComplianceCountForEDIImportPatient(1, this._patientGuid));
            Assert.Equal(0, this._facade.GetPatientsPendingComplianceCountbyJobSet(1, jobSetId));

            // The interaction row is expected to be kept with status ARCHIVED, not deleted.
            this._facade.DeleteEDIComplianceInteractionStub(interactionId, "tester", 1);
            Assert.Equal("ARCHIVED", TestDb.Scalar("SELECT status FROM interaction WHERE id = $1", interactionId));
        }
    }
}
