using System;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// Stores therapy device downloads and their sessions.
    /// </summary>
    public static class DataStore
    {
        public static bool InsertXMLTherapyDeviceData(int companyId, XmlDocument download, int patientId, ref int deleteInteractionId, ref string interactionEntityId, ref bool insertTimeout)
        {
            throw new NotImplementedException("Issue 7 delivers this");
        }

        public static void InsertEDITherapyDeviceData(int companyId, DownloadInfo downloadInfo, ref bool insertTimeout, byte[] therapyData, StoredTherapyDataTypes serializedType)
        {
            throw new NotImplementedException("Issue 7 delivers this");
        }

        public static void PublishTherapyDataReceived(int interactionId)
        {
            throw new NotImplementedException("Issue 7 delivers this");
        }
    }
}
