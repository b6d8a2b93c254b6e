/*
 * Implements INotifications by inserting one notification row per call, timestamped by the
 * database. No check for repeats is made here.
 */
using Encore.BL.Interface.Notification;
using Encore.DAL;
using Encore.DataContainers.Communications;

namespace Encore.BL
{
    public class Notifications : INotifications
    {
        /// <summary>
        /// Stores one notification for the company.
        /// </summary>
        public void GenerateEDIRelatedNotifications(int companyId, NotificationEvent notificationEvent, NotificationType notificationType)
        {
            SqlHelper.Execute("INSERT INTO notification (company_id, event, type, created_date) VALUES ($1, $2, $3, now())",
                companyId, notificationEvent, notificationType);
        }
    }
}
