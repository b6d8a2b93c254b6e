using System;
using Encore.DAL;

namespace Encore.BL
{
    public class PatientFacade
    {
        private PatientFacade()
        {
        }

        public static PatientFacade Factory()
        {
            return new PatientFacade();
        }

        /// <summary>
        /// The hour at which a therapy day starts at the patient's office.
        /// </summary>
        public int GetPatientStartOfDayHour(int patientId)
        {
            return Convert.ToInt32(SqlHelper.Scalar("SELECT o.start_of_day_hour FROM patient p JOIN office o ON o.id = p.office_id WHERE p.id = $1", patientId));
        }
    }
}
