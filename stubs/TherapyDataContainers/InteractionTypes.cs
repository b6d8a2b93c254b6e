// Stand-in for the outside therapy-data library's InteractionTypes: a small working replacement written for this project.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>Kinds of patient interaction.</summary>
    public enum InteractionTypes
    {
        PhoneInCompliance,
        Download
    }
}
