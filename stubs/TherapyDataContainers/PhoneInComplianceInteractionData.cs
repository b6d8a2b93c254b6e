// Stand-in for the outside therapy-data library's PhoneInComplianceInteractionData: a small working replacement written for this project.
using System;

namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>Compliance figures phoned in for a patient.</summary>
    public class PhoneInComplianceInteractionData : InteractionData
    {
        public PhoneInComplianceInteractionData()
        {
            this.InteractionType = InteractionTypes.PhoneInCompliance;
        }

        public string Checksum { get; set; }
        public bool ComplianceDataComplete { get; set; }
        public int HumidifierSetting { get; set; }
        public DateTime TherapyStartDate { get; set; }
        public double TotalTherapyHours { get; set; }
        public double TotalBlowerHours { get; set; }
        public int TotalSessions4Hours { get; set; }
    }
}
