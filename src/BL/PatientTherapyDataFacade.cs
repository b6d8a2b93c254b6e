/*
 * Stores a phone-in interaction's compliance totals as one row and turns any failure into a logged
 * error plus isValid set to false, instead of raising.
 */
using System.Reflection;
using Encore.DAL;
using Encore.DataContainers;
using Encore.Logger;

namespace Encore.BL
{
    public class PatientTherapyDataFacade
    {
        private PatientTherapyDataFacade()
        {
        }

        public static PatientTherapyDataFacade Factory()
        {
            return new PatientTherapyDataFacade();
        }

        /// <summary>
        /// Stores the phone-in's totals; isValid is false when that fails.
        /// </summary>
        public void InsertPhoneInDataDetails(PhoneInComplianceInteractionData phoneIn, int companyId, string userName, ref bool isValid)
        {
            // Every field of the phone-in maps one-to-one to a column, and userName is recorded as
            // created_by.
            try
            {
                SqlHelper.Execute(
                    "INSERT INTO phone_in_compliance (company_id, patient_id, interaction_id, interaction_time, therapy_start_date, total_therapy_hours, total_blower_hours, " +
                    "total_sessions_4_hours, humidifier_setting, compliance_data_complete, checksum, created_by) VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12)",
                    companyId, phoneIn.PatientID, phoneIn.InteractionID, phoneIn.InteractionTime, phoneIn.TherapyStartDate, phoneIn.TotalTherapyHours, phoneIn.TotalBlowerHours,
                    phoneIn.TotalSessions4Hours, phoneIn.HumidifierSetting, phoneIn.ComplianceDataComplete, phoneIn.Checksum, userName);
            }
            catch (System.Exception ex)
            {
                // Every exception is caught here, not just database errors.
                Log.LogError("Could not store the phone-in of interaction " + phoneIn.InteractionID, ex, MethodBase.GetCurrentMethod().DeclaringType);
                // isValid is only ever set to false, so the caller must pass it in as true. For
                // example, passing true and failing the insert leaves it false.
                isValid = false;
            }
        }
    }
}
