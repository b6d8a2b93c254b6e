using System;

namespace Encore.EDI.DataContainers.Import
{
    /// <summary>
    /// Maps an import file's entity id to this system's record: EAId (0 when none), EAGuid
    /// (Guid.Empty when none), EAPatientGuid the owning patient of reminder and interaction mappings.
    /// </summary>
    public class EntityMapping
    {
        public EntityType EntityType { get; set; }
        public string EntityId { get; set; }
        public int EAId { get; set; }
        public Guid EAGuid { get; set; }
        public Guid EAPatientGuid { get; set; }
        public int EDIJobSetID { get; set; }
    }
}
