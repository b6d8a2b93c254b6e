/*
 * Lists notification types; the only member, EDI_JOB_SET_COMPLETED, has value 0.
 */
namespace Encore.DataContainers.Communications
{
    public enum NotificationType
    {
        EDI_JOB_SET_COMPLETED
    }
}
