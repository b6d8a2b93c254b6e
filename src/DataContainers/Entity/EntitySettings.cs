/*
 * Serves IEntitySettings from a dictionary keyed by definition name. Add replaces any setting with
 * the same name, and GetSettingByDefinition throws KeyNotFoundException when no setting of that
 * name was added.
 */
using System.Collections.Generic;

namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// Settings in effect, by definition name.
    /// </summary>
    public class EntitySettings : IEntitySettings
    {
        private readonly Dictionary<string, EntitySettingDefinition> _settings = new Dictionary<string, EntitySettingDefinition>();

        public void Add(EntitySettingDefinition setting)
        {
            this._settings[setting.Definition.Name] = setting;
        }

        public EntitySettingDefinition GetSettingByDefinition(EntitySettingDefinition.SettingDefinition definition)
        {
            return this._settings[definition.Name];
        }
    }
}
