/*
 * Plain record of one entity job in a job set, with its status and priority.
 */
namespace Encore.EDI.DataContainers.Import
{
    public class EDIJob
    {
        public int Id { get; set; }
        public int EDIJobSetID { get; set; }
        public string EntityIdentifier { get; set; }
        public EDIJobStatus Status { get; set; }
        public int Priority { get; set; }
    }
}
