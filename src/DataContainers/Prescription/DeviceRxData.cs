namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A device prescription (Rx) of a patient.
    /// </summary>
    public class DeviceRxData
    {
        public int Id { get; set; }
        public int PatientID { get; set; }
        public string SerialNumber { get; set; }
        public string TherapyMode { get; set; }
        public double Pressure { get; set; }
    }
}
