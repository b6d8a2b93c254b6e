// Stand-in for the outside therapy-parsing library's TherapyDataConversion: a small working replacement written for this project.
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    /// <summary>Turns stored download bytes into therapy device data.</summary>
    public static class TherapyDataConversion
    {
        /// <summary>Reads an XML Download element (type XmlDownload only) into a PatientTherapyDeviceData.</summary>
        public static PatientTherapyDeviceData ConvertByteArrayToPTD(byte[] data, StoredTherapyDataTypes type)
        {
            if (type != StoredTherapyDataTypes.XmlDownload)
            {
                throw new TherapyDeviceDataException("Cannot convert stored therapy data of type " + type + "; only XmlDownload is supported.");
            }
            if (data == null || data.Length == 0)
            {
                throw new TherapyDeviceDataException("The XML download data is empty.");
            }

            XmlElement root = LoadRoot(data);
            if (root.LocalName != "Download")
            {
                throw new TherapyDeviceDataException("The XML download root element is '" + root.Name + "', expected 'Download'.");
            }

            PatientTherapyDeviceData ptd = new PatientTherapyDeviceData();
            ptd.SerialNumber = Attribute(root, "SerialNumber");
            ptd.ModelNumber = Attribute(root, "ModelNumber");
            ptd.DeviceFirmwareVersion = Attribute(root, "FirmwareVersion");

            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                if (element.LocalName == "Session")
                {
                    TherapySession session = new TherapySession();
                    session.Start = ParseUtc(element, "Start");
                    session.TherapySeconds = ParseInt(element, "TherapySeconds");
                    session.BlowerSeconds = ParseInt(element, "BlowerSeconds");
                    ptd.Sessions.Add(session);
                }
                else if (element.LocalName == "Waveform")
                {
                    Waveform waveform = new Waveform();
                    waveform.Start = ParseUtc(element, "Start");
                    waveform.Channel = Attribute(element, "Channel");
                    string samples = Attribute(element, "Samples") ?? string.Empty;
                    foreach (string part in samples.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                    {
                        double value;
                        if (!double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            throw new TherapyDeviceDataException("Waveform sample '" + part + "' is not a number.");
                        }
                        waveform.Samples.Add(value);
                    }
                    ptd.Waveforms.Add(waveform);
                }
            }
            return ptd;
        }

        /// <summary>Moves each loose waveform into the session whose span holds its start.</summary>
        public static void IntegrateWaveformDataIntoPTDSessions(PatientTherapyDeviceData ptd)
        {
            if (ptd == null)
            {
                throw new ArgumentNullException(nameof(ptd));
            }
            if (ptd.Waveforms == null || ptd.Sessions == null)
            {
                return;
            }
            for (int i = ptd.Waveforms.Count - 1; i >= 0; i--)
            {
                Waveform waveform = ptd.Waveforms[i];
                foreach (TherapySession session in ptd.Sessions)
                {
                    DateTime end = session.Start.AddSeconds(Math.Max(session.TherapySeconds, session.BlowerSeconds));
                    if (waveform.Start >= session.Start && waveform.Start <= end)
                    {
                        session.Waveforms.Insert(0, waveform);
                        ptd.Waveforms.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        private static XmlElement LoadRoot(byte[] data)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlDocument document = new XmlDocument();
            try
            {
                using (MemoryStream stream = new MemoryStream(data))
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    document.Load(reader);
                }
            }
            catch (XmlException ex)
            {
                throw new TherapyDeviceDataException("The download data is not valid XML: " + ex.Message);
            }
            return document.DocumentElement;
        }

        private static string Attribute(XmlElement element, string name)
        {
            XmlAttribute attribute = element.Attributes[name];
            return attribute == null ? null : attribute.Value;
        }

        private static DateTime ParseUtc(XmlElement element, string name)
        {
            string text = Attribute(element, name);
            DateTime value;
            if (text == null || !DateTime.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out value))
            {
                throw new TherapyDeviceDataException(element.Name + " attribute " + name + " is missing or not a date: '" + text + "'.");
            }
            return DateTime.SpecifyKind(value, DateTimeKind.Utc);
        }

        private static int ParseInt(XmlElement element, string name)
        {
            string text = Attribute(element, name);
            if (text == null)
            {
                return 0;
            }
            int value;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new TherapyDeviceDataException(element.Name + " attribute " + name + " is not a whole number: '" + text + "'.");
            }
            return value;
        }
    }
}
