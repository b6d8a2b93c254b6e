// Stand-in for the outside therapy-data library's ImEncoreVersioned: a small working replacement written for this project.
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.Serialization
{
    /// <summary>Serialized therapy data with its version and type.</summary>
    public class ImEncoreVersioned
    {
        public byte[] SerializedData { get; set; }
        public int Version { get; set; }
        public StoredTherapyDataTypes VersionedType { get; set; }
    }
}
