using System;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// One change in a device prescription's history.
    /// </summary>
    public class PrescriptionHistoryDT
    {
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
        public DateTime ChangedDate { get; set; }
    }
}
