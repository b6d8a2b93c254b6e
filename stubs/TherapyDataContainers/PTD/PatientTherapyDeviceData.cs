// Stand-in for the outside therapy-data library's PatientTherapyDeviceData: a small working replacement written for this project.
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>Therapy data read from one device.</summary>
    [Serializable]
    public class PatientTherapyDeviceData
    {
        public TransportTypes TransportSource { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public string DeviceFirmwareVersion { get; set; }
        public string ModemEncoreID { get; set; }
        public int DownloadInteractionID { get; set; }
        public List<ChannelSet> ChannelSets { get; set; } = new List<ChannelSet>();
        public List<TherapySession> Sessions { get; set; } = new List<TherapySession>();

        /// <summary>Parsed waveforms not yet moved into a session.</summary>
        public List<Waveform> Waveforms { get; set; } = new List<Waveform>();
    }
}
