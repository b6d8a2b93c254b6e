/*
 * Checks how the facade tracks job sets and their patient entity jobs: listing and display status,
 * counts, status moves, machine-id filtering, stall recovery and completion. Rows are made through
 * the facade, or by inserting edi_entity_job rows directly when a job must start in a given
 * status. Age backdates last_updated_date to make rows look stale or stalled. Every test resets
 * the database first, so ids and counts start from empty tables.
 */
using System;
using System.Collections.Generic;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.People;
using Xunit;
using static Encore.EDI.DataContainers.Import.EDIJobStatus;

namespace Encore.BulkImport.Tests
{
    public class JobSetTests
    {
        /// <summary>
        /// Stall threshold passed to the recovery calls. Age moves rows two days back, so aged rows
        /// are well past it and fresh rows are not.
        /// </summary>
        private static readonly TimeSpan Hour = TimeSpan.FromHours(1);
        private static BulkImportFacade F => BulkImportFacade.Factory();

        /// <summary>
        /// Sets default to machine "m1", the machine id most calls pass, and to the JSON source
        /// that the data-source lookup test expects back. The id is read from the object after
        /// AddEDIJobSet fills it in.
        /// </summary>
        private static int Set(int companyId, string machineId = "m1")
        {
            EDIJobSet set = new EDIJobSet { Username = "u", MachineID = machineId, DataSourceType = EDIDataSourceType.JSON };
            F.AddEDIJobSet(companyId, set);
            return set.Id;
        }

        private static int Job(int setId, EDIJobStatus status)
        {
            // Inserts the job directly so any status can be set without the facade's status rules.
            // company_id is copied from the set's row, entity_identifier is always "P1", and the
            // status is written as its int value.
            return (int)TestDb.Scalar("INSERT INTO edi_entity_job (job_set_id, company_id, entity_identifier, status) SELECT id, company_id, 'P1', $2 FROM edi_job_set WHERE id = $1 RETURNING id", setId, (int)status);
        }

        private static void Age(string table, params int[] ids)
        {
            // ids is passed as one array parameter matched with ANY, so any number of rows can be
            // aged in one statement.
            TestDb.Scalar("UPDATE " + table + " SET last_updated_date = now() - interval '2 days' WHERE id = ANY($1)", ids);
        }

        private static EDIJobStatus Status(int jobId, string machineId = "m1")
        {
            F.GetEDIJobStatus(jobId, machineId, out EDIJobStatus status);
            return status;
        }

        [Fact]
        public void CompanyJobSetsListedWithCountsAndDisplayStatus()
        {
            TestDb.Reset();
            int open = Set(1), done = Set(1), old = Set(1), failed = Set(1);
            Set(2);
            Job(open, PROCESSED);
            Job(open, CREATED_NEW);
            Job(done, ImportComplianceComplete);
            F.SetEDIJobSetStatus(done, EDIJobSetStatus.COMPLETED, "m1");
            Job(failed, ImportComplianceComplete);
            Job(failed, CANCELLED);
            F.SetEDIJobSetStatus(failed, EDIJobSetStatus.COMPLETED, "m1");
            // old has no jobs and is only backdated. It is expected to stay active, but shown as
            // NEW_TRASHABLE.
            Age("edi_job_set", old);

            // Only the two sets not marked COMPLETED are active, listed in creation order; company
            // 2's set is left out.
            Assert.Equal(new[] { open, old }, F.GetActiveEDIJobSetsForCompany(1).ConvertAll(s => s.Id));
            List<EDIJobSet> sets = F.GetEDIJobSetsForCompanyStatus(1, 1);
            // open holds one PROCESSED and one CREATED_NEW job, which is expected to count as one
            // patient imported and one not.
            Assert.Equal((1, 1), (sets[0].PatientsImported, sets[0].PatientsNotImported));
            // Statuses follow creation order. done and failed are both completed, but failed shows
            // COMPLETED_WITH_ERRORS; its CANCELLED job is the only difference between them.
            Assert.Equal(new[] { EDIJobSetDisplayStatus.NEW, EDIJobSetDisplayStatus.COMPLETED, EDIJobSetDisplayStatus.NEW_TRASHABLE,
                EDIJobSetDisplayStatus.COMPLETED_WITH_ERRORS },
                sets.ConvertAll(s => s.DisplayStatus));
        }

