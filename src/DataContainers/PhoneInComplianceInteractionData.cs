/*
 * Carries a phoned-in compliance interaction as flat settable properties with no logic between
 * them. Its sixteen properties match by name and type those of the same-named class in
 * Zentevik.Obtedex.TherapyDataContainers together with its InteractionData base, less
 * InteractionType, so values copy across property by property.
 */
using System;

namespace Encore.DataContainers
{
    /// <summary>
    /// A phone-in compliance interaction: the therapy totals a patient phoned in.
    /// </summary>
    public class PhoneInComplianceInteractionData
    {
        public string Checksum { get; set; }
        public bool ComplianceDataComplete { get; set; }
        public Guid CreatedByPersonGuid { get; set; }
        public int CreatedByPersonID { get; set; }
        public string EntityId { get; set; }
        public int HumidifierSetting { get; set; }
        public int InteractionCompanyID { get; set; }
        public Guid InteractionGUID { get; set; }
        public int InteractionID { get; set; }
        public DateTime InteractionTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int PatientID { get; set; }
        public DateTime TherapyStartDate { get; set; }
        public double TotalBlowerHours { get; set; }
        public int TotalSessions4Hours { get; set; }
        public double TotalTherapyHours { get; set; }
    }
}
