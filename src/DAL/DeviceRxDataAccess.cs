/*
 * Writes a device prescription and its setting history: the prescription row first, then one
 * history row per entry, each keyed by the prescription's returned id. These are separate
 * statements, so they commit together only inside a DALTransaction.
 */
using System;
using System.Collections.Generic;
using Encore.DAL.Interface.Prescription;
using Encore.DataContainers.Prescription;

namespace Encore.DAL
{
    public class DeviceRxDataAccess : IDeviceRxDataAccess
    {
        /// <summary>
        /// Stores the prescription, setting its Id, and each of its history rows.
        /// </summary>
        public void Save(DeviceRxData deviceRx, string userName, IList<PrescriptionHistoryDT> histories)
        {
            // Convert.ToInt32 accepts the id whatever integer type RETURNING yields.
            deviceRx.Id = Convert.ToInt32(SqlHelper.Scalar(
                "INSERT INTO device_rx (patient_id, serial_number, therapy_mode, pressure, created_by, created_date) VALUES ($1, $2, $3, $4, $5, now()) RETURNING id",
                deviceRx.PatientID, deviceRx.SerialNumber, deviceRx.TherapyMode, deviceRx.Pressure, userName));
            // A null history list stores the prescription alone.
            if (histories != null)
            {
                foreach (PrescriptionHistoryDT history in histories)
                {
                    SqlHelper.Execute("INSERT INTO device_rx_history (device_rx_id, setting_name, setting_value, changed_date, created_by) VALUES ($1, $2, $3, $4, $5)",
                        deviceRx.Id, history.SettingName, history.SettingValue, history.ChangedDate, userName);
                }
            }
        }
    }
}
