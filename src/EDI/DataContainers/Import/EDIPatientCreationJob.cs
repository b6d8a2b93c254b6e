using System;
using Compression;

namespace Encore.EDI.DataContainers.Import
{
    /// <summary>
    /// A queued patient creation of a job set.
    /// </summary>
    public class EDIPatientCreationJob
    {
        public int Id { get; set; }
        public int EDIJobSetID { get; set; }
        public byte[] PatientData { get; set; }
        public CompressionTypes Compression { get; set; }
        public DateTime QueuedDate { get; set; }
    }
}
