// Stand-in for the outside therapy-data library's DownloadInfo: a small working replacement written for this project.
using System;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>A device download with its interaction and patient.</summary>
    [Serializable]
    public class DownloadInfo
    {
        private readonly PatientTherapyDeviceData _ptd;

        public DownloadInfo(PatientTherapyDeviceData ptd)
        {
            this._ptd = ptd;
        }

        public PatientTherapyDeviceData PTD
        {
            get { return this._ptd; }
        }

        public int InteractionId { get; set; }
        public int PatientId { get; set; }
    }
}
