/*
 * Reads the start of a patient's first therapy session and writes usage and quick scores onto the
 * patient row.
 */
using System;
using Encore.DAL.Interface;

namespace Encore.DAL
{
    public class PatientTherapyDataDataAccess : IPatientTherapyDataDataAccess
    {
        public DateTime? GetFirstUsageDateByPatient(int patientId)
        {
            // min over no rows is NULL, which Scalar turns into null, so a patient without
            // sessions gets null.
            return (DateTime?)SqlHelper.Scalar("SELECT min(start_time) FROM therapy_session WHERE patient_id = $1", patientId);
        }

        public void UpdateQuickAndUsageScores(int patientId, int? usageScore, int? usageTotalDays, int? quickScore, string userName, DateTime? time)
        {
            // A null score clears its column. A null time stores the current UTC time from the
            // application clock, not the database's.
            SqlHelper.Execute("UPDATE patient SET usage_score = $2, usage_total_days = $3, quick_score = $4, scored_by = $5, scored_date = $6 WHERE id = $1",
                patientId, usageScore, usageTotalDays, quickScore, userName, time ?? DateTime.UtcNow);
        }
    }
}
