/*
 * Lists notification events; EDI_ACTION is the only member, with value 0.
 */
namespace Encore.DataContainers.Communications
{
    public enum NotificationEvent
    {
        EDI_ACTION
    }
}
