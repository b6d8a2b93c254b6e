// Stand-in for the outside therapy-parsing library's EDIComplianceAssign: a small working replacement written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Exception;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>Sorts the children of an Interactions node into compliance interactions and download documents.</summary>
    public class EDIComplianceAssign
    {
        private readonly XmlNode _interactionsNode;
        private readonly IList<InteractionData> _interactions;
        private readonly IList<XmlDocument> _downloads;
        private readonly double _utcBias;

        /// <summary>utcBias is in minutes: UTC = local + utcBias.</summary>
        public EDIComplianceAssign(XmlNode interactionsNode, IList<InteractionData> interactions, IList<XmlDocument> downloads, double utcBias)
        {
            this._interactionsNode = interactionsNode ?? throw new ArgumentNullException(nameof(interactionsNode));
            this._interactions = interactions ?? throw new ArgumentNullException(nameof(interactions));
            this._downloads = downloads ?? throw new ArgumentNullException(nameof(downloads));
            this._utcBias = utcBias;
        }

        /// <summary>Adds each PhoneInCompliance child to the interactions and each Download child to the downloads.</summary>
        public void Assign()
        {
            foreach (XmlNode node in this._interactionsNode.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                if (element.LocalName == "PhoneInCompliance")
                {
                    this._interactions.Add(this.ReadCompliance(element));
                }
                else if (element.LocalName == "Download")
                {
                    XmlDocument document = new XmlDocument();
                    document.AppendChild(document.ImportNode(element, true));
                    this._downloads.Add(document);
                }
            }
        }

        private PhoneInComplianceInteractionData ReadCompliance(XmlElement element)
        {
            PhoneInComplianceInteractionData data = new PhoneInComplianceInteractionData();
            data.EntityId = Attribute(element, "EntityID");
            data.Checksum = Attribute(element, "Checksum");
            string time = Attribute(element, "InteractionTime");
            if (time != null)
            {
                DateTime local = ParseDate(time, "InteractionTime");
                data.InteractionTime = DateTime.SpecifyKind(local.AddMinutes(this._utcBias), DateTimeKind.Utc);
            }
            string start = Attribute(element, "TherapyStartDate");
            if (start != null)
            {
                data.TherapyStartDate = ParseDate(start, "TherapyStartDate").Date;
            }
            data.TotalTherapyHours = ParseDouble(element, "TotalTherapyHours");
            data.TotalBlowerHours = ParseDouble(element, "TotalBlowerHours");
            data.TotalSessions4Hours = (int)ParseDouble(element, "TotalSessions4Hours");
            data.HumidifierSetting = (int)ParseDouble(element, "HumidifierSetting");
            data.ComplianceDataComplete = ParseBool(element, "ComplianceDataComplete");
            return data;
        }

        private static string Attribute(XmlElement element, string name)
        {
            XmlAttribute attribute = element.Attributes[name];
            return attribute == null ? null : attribute.Value;
        }

        private static DateTime ParseDate(string text, string name)
        {
            DateTime value;
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value))
            {
                throw Failure(name, text);
            }
            return value;
        }

        private static double ParseDouble(XmlElement element, string name)
        {
            string text = Attribute(element, name);
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }
            double value;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw Failure(name, text);
            }
            return value;
        }

        private static bool ParseBool(XmlElement element, string name)
        {
            string text = Attribute(element, name);
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            text = text.Trim();
            bool value;
            if (text == "1" || text == "0")
            {
                return text == "1";
            }
            if (!bool.TryParse(text, out value))
            {
                throw Failure(name, text);
            }
            return value;
        }

        private static XMLImportException Failure(string name, string text)
        {
            return new XMLImportException("PhoneInCompliance attribute " + name + " cannot be read: '" + text + "'.",
                XMLImportException.ErrorCodes.PARSE_FAILURE);
        }
    }
}
