/*
 * Pairs a SettingDefinition, which names a setting and gives its string default, with the string
 * Value in effect; GetValue turns that Value into a typed result.
 */
using System;
using System.Globalization;

namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// A setting's definition with the value in effect.
    /// </summary>
    public class EntitySettingDefinition
    {
        /// <summary>
        /// A setting's name and its default value.
        /// </summary>
        public class SettingDefinition
        {
            public SettingDefinition(string name, string defaultValue)
            {
                this.Name = name;
                this.DefaultValue = defaultValue;
            }

            public string Name { get; private set; }
            public string DefaultValue { get; private set; }
        }

        public EntitySettingDefinition(SettingDefinition definition, string value)
        {
            this.Definition = definition;
            this.Value = value;
        }

        public SettingDefinition Definition { get; private set; }
        public string Value { get; private set; }

        /// <summary>
        /// Converts Value with the invariant culture, so "2.5" gives 2.5 as double on any locale;
        /// DefaultValue is not read here, and text that does not parse throws.
        /// </summary>
        public T GetValue<T>()
        {
            return (T)Convert.ChangeType(this.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
