/*
 * Carries one queued compliance import: the entity job and company it belongs to, the user, and
 * the payload bytes. Compression records how those bytes are packed, so ComplianceData must be
 * read together with it.
 */
using Compression;

namespace Encore.EDI.DataContainers.Import
{
    /// <summary>
    /// A queued compliance import of one entity job.
    /// </summary>
    public class EDIComplianceImportJob
    {
        public int EDIEntityJobID { get; set; }
        public int CompanyID { get; set; }
        public string EntityIdentifier { get; set; }
        public bool AllInteractionDataSuccessful { get; set; }
        public string UserName { get; set; }
        public byte[] ComplianceData { get; set; }
        public CompressionTypes Compression { get; set; }
        public EDIComplianceImportJobType ImportJobType { get; set; }
    }
}
