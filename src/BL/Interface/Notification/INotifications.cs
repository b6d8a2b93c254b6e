/*
 * Contract for recording EDI-related notifications for a company.
 */
using Encore.DataContainers.Communications;

namespace Encore.BL.Interface.Notification
{
    public interface INotifications
    {
        void GenerateEDIRelatedNotifications(int companyId, NotificationEvent notificationEvent, NotificationType notificationType);
    }
}
