/*
 * Runs the bulk-import facade's queue and storage calls against a live PostgreSQL database and
 * checks each result through the facade and through raw SQL. Each test resets the database and
 * then builds rows with the local helpers in order: Set makes a job set, Job adds an entity job
 * that needs that set id, and Queue attaches a compliance payload through the facade. Compliance
 * jobs stay readable until deleted, while patient creation jobs are handed out once and come back
 * only after stall recovery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Compression;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Prescription;
using Encore.EDI.DataContainers.Import;
using Xunit;

namespace Encore.BulkImport.Tests
{
    public class QueueTests
    {
        private static readonly BulkImportFacade Facade = BulkImportFacade.Factory();

        private static int Set(EDIDataSourceType type)
        {
            // The set belongs to company 7 and user 'ann', and its last_updated_date starts a day
            // back so the first test can see it move to within the last minute.
            return (int)TestDb.Scalar("INSERT INTO edi_job_set (company_id, user_name, data_source_type, last_updated_date) VALUES (7, 'ann', $1, now() - interval '1 day') RETURNING id", (int)type);
        }

        private static int Job(int setId, string entity)
        {
            return (int)TestDb.Scalar("INSERT INTO edi_entity_job (job_set_id, company_id, entity_identifier) VALUES ($1, 7, $2) RETURNING id", setId, entity);
        }

        private static int Queue(int setId, string entity)
        {
            int jobId = Job(setId, entity);
            // The payload is the two bytes 1 and 2, passed as JSON and GZip whatever type the set
            // has; the first test reads these back.
            Facade.InsertEDIComplianceImportJob(jobId, new byte[] { 1, 2 }, EDIDataSourceType.JSON, CompressionTypes.GZip);
            return jobId;
        }

        private static IEnumerable<int> Ids(int amount, bool highPriorityOnly)
        {
            return Facade.GetEDIComplianceImportJobs(amount, highPriorityOnly).Select(j => j.EDIEntityJobID);
        }

        [Fact]
        public void ComplianceImportJobIsQueuedRaisedReadAndDeleted()
        {
            TestDb.Reset();
            int setId = Set(EDIDataSourceType.JSON);
            int jobId = Queue(setId, "P1");
            // Marks the job's interaction data as failed, so AllInteractionDataSuccessful is
            // expected to read false.
            TestDb.Scalar("UPDATE edi_entity_job SET interaction_data_success = false WHERE id = $1", jobId);

            int csvJobId = Queue(Set(EDIDataSourceType.CSV), "P2");

            IList<EDIComplianceImportJob> jobs = Facade.GetEDIComplianceImportJobs(5, false);
            // Reading five returns both jobs, the earlier-queued one first, and the job from a CSV
            // set still reports TherapyDeviceData.
            Assert.Equal(new object[] { csvJobId, EDIComplianceImportJobType.TherapyDeviceData }, new object[] { jobs[1].EDIEntityJobID, jobs[1].ImportJobType });
            EDIComplianceImportJob job = jobs[0];
            Assert.Equal(new object[] { jobId, 7, "P1", false, "ann", CompressionTypes.GZip, EDIComplianceImportJobType.TherapyDeviceData },
                new object[] { job.EDIEntityJobID, job.CompanyID, job.EntityIdentifier, job.AllInteractionDataSuccessful, job.UserName, job.Compression, job.ImportJobType });
            Assert.Equal(new byte[] { 1, 2 }, job.ComplianceData);
            // Queuing raised the job to priority 1; the eleven-job test shows where that stops.
            Assert.Equal(1, TestDb.Scalar("SELECT priority FROM edi_entity_job WHERE id = $1", jobId));
            Assert.Equal(true, TestDb.Scalar("SELECT last_updated_date > now() - interval '1 minute' FROM edi_job_set WHERE id = $1", setId));
            // Asking for zero compliance jobs gives an empty list, whereas zero patient creation
            // jobs gives null.
            Assert.Empty(Facade.GetEDIComplianceImportJobs(0, false));

            Facade.DeleteEDIComplianceImportJob(jobId, "ann");
            // The CSV job comes back again, so reading did not take it off the queue; only the
            // delete removed the first job.
            Assert.Equal(new[] { csvJobId }, Ids(5, false));
        }

        [Fact]
        public void EleventhQueuedJobOfSetKeepsNormalPriority()
        {
            TestDb.Reset();
            int setId = Set(EDIDataSourceType.CSV);
            List<int> jobIds = Enumerable.Range(1, 11).Select(i => Queue(setId, "P" + i)).ToList();
            // count(*) comes back as a bigint, hence 10L; only the first ten jobs of the set were
            // raised.
            Assert.Equal(10L, TestDb.Scalar("SELECT count(*) FROM edi_entity_job WHERE priority = 1"));
            Assert.Equal(0, TestDb.Scalar("SELECT priority FROM edi_entity_job WHERE id = $1", jobIds[10]));
        }

        [Fact]
        public void HighPriorityOnlyGivesNoNormalJobAndToppingUpGivesNoIdTwice()
        {
            TestDb.Reset();
            int setId = Set(EDIDataSourceType.CSV);
            int high = Queue(setId, "P1");
            int normal = Queue(setId, "P2");
            // Drops the second job to priority 0, leaving one high and one normal job in the set.
            TestDb.Scalar("UPDATE edi_entity_job SET priority = 0 WHERE id = $1", normal);

            Assert.Equal(new[] { high }, Ids(5, true));
            // Without the filter the high job comes first and the normal one fills the remaining
            // room, each id once; with room for one, only the high job fits.
            Assert.Equal(new[] { high, normal }, Ids(5, false));
            Assert.Equal(new[] { high }, Ids(1, false));
        }

        [Fact]
        public void PatientCreationJobIsHandedOutOnceAndDeleted()
        {
            TestDb.Reset();
            int setId = Set(EDIDataSourceType.CSV);
            Facade.InsertEDIPatientCreationJob(setId, new byte[] { 3 }, CompressionTypes.None);
            // Reading zero gives null and takes nothing, since the job is still handed out by the
            // next read.
            Assert.Null(Facade.GetEDIPatientCreationJobs(0));

            EDIPatientCreationJob job = Facade.GetEDIPatientCreationJobs(5).Single();
            Assert.Equal(new object[] { setId, CompressionTypes.None, DateTimeKind.Utc }, new object[] { job.EDIJobSetID, job.Compression, job.QueuedDate.Kind });
            Assert.Equal(new byte[] { 3 }, job.PatientData);
            // The job is already handed out, so a second read finds nothing and returns null.
            Assert.Null(Facade.GetEDIPatientCreationJobs(5));

            Facade.DeleteEDIPatientCreationJob(job.Id, "ann");
            // Scalar gives null when no row is found, so the queue table is empty.
            Assert.Null(TestDb.Scalar("SELECT id FROM edi_patient_creation_queue"));
        }

        [Fact]
        public void StalledPatientCreationJobIsHandedOutAgainAfterRecovery()
        {
            TestDb.Reset();
            Facade.InsertEDIPatientCreationJob(Set(EDIDataSourceType.CSV), new byte[] { 3 }, CompressionTypes.None);
            int id = Facade.GetEDIPatientCreationJobs(1).Single().Id;
            // The job was taken moments ago, so nothing is past the one-hour limit.
            Assert.Equal(0, Facade.RecoverStalledEDIPatientCreationJobs(TimeSpan.FromHours(1)));

            // Backdating taken_date by two hours puts the job past the limit; recovery reports one
            // job and the same id is handed out again.
            TestDb.Scalar("UPDATE edi_patient_creation_queue SET taken_date = now() - interval '2 hours'");
            Assert.Equal(1, Facade.RecoverStalledEDIPatientCreationJobs(TimeSpan.FromHours(1)));
            Assert.Equal(id, Facade.GetEDIPatientCreationJobs(1).Single().Id);
        }

        [Fact]
        public void NoteAndDevicePrescriptionAreStored()
        {
            TestDb.Reset();
            Facade.InsertNote(new Note { CompanyID = 7, PatientID = 3, Text = "hello", CreatedBy = "ann" });
            Assert.Equal("7 3 hello ann", TestDb.Scalar("SELECT concat_ws(' ', company_id, patient_id, note_text, created_by) FROM note"));

            DeviceRxData rx = new DeviceRxData { PatientID = 3, SerialNumber = "S1", TherapyMode = "CPAP", Pressure = 9.5 };
            // The queries below find the stored row and its history through rx.Id, which the
            // insert fills.
            Facade.InsertDevicePrecription(rx, new List<PrescriptionHistoryDT> { new PrescriptionHistoryDT { SettingName = "Pressure", SettingValue = "9.5", ChangedDate = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc) } }, "ann");
            Assert.Equal("3 S1 CPAP 9.5 ann", TestDb.Scalar("SELECT concat_ws(' ', patient_id, serial_number, therapy_mode, pressure, created_by) FROM device_rx WHERE id = $1", rx.Id));
            // The ::date cast drops the time of day, so only the calendar day of the UTC midnight
            // given above is compared.
            Assert.Equal("Pressure 9.5 2026-03-01 ann", TestDb.Scalar("SELECT concat_ws(' ', setting_name, setting_value, changed_date::date, created_by) FROM device_rx_history WHERE device_rx_id = $1", rx.Id));
        }
    }
}
