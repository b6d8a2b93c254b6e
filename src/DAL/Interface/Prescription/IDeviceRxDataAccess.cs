using System.Collections.Generic;
using Encore.DataContainers.Prescription;

namespace Encore.DAL.Interface.Prescription
{
    public interface IDeviceRxDataAccess
    {
        /// <summary>
        /// Stores the prescription (setting its Id) and its history.
        /// </summary>
        void Save(DeviceRxData deviceRx, string userName, IList<PrescriptionHistoryDT> histories);
    }
}
