// Stand-in for the outside therapy-data library's TherapySession: a small working replacement written for this project.
using System;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>One therapy session of a device.</summary>
    [Serializable]
    public class TherapySession
    {
        public DateTime Start { get; set; }
        public int TherapySeconds { get; set; }
        public int BlowerSeconds { get; set; }
        public List<Waveform> Waveforms { get; set; } = new List<Waveform>();
    }
}
