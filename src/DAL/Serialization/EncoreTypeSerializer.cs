/*
 * Turns the XML bytes held by a versioned wrapper back into a PatientTherapyDeviceData object.
 */
using System.IO;
using System.Xml.Serialization;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.Serialization;

namespace Encore.DAL.Serialization
{
    public static class EncoreTypeSerializer
    {
        /// <summary>
        /// Reads therapy device data stored as PatientTherapyDevice (XML of PatientTherapyDeviceData).
        /// </summary>
        public static void DeSerializePTD(ImEncoreVersioned versioned, ref PatientTherapyDeviceData therapyDeviceData)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(PatientTherapyDeviceData));
            using (MemoryStream stream = new MemoryStream(versioned.SerializedData))
            {
                // The result replaces whatever the ref argument held; XML that doesn't fit the
                // type makes XmlSerializer throw InvalidOperationException.
                therapyDeviceData = (PatientTherapyDeviceData)serializer.Deserialize(stream);
            }
        }
    }
}
