using System;
using System.Globalization;
using System.Xml;

namespace Encore.Utilities
{
    public static class Utility
    {
        /// <summary>
        /// The first child element of the node with that name, or null.
        /// </summary>
        public static XmlNode GetChildNode(XmlNode node, string name)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// The number in the text read with the invariant culture, or 0 when it is not a number.
        /// </summary>
        public static double GetSafeDouble(string value)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// The local time of a UTC time at a time-zone offset in hours.
        /// </summary>
        public static DateTime ToLocalTime(DateTime utcTime, double timeZoneOffset)
        {
            return utcTime.AddHours(timeZoneOffset);
        }
    }
}
