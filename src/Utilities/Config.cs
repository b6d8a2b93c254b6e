using System;
using System.Globalization;

namespace Encore.Utilities
{
    /// <summary>
    /// Settings: a setting is the environment variable of that name, else the default given.
    /// </summary>
    public static class Config
    {
        public static string GetString(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public static int GetInt(string name, int defaultValue)
        {
            int value;
            return int.TryParse(GetString(name, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
