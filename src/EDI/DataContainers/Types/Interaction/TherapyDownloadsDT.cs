using System;
using System.Collections.Generic;

namespace Encore.EDI.DataContainers.Types.Interaction
{
    /// <summary>
    /// A patient's therapy device downloads, as the JSON import sends them.
    /// </summary>
    [Serializable]
    public class TherapyDownloadsDT
    {
        public List<DownloadDT> Downloads { get; set; }
    }
}
