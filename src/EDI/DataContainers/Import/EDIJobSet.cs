/*
 * Plain record of a job set: owning company, user and machine, a Status kept separately from the
 * DisplayStatus, the data source, counts of entity jobs and of patients imported or not, the
 * notified flag and timestamps. Nothing in this class keeps the counts or the two statuses
 * consistent.
 */
using System;

namespace Encore.EDI.DataContainers.Import
{
    /// <summary>
    /// A set of entity jobs that one user imports for a company.
    /// </summary>
    public class EDIJobSet
    {
        public int Id { get; set; }
        public int CompanyID { get; set; }
        public string Username { get; set; }
        public string MachineID { get; set; }
        public EDIJobSetStatus Status { get; set; }
        public EDIJobSetDisplayStatus DisplayStatus { get; set; }
        public EDIDataSourceType DataSourceType { get; set; }
        public int EDIEntityJobCount { get; set; }
        public bool UserNotified { get; set; }
        public int PatientsImported { get; set; }
        public int PatientsNotImported { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastUpdatedDate { get; set; }
    }
}
