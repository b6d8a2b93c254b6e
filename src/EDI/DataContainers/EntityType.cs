namespace Encore.EDI.DataContainers
{
    /// <summary>
    /// Kinds of entity an import file maps to this system's records.
    /// </summary>
    public enum EntityType
    {
        Patient1_0,
        Interaction2_1PhoneIn,
        Interaction2_1Download,
        Reminder1_0,
        MLEVENTS,
        MASKFITTING,
        RX
    }
}
