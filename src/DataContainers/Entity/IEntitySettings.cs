namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// The settings in effect for an entity.
    /// </summary>
    public interface IEntitySettings
    {
        EntitySettingDefinition GetSettingByDefinition(EntitySettingDefinition.SettingDefinition definition);
    }
}
