// Stand-in for the outside therapy-parsing library's EDIComplianceAssign: a small working replacement written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>Sorts the children of an export's Interactions node into phone-in interactions and download documents.</summary>
    public class EDIComplianceAssign
    {
        private readonly XmlNode _interactionsNode;
        private readonly IList<InteractionData> _interactions;
        private readonly IList<XmlDocument> _downloads;
        private readonly double _utcBias;

        /// <summary>utcBias is in minutes: UTC = local + utcBias.</summary>
        public EDIComplianceAssign(XmlNode interactionsNode, IList<InteractionData> interactions, IList<XmlDocument> downloads, double utcBias)
        {
            this._interactionsNode = interactionsNode;
            this._interactions = interactions;
            this._downloads = downloads;
            this._utcBias = utcBias;
        }

        /// <summary>Adds each PhoneInCompliance child to the interactions and each Download child to the downloads.</summary>
        public void Assign()
        {
            foreach (XmlElement element in this._interactionsNode.SelectNodes("PhoneInCompliance"))
            {
                PhoneInComplianceInteractionData phoneIn = new PhoneInComplianceInteractionData();
                phoneIn.EntityId = element.GetAttribute("EntityID");
                DateTime localTime = DateTime.Parse(element.GetAttribute("InteractionTime"), CultureInfo.InvariantCulture);
                phoneIn.InteractionTime = DateTime.SpecifyKind(localTime.AddMinutes(this._utcBias), DateTimeKind.Utc);
                phoneIn.TherapyStartDate = DateTime.Parse(element.GetAttribute("TherapyStartDate"), CultureInfo.InvariantCulture).Date;
                phoneIn.TotalTherapyHours = Number(element, "TotalTherapyHours");
                phoneIn.TotalBlowerHours = Number(element, "TotalBlowerHours");
                phoneIn.TotalSessions4Hours = (int)Number(element, "TotalSessions4Hours");
                phoneIn.ComplianceDataComplete = element.GetAttribute("ComplianceDataComplete") == "true";
                this._interactions.Add(phoneIn);
            }
            foreach (XmlElement element in this._interactionsNode.SelectNodes("Download"))
            {
                XmlDocument download = new XmlDocument();
                download.AppendChild(download.ImportNode(element, true));
                this._downloads.Add(download);
            }
        }

        private static double Number(XmlElement element, string name)
        {
            string text = element.GetAttribute(name);
            return text.Length == 0 ? 0 : double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
