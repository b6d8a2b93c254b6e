using System;
using System.Collections.Generic;

namespace Encore.EDI.DataContainers.Import
{
    /// <summary>
    /// A patient with its reminder and interaction mappings.
    /// </summary>
    public class PatientEntityMapping
    {
        public Guid PatientGuid { get; set; }
        public List<EntityMapping> ReminderMappings { get; set; }
        public List<EntityMapping> InteractionMappings { get; set; }
    }
}
