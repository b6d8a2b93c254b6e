// Stand-in for the outside therapy-data library's TherapyDeviceDataException: a small working replacement written for this project.
namespace Zentevik.Obtedex.TherapyDataContainers.Exception
{
    /// <summary>Therapy device data that cannot be read.</summary>
    public class TherapyDeviceDataException : System.Exception
    {
        public TherapyDeviceDataException(string message)
            : base(message)
        {
        }
    }
}
