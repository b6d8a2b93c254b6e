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
        /// <summary>Reads a UTF-8 XML Download element (type XmlDownload only) into a PatientTherapyDeviceData.</summary>
        public static PatientTherapyDeviceData ConvertByteArrayToPTD(byte[] data, StoredTherapyDataTypes type)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.Load(new MemoryStream(data));
            }
            catch (XmlException ex)
            {
                throw new TherapyDeviceDataException("The download data is not valid XML: " + ex.Message);
            }
            XmlElement root = document.DocumentElement;
            if (type != StoredTherapyDataTypes.XmlDownload || root.Name != "Download")
            {
                throw new TherapyDeviceDataException("Only an XmlDownload holding a Download element can be converted.");
            }

            PatientTherapyDeviceData ptd = new PatientTherapyDeviceData();
            ptd.SerialNumber = root.GetAttribute("SerialNumber");
            ptd.ModelNumber = root.GetAttribute("ModelNumber");
            ptd.DeviceFirmwareVersion = root.GetAttribute("FirmwareVersion");
            foreach (XmlElement element in root.SelectNodes("Session"))
            {
                TherapySession session = new TherapySession();
                session.Start = ParseUtc(element.GetAttribute("Start"));
                session.TherapySeconds = int.Parse(element.GetAttribute("TherapySeconds"), CultureInfo.InvariantCulture);
                session.BlowerSeconds = int.Parse(element.GetAttribute("BlowerSeconds"), CultureInfo.InvariantCulture);
                ptd.Sessions.Add(session);
            }
            foreach (XmlElement element in root.SelectNodes("Waveform"))
            {
                Waveform waveform = new Waveform();
                waveform.Start = ParseUtc(element.GetAttribute("Start"));
                waveform.Channel = element.GetAttribute("Channel");
                foreach (string sample in element.GetAttribute("Samples").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    waveform.Samples.Add(double.Parse(sample, CultureInfo.InvariantCulture));
                }
                ptd.Waveforms.Add(waveform);
            }
            return ptd;
        }

        /// <summary>Moves each waveform into the session whose span holds its start.</summary>
        public static void IntegrateWaveformDataIntoPTDSessions(PatientTherapyDeviceData ptd)
        {
            foreach (Waveform waveform in ptd.Waveforms.ToArray())
            {
                TherapySession session = ptd.Sessions.Find(s => waveform.Start >= s.Start
                    && waveform.Start <= s.Start.AddSeconds(Math.Max(s.TherapySeconds, s.BlowerSeconds)));
                if (session != null)
                {
                    session.Waveforms.Add(waveform);
                    ptd.Waveforms.Remove(waveform);
                }
            }
        }

        private static DateTime ParseUtc(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
