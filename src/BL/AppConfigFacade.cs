/*
 * Resolves setting values for a patient with one query per definition, looking for a value set on
 * the patient, on its office or on its company. The ORDER BY ranks those as 0, 1 and 2, and LIMIT
 * 1 keeps the closest. For example, when the office and the company both set a name and the
 * patient does not, the office value wins. When no row matches, including for an unknown patient,
 * the definition's default is used.
 */
using System.Collections.Generic;
using Encore.DAL;
using Encore.DataContainers.Entity;

namespace Encore.BL
{
    public class AppConfigFacade
    {
        private AppConfigFacade()
        {
        }

        public static AppConfigFacade Factory()
        {
            return new AppConfigFacade();
        }

        /// <summary>
        /// For each definition the value set for the patient, else for its office, else for its
        /// company, else the definition's default.
        /// </summary>
        public IEntitySettings GetEntitySettingsInEffectForPatient(EntitySettingDefinition.SettingDefinition[] definitions, int patientId)
        {
            EntitySettings settings = new EntitySettings();
            foreach (EntitySettingDefinition.SettingDefinition definition in definitions)
            {
                List<string> values = SqlHelper.Query(
                    "SELECT s.value FROM patient p JOIN entity_setting s ON s.name = $2 AND " +
                    "((s.entity_type = 'Patient' AND s.entity_id = p.id) OR (s.entity_type = 'Office' AND s.entity_id = p.office_id) OR (s.entity_type = 'Company' AND s.entity_id = p.company_id)) " +
                    "WHERE p.id = $1 ORDER BY CASE s.entity_type WHEN 'Patient' THEN 0 WHEN 'Office' THEN 1 ELSE 2 END LIMIT 1",
                    reader => reader.GetString(0), patientId, definition.Name);
                settings.Add(new EntitySettingDefinition(definition, values.Count > 0 ? values[0] : definition.DefaultValue));
            }
            return settings;
        }
    }
}
