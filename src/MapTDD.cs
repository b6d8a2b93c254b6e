/*
 * Turns a downloaded interaction record into patient therapy device data for bulk import, then
 * validates it. A caller sets DownloadInteractionContainer, calls Execute, and then reads
 * TherapyDeviceData. Records stored as the patient therapy device type are deserialized through a
 * versioned wrapper. Other types are converted from their byte array and stamped with device
 * details from the download. Both paths then take the download's channels, are marked as
 * bulk-import sourced, and must pass validation, or an exception is thrown.
 */
using System;
using System.Linq;
using Encore.EDI.DataContainers.Types.Interaction;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.Serialization;
using Encore.DAL.Serialization;
using Zentevik.Obtedex.TherapyParsing.Main;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Encore.DataContainers.Security;
using System.Threading;
using Encore.Logger;
using System.Reflection;
using Encore.Exception;

namespace Encore.BulkImport
{
    public class MapTDD
    {
        #region Field Members

        private DownloadDT _downloadInteractionContainer;
        private PatientTherapyDeviceData _therapyDeviceData;

        #endregion

        #region Properties

        public DownloadDT DownloadInteractionContainer
        {
            get { return _downloadInteractionContainer; }
            set { _downloadInteractionContainer = value; }
        }

        public PatientTherapyDeviceData TherapyDeviceData
        {
            get { return _therapyDeviceData; }
            set { _therapyDeviceData = value; }
        }

        #endregion

        #region Constructors

        public MapTDD()
        {
        }

        #endregion

        #region Methods

        #region Public methods

        /// <summary>
        /// Does nothing when no container has been set, which leaves TherapyDeviceData as it was;
        /// any failure from mapping is rethrown unchanged.
        /// </summary>
        public void Execute()
        {
            if (null != _downloadInteractionContainer)
            {
                try
                {
                    MapPTDD();
                }
                catch 
                {

                    throw;
                }
            }
        }

        #endregion

        #region Private methods

        private void MapPTDD()
        {
            ImEncoreVersioned pushDT;

            if (_downloadInteractionContainer.SerialzedType == Zentevik.Obtedex.TherapyDataContainers.Base.StoredTherapyDataTypes.PatientTherapyDevice)
            {
                // Reset to null before the deserializer receives the field by reference and
                // assigns its result.
                this._therapyDeviceData = null;
                pushDT = new ImEncoreVersioned();
                pushDT.SerializedData = _downloadInteractionContainer.TherapyData;
                pushDT.Version = _downloadInteractionContainer.Version;
                pushDT.VersionedType = Zentevik.Obtedex.TherapyDataContainers.Base.StoredTherapyDataTypes.PatientTherapyDevice;

                EncoreTypeSerializer.DeSerializePTD(pushDT, ref this._therapyDeviceData);
            }
            else
            {
                // Only this branch copies transport source, serial, model and firmware from the
                // download and clears the modem ID; the deserialized branch keeps whatever the
                // stored data carried.
                this._therapyDeviceData = TherapyDataConversion.ConvertByteArrayToPTD(this._downloadInteractionContainer.TherapyData, this._downloadInteractionContainer.SerialzedType);

                _therapyDeviceData.TransportSource = _downloadInteractionContainer.TransportSource;
                _therapyDeviceData.SerialNumber = this._downloadInteractionContainer.DeviceSerial;
                _therapyDeviceData.ModelNumber = this._downloadInteractionContainer.DeviceModel;
                _therapyDeviceData.DeviceFirmwareVersion = this._downloadInteractionContainer.DeviceFirmwareVersion;
                _therapyDeviceData.ModemEncoreID = null;
            }

            _therapyDeviceData.ChannelSets = this._downloadInteractionContainer.Channels;

            // Waveform integration runs only for converted data, never for data deserialized as
            // the patient therapy device type.
            if (this._downloadInteractionContainer.SerialzedType != Zentevik.Obtedex.TherapyDataContainers.Base.StoredTherapyDataTypes.PatientTherapyDevice)
            {
                TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(this._therapyDeviceData);
            }

            // Set after both branches, so it overrides any transport source copied from the
            // download above.
            _therapyDeviceData.TransportSource = Zentevik.Obtedex.TherapyDataContainers.Base.TransportTypes.BulkImport;

            //verify that our new therapy device data is valid
            ValidationResults results = TherapyDataValidation.ValidateTherapyDeviceData(_therapyDeviceData);

            if (!results.IsValid)
            {
                // The cast requires the current thread's identity to be an EncoreIdentity;
                // otherwise it throws before anything is logged.
                EncoreIdentity encoreUser = (EncoreIdentity)Thread.CurrentPrincipal.Identity;

                Log.LogError("Error Mapping Download Interaction - username:" + encoreUser.Name + ", companyid: " + encoreUser.CompanyId.ToString() + ", entityID: " + _therapyDeviceData.DownloadInteractionID, MethodBase.GetCurrentMethod().DeclaringType);
                // Each validation message goes to the debug log, while the summary line above goes
                // to the error log.
                foreach (ValidationResult result in results)
                {
                    Log.LogDebug(result.Message, MethodBase.GetCurrentMethod().DeclaringType);
                }

                throw new EncoreNetException("Created TherapyDeviceData from DownloadInteraction Container is not valid");
            }
        }

        #endregion

        #endregion
    }
}
