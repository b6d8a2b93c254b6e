/*
 * Declares queuing a patient for one type of recalculation, with a priority, an optional date
 * range and the requesting user.
 */
using System;
using Encore.DataContainers;

namespace Encore.DAL.Interface.PatientTherapyData
{
    public interface IPatientRecalculationDataAccess
    {
        void AddPatientToRecalculationQueue(int priority, int patientId, RecalculationTypes recalculationType, DateTime? fromDate, DateTime? toDate, string userName);
    }
}
