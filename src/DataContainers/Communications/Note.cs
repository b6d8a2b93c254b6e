namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// A note on a patient.
    /// </summary>
    public class Note
    {
        public int CompanyID { get; set; }
        public int PatientID { get; set; }
        public string Text { get; set; }
        public string CreatedBy { get; set; }
    }
}
