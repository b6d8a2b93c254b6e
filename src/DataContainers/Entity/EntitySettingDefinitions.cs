/*
 * Declares shared setting definitions, each a fixed name with a string default. EntitySettings
 * stores and finds settings by Definition.Name, so these instances work as lookup keys, and a
 * setting added under another name is not found through them.
 */
namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// The settings the compliance scores use, with their defaults.
    /// </summary>
    public static class EntitySettingDefinitions
    {
        public static readonly EntitySettingDefinition.SettingDefinition MinimumUsageHours = new EntitySettingDefinition.SettingDefinition("MinimumUsageHours", "4");
        public static readonly EntitySettingDefinition.SettingDefinition MaximumUsageDays = new EntitySettingDefinition.SettingDefinition("MaximumUsageDays", "90");
        public static readonly EntitySettingDefinition.SettingDefinition BaseDaysCompliance = new EntitySettingDefinition.SettingDefinition("BaseDaysCompliance", "30");
        public static readonly EntitySettingDefinition.SettingDefinition MinHoursPerDay = new EntitySettingDefinition.SettingDefinition("MinHoursPerDay", "4");
    }
}
