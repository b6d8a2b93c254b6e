// Stand-in for the outside therapy-data library's TransportTypes: a small working replacement written for this project.
namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>How therapy data reached the system.</summary>
    public enum TransportTypes
    {
        Unknown,
        BulkImport
    }
}