        [Fact]
        public void JobSetAddedReadAndUpdated()
        {
            TestDb.Reset();
            int id = Set(7);
            int job = F.AddEDIPatientEntityJob(7, id, "P1", "u", new PatientDT());
            TestDb.Scalar("INSERT INTO edi_patient_creation_queue (job_set_id, data, compression) VALUES ($1, '\\x00', 0)", id);
            F.UpdateEDIJobSetEDIEntityJobCount(id, 3, "u", 7);
            EDIJobSet set = F.GetJobSetInfo(id, "m1");
            Assert.Equal((7, "u", 3, DateTimeKind.Utc), (set.CompanyID, set.Username, set.EDIEntityJobCount, set.CreatedDate.Kind));
            // While the set is open, GetEDIMappingJobSet finds company 7's set. Once the set is
            // COMPLETED it returns null, and completion is also expected to remove the
            // hand-inserted creation-queue row.
            F.GetEDIMappingJobSet(7, out set);
            Assert.Equal(id, set.Id);
            F.GetEDIJobSetPatientDemographicsTransferCount(id, out int count);
            Assert.Equal(1, count);
            Assert.Equal(EDIDataSourceType.JSON, F.GetEDIJobSetDataSourceTypeByEntityJobID(job));

            F.SetEDIJobSetStatus(id, EDIJobSetStatus.COMPLETED, "m1");
            F.GetEDIMappingJobSet(7, out set);
            Assert.Null(set);
            Assert.Equal(0L, TestDb.Scalar("SELECT count(*) FROM edi_patient_creation_queue"));
        }

        [Fact]
        public void PatientEntityJobsAddedListedAndCleared()
        {
            TestDb.Reset();
            int set = Set(1);
            // The set is backdated before its job is added through the facade, and the test then
            // expects it not to be listed as stale.
            Age("edi_job_set", set);
            int job = F.AddEDIPatientEntityJob(1, set, "P1", "u", new PatientDT { BirthDate = new DateTime(1960, 1, 2) });
            Assert.Equal(job, TestDb.Scalar("SELECT id FROM edi_entity_job WHERE birth_date = '1960-01-02' AND status = 0"));
            Assert.Empty(F.GetStaleEDIJobSets(1));
            Assert.True(F.DoesEDIEntityJobExistByEntityID(1, set, "P1"));

            F.SetEDIJobStatus(job, ENTERED_QUEUE);
            F.GetEDIPatientJobs(out List<EDIPatientJob> patientJobs);
            Assert.Equal("P1", Assert.Single(patientJobs).EntityIdentifier);
            F.GetEDIPatientJobs("m1", out patientJobs);
            Assert.Equal(job, Assert.Single(patientJobs).Id);
            F.SetEDIJobStatus(job, PROCESSED);
            F.GetEDIJobsPendingCompliance(set, "m1", out List<EDIJob> jobs);
            Assert.Equal(job, Assert.Single(jobs).Id);

            Assert.True(F.GetEDIInteractionStatus(1, job));
            F.SetEDIEntityJobInteractionDataSuccess(job, false);
            Assert.False(F.GetEDIInteractionStatus(1, job));
            F.ClearEDIEntityJobs(new List<int> { job });
            Assert.False(F.DoesEDIEntityJobExistByEntityID(1, set, "P1"));
        }

        [Fact]
        public void StalledEntityJobsRecoveredByEachOverload()
        {
            TestDb.Reset();
            int set = Set(1), queued = Job(set, ENTERED_QUEUE), processed = Job(set, PROCESSED);
            Job(set, ENTERED_QUEUE);
            Age("edi_entity_job", queued, processed);
            // The plain overload is expected to recover only the aged ENTERED_QUEUE job. The fresh
            // one is under the hour, the PROCESSED one is left alone, and a second call finds
            // nothing.
            Assert.Equal(1, F.RecoverStalledEDIEntityJobs(Hour));
            Assert.Equal(0, F.RecoverStalledEDIEntityJobs(Hour));
            // Given PROCESSED then ENTERED_QUEUE, this overload moves the aged PROCESSED job into
            // ENTERED_QUEUE.
            Assert.Equal(1, F.RecoverStalledEDIEntityJobs(Hour, PROCESSED, ENTERED_QUEUE));
            Assert.Equal(ENTERED_QUEUE, Status(processed));
        }

