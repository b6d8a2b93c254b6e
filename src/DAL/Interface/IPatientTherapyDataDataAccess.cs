using System;

namespace Encore.DAL.Interface
{
    public interface IPatientTherapyDataDataAccess
    {
        /// <summary>
        /// The start of the patient's earliest therapy session, or null.
        /// </summary>
        DateTime? GetFirstUsageDateByPatient(int patientId);

        /// <summary>
        /// Stores the scores on the patient; a null time stores now.
        /// </summary>
        void UpdateQuickAndUsageScores(int patientId, int? usageScore, int? usageTotalDays, int? quickScore, string userName, DateTime? time);
    }
}
