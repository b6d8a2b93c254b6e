/*
 * Queues a patient for recalculation by inserting one row, timestamped by the database.
 */
using System;
using Encore.DAL.Interface.PatientTherapyData;
using Encore.DataContainers;

namespace Encore.DAL
{
    public class PatientRecalculationDataAccess : IPatientRecalculationDataAccess
    {
        public void AddPatientToRecalculationQueue(int priority, int patientId, RecalculationTypes recalculationType, DateTime? fromDate, DateTime? toDate, string userName)
        {
            // A null fromDate or toDate is stored as NULL, and the recalculation type goes in as
            // its enum's integer.
            SqlHelper.Execute("INSERT INTO patient_recalculation_queue (priority, patient_id, recalculation_type, from_date, to_date, user_name, queued_date) VALUES ($1, $2, $3, $4, $5, $6, now())",
                priority, patientId, recalculationType, fromDate, toDate, userName);
        }
    }
}