        [Fact]
        public void FinishedSetsCompletedAndNotified()
        {
            TestDb.Reset();
            int finished = Set(1), busy = Set(1), empty = Set(1);
            // finished has only ImportComplianceComplete and ImportComplianceError jobs, busy has
            // a PROCESSED job, and empty has none. Only finished is expected to be completed, with
            // one notification row added.
            Job(finished, ImportComplianceComplete);
            Job(finished, ImportComplianceError);
            Job(busy, PROCESSED);
            F.ProcessCompletedJobSets();
            EDIJobSet set = F.GetJobSetInfo(finished);
            Assert.True(set.Status == EDIJobSetStatus.COMPLETED && set.UserNotified);
            Assert.Equal(1L, TestDb.Scalar("SELECT count(*) FROM notification WHERE company_id = 1"));

            Age("edi_job_set", finished, busy, empty);
            Assert.Equal(new[] { busy, empty }, F.GetStaleEDIJobSets(1).ConvertAll(s => s.Id));
            F.UpdateEDIJobSetUserNotifiedFlag(busy, true, "u");
            Assert.True(F.GetJobSetInfo(busy).UserNotified);
        }

        [Fact]
        public void RefusedBackwardMoveKeepsStatus()
        {
            TestDb.Reset();
            int set = Set(1), job = Job(set, CREATED_NEW);
            int badJson = Job(set, BAD_JSON_VERSION), cancelled = Job(set, CANCELLED);
            // job jumps from CREATED_NEW to ImportComplianceComplete. The later move back to
            // PROCESSED is expected to be refused, leaving the status unchanged.
            F.SetEDIJobStatus(job, ImportComplianceComplete);
            F.SetEDIJobStatus(job, PROCESSED, "m1");
            // Moving from BAD_JSON_VERSION to PROCESSED, and from CANCELLED to ENTERED_QUEUE, is
            // expected to succeed.
            F.SetEDIJobStatus(badJson, PROCESSED);
            F.SetEDIJobStatus(cancelled, ENTERED_QUEUE, "m1");
            F.GetEDIJobStatus(job, "m1", out EDIJobStatus status, out int setId);
            Assert.Equal((ImportComplianceComplete, set), (status, setId));
            Assert.Equal(new[] { PROCESSED, ENTERED_QUEUE }, new[] { Status(badJson), Status(cancelled) });
        }

        [Fact]
        public void MachineIdLimitsWhatACallReadsOrWrites()
        {
            TestDb.Reset();
            int mine = Set(1), other = Set(1, "m2");
            int myJob = Job(mine, ENTERED_QUEUE), otherJob = Job(other, ENTERED_QUEUE);
            Job(other, PROCESSED);
            Assert.Null(F.GetJobSetInfo(other, "m1"));
            F.GetEDIPatientJobs("m1", out List<EDIPatientJob> patientJobs);
            Assert.Equal(myJob, Assert.Single(patientJobs).Id);
            // other does hold a PROCESSED job, but a call made with m1 is expected to see none of
            // it.
            F.GetEDIJobsPendingCompliance(other, "m1", out List<EDIJob> jobs);
            Assert.Empty(jobs);

            // Both writes name m1 for m2's rows and are expected to change nothing, as the m2 read
            // and the unfiltered set read below confirm.
            F.SetEDIJobStatus(otherJob, PROCESSED, "m1");
            F.SetEDIJobSetStatus(other, EDIJobSetStatus.COMPLETED, "m1");
            Assert.Equal(ENTERED_QUEUE, Status(otherJob, "m2"));
            Assert.Equal(EDIJobSetStatus.NEW, F.GetJobSetInfo(other).Status);
        }

        [Fact]
        public void JobsNotToRecoverStayStalledAndAreLeftOut()
        {
            TestDb.Reset();
            int set = Set(1), recovered = Job(set, ENTERED_QUEUE), kept = Job(set, ENTERED_QUEUE);
            Age("edi_entity_job", recovered, kept);
            // The list names jobs to leave alone, so kept stays stalled and only recovered is
            // returned. The next call, with an empty list, returns kept and not the job already
            // recovered.
            Assert.Equal(new[] { recovered }, F.RecoverStalledEDIEntityJobs(Hour, new List<int> { kept }));
            Assert.Equal(new[] { kept }, F.RecoverStalledEDIEntityJobs(Hour, new List<int>()));
        }
    }
}
