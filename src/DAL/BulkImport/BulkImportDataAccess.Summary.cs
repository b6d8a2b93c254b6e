namespace Encore.DAL
{
    public partial class BulkImportDataAccess
    {
        #region Summarized therapy data

        /// <summary>
        /// Rebuilds the patient's daily summary from the stored sessions.
        /// </summary>
        public void UpdateAllPatientSummarizedData(int patientId)
        {
            UpdateAllPatientSummarizedData(patientId, null);
        }

        /// <summary>
        /// Rebuilds the patient's daily summary from the stored sessions: a session counts on the
        /// day of its start at the office's offset, less the office's start-of-day hour.
        /// </summary>
        public void UpdateAllPatientSummarizedData(int patientId, string userName)
        {
            SqlHelper.Execute("DELETE FROM patient_daily_summary WHERE patient_id = $1", patientId);
            SqlHelper.Execute(
                "INSERT INTO patient_daily_summary (patient_id, usage_date, therapy_seconds, blower_seconds, updated_by) " +
                "SELECT $1, ((s.start_time AT TIME ZONE 'UTC') + (o.time_zone_offset - o.start_of_day_hour) * interval '1 hour')::date, " +
                "sum(s.therapy_seconds), sum(s.blower_seconds), $2::text " +
                "FROM therapy_session s JOIN patient p ON p.id = s.patient_id JOIN office o ON o.id = p.office_id " +
                "WHERE s.patient_id = $1 GROUP BY 2",
                patientId, userName);
        }

        #endregion
    }
}
