// Stand-in for the outside therapy-data library's ChannelSet: a small working replacement written for this project.
using System;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>A named set of device channels.</summary>
    [Serializable]
    public class ChannelSet
    {
        public string Name { get; set; }
    }
}
