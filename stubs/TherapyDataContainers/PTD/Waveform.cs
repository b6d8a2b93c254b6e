// Stand-in for the outside therapy-data library's Waveform: a small working replacement written for this project.
using System;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>Samples of one channel from a start time.</summary>
    [Serializable]
    public class Waveform
    {
        public DateTime Start { get; set; }
        public string Channel { get; set; }
        public List<double> Samples { get; set; } = new List<double>();
    }
}
