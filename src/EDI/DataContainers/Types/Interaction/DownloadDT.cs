using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.EDI.DataContainers.Types.Interaction
{
    /// <summary>
    /// One therapy device download of an import: its data as stored or raw, and the device.
    /// </summary>
    [Serializable]
    public class DownloadDT
    {
        public string EntityId { get; set; }
        public StoredTherapyDataTypes SerialzedType { get; set; }
        public byte[] TherapyData { get; set; }
        public int Version { get; set; }
        public TransportTypes TransportSource { get; set; }
        public string DeviceSerial { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceFirmwareVersion { get; set; }
        public List<ChannelSet> Channels { get; set; }
    }
}
