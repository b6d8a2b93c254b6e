// Stand-in for the outside therapy-data library's InteractionData: a small working replacement written for this project.
using System;

namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>Common data of a patient interaction.</summary>
    public class InteractionData
    {
        public InteractionTypes InteractionType { get; set; }
        public int PatientID { get; set; }
        public string EntityId { get; set; }
        public int InteractionID { get; set; }
        public Guid InteractionGUID { get; set; }
        public int InteractionCompanyID { get; set; }
        public DateTime InteractionTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public int CreatedByPersonID { get; set; }
        public Guid CreatedByPersonGuid { get; set; }
    }
}
