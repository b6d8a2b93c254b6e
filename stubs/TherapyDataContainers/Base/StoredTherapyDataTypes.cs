// Stand-in for the outside therapy-data library's StoredTherapyDataTypes: a small working replacement written for this project.
namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>Kinds of stored therapy data.</summary>
    public enum StoredTherapyDataTypes
    {
        PatientTherapyDevice,
        XmlDownload
    }
}
