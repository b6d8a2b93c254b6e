namespace Encore.DataContainers
{
    public enum RecalculationTypes
    {
        AllPreCalculatedLogDataAndRules
    }
}
