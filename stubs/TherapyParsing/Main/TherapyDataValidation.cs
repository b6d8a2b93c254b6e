// Stand-in for the outside therapy-parsing library's TherapyDataValidation: a small working replacement written for this project.
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    /// <summary>Checks therapy device data before it is stored.</summary>
    public static class TherapyDataValidation
    {
        /// <summary>Finds a missing serial number and sessions without therapy time.</summary>
        public static ValidationResults ValidateTherapyDeviceData(PatientTherapyDeviceData ptd)
        {
            ValidationResults results = new ValidationResults();
            if (string.IsNullOrWhiteSpace(ptd.SerialNumber))
            {
                results.AddResult(new ValidationResult("The device serial number is missing."));
            }
            foreach (TherapySession session in ptd.Sessions)
            {
                if (session.TherapySeconds <= 0)
                {
                    results.AddResult(new ValidationResult("The session starting " + session.Start.ToString("o") + " has no therapy time."));
                }
            }
            return results;
        }
    }
}
