/*
 * Checks how therapy sessions become daily summary rows and how those become quick and usage
 * scores on the patient. Each test resets the database, creates a patient in its own office with a
 * time-zone offset and start-of-day hour, inserts one session per day, and summarizes before
 * scoring, as the Score helper does. Results are compared as slash-joined strings read from the
 * patient and daily summary tables, and entity_setting rows for a company or patient change the
 * thresholds.
 */
using System;
using System.Security.Principal;
using System.Threading;
using Encore.DataContainers.Security;
using Xunit;

namespace Encore.BulkImport.Tests
{
    public class ScoreTests
    {
        /// <summary>
        /// 13:00 UTC is past the noon start of day at offset 0, so each session lands on its own
        /// calendar day.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2026, 3, 1, 13, 0, 0, DateTimeKind.Utc);

        private static int Patient(double offset, int startHour)
        {
            return TestDb.Patient(1, TestDb.Office(1, offset, startHour), Guid.NewGuid());
        }

        // One session a day from the first start on; blower one minute longer than therapy.
        private static void Sessions(int patientId, DateTime first, int days, int seconds)
        {
            // generate_series(0, days - 1) yields one row per day, so days = 2 gives offsets of 0
            // and 1 day; every row reuses interaction id 1.
            TestDb.Scalar("INSERT INTO therapy_session (patient_id, interaction_id, start_time, therapy_seconds, blower_seconds) " +
                "SELECT $1, 1, $2 + g * interval '1 day', $4, $4 + 60 FROM generate_series(0, $3 - 1) g", patientId, first, days, seconds);
        }

        private static void Setting(string entityType, int entityId, string name, string value)
        {
            TestDb.Scalar("INSERT INTO entity_setting (entity_type, entity_id, name, value) VALUES ($1, $2, $3, $4)", entityType, entityId, name, value);
        }

        // Summarizes, scores and returns "quick/usage/total/user".
        private static string Score(int patientId)
        {
            BulkImportFacade.Factory().UpdateAllPatientSummarizedData(patientId);
            new PatientQuickAndUsageScoreCalculation().CalculatePatientQuickAndUsageScores(patientId, "nurse");
            return Stored(patientId);
        }

        private static string Stored(int patientId)
        {
            // PostgreSQL's format prints NULL as an empty string, so a missing quick score shows
            // as a leading slash, as in /100/29/nurse.
            return (string)TestDb.Scalar("SELECT format('%s/%s/%s/%s', quick_score, usage_score, usage_total_days, scored_by) FROM patient WHERE id = $1", patientId);
        }

        private static string Summary(int patientId)
        {
            // updated_by stays NULL unless a user was passed, leaving nothing after a day's last
            // slash.
            return (string)TestDb.Scalar("SELECT string_agg(format('%s=%s/%s/%s', usage_date, therapy_seconds, blower_seconds, updated_by), ' ' ORDER BY usage_date) " +
                "FROM patient_daily_summary WHERE patient_id = $1", patientId);
        }

        [Fact]
        public void UpdateAllPatientSummarizedDataRebuildsDailySumsFromSessions()
        {
            TestDb.Reset();
            int patientId = Patient(0, 12);
            Sessions(patientId, Start, 2, 3600);
            Sessions(patientId, Start.AddHours(5), 1, 7200);

            BulkImportFacade.Factory().UpdateAllPatientSummarizedData(patientId);
            // The first day sums 3600 and 7200 into 10800 therapy seconds, and 3660 plus 7260 into
            // 10920 blower seconds.
            Assert.Equal("2026-03-01=10800/10920/ 2026-03-02=3600/3660/", Summary(patientId));

            TestDb.Scalar("DELETE FROM therapy_session WHERE therapy_seconds = 7200");
            BulkImportFacade.Factory().UpdateAllPatientSummarizedData(patientId, "importer");
            // With the 7200-second session gone the first day drops to 3600, so the summary is
            // rebuilt rather than added to, and the given user is stored.
            Assert.Equal("2026-03-01=3600/3660/importer 2026-03-02=3600/3660/importer", Summary(patientId));
        }

        [Fact]
        public void ScoresOf21QualifyingDaysOf30AreStoredForCurrentOrGivenUser()
        {
            TestDb.Reset();
            int patientId = Patient(0, 12);
            Sessions(patientId, Start, 21, 14400);
            // Nine days fall one second short of four hours; the expected 70 is 21 qualifying days
            // out of 30.
            Sessions(patientId, Start.AddDays(21), 9, 14399);
            BulkImportFacade.Factory().UpdateAllPatientSummarizedData(patientId);

            // Without a user argument the current principal's name is stored; the finally block
            // clears it so later tests don't inherit it.
            Thread.CurrentPrincipal = new GenericPrincipal(new EncoreIdentity("clinician", 1), null);
            try
            {
                new PatientQuickAndUsageScoreCalculation().CalculatePatientQuickAndUsageScores(patientId);
                Assert.Equal("70/70/30/clinician", Stored(patientId));
            }
            finally
            {
                Thread.CurrentPrincipal = null;
            }

            new PatientQuickAndUsageScoreCalculation().CalculatePatientQuickAndUsageScores(patientId, "nurse");
            Assert.Equal("70/70/30/nurse", Stored(patientId));
        }

        [Fact]
        public void HistoryShorterThanBaseDaysGivesNoQuickScore()
        {
            TestDb.Reset();
            int patientId = Patient(0, 12);
            Sessions(patientId, Start, 29, 14400);
            // Twenty-nine days is one short of the 30 the other tests use, so the quick score
            // stays empty while usage is 100 over 29 days.
            Assert.Equal("/100/29/nurse", Score(patientId));
        }

        [Fact]
        public void HistoryLongerThanMaximumUsageDaysMakesThatMaximumTheUsageTotal()
        {
            TestDb.Reset();
            int patientId = Patient(0, 12);
            Setting("Company", 1, "MaximumUsageDays", "10");
            Sessions(patientId, Start, 5, 0);
            Sessions(patientId, Start.AddDays(5), 10, 14400);
            // Fifteen days are capped at ten; the last ten all have four hours, so usage is 100.
            Assert.Equal("/100/10/nurse", Score(patientId));
        }

        [Fact]
        public void PatientSettingWinsOverCompanySetting()
        {
            TestDb.Reset();
            int patientId = Patient(0, 12);
            Setting("Company", 1, "MinHoursPerDay", "8");
            Setting("Patient", patientId, "MinHoursPerDay", "2");
            Sessions(patientId, Start, 30, 7200);
            // Two-hour sessions meet the patient's 2 but not the company's 8; the quick score of
            // 100 shows the patient value applied, while usage stays 0.
            Assert.Equal("100/0/30/nurse", Score(patientId));
        }

        [Fact]
        public void SessionBeforeStartOfDayHourCountsOnPreviousTherapyDay()
        {
            TestDb.Reset();
            int patientId = Patient(-5, 12);
            // 07:00 UTC is 02:00 local on March 1st, before noon: therapy day February 28th.
            Sessions(patientId, new DateTime(2026, 3, 1, 7, 0, 0, DateTimeKind.Utc), 1, 14400);
            // 18:00 UTC is 13:00 local, past the noon start, so this session stays on its own
            // calendar day.
            Sessions(patientId, new DateTime(2026, 3, 1, 18, 0, 0, DateTimeKind.Utc), 1, 14400);

            Assert.Equal("/100/2/nurse", Score(patientId));
            Assert.Equal("2026-02-28=14400/14460/ 2026-03-01=14400/14460/", Summary(patientId));
        }
    }
}
