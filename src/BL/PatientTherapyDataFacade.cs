using System;
using Encore.DataContainers;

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
            throw new NotImplementedException("Issue 7 delivers this");
        }
    }
}
