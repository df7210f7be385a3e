// Stands in for Simple Android Notifications (Assets.SimpleAndroidNotifications), the device's local
// notifications: it keeps what is scheduled (a list a test can read) and cancels on request.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Bell, Custom }

    public class ScheduledNotification
    {
        public int id;
        public DateTime fireTime;
        public string title;
        public string message;
        public Color smallIconColor;
        public NotificationIcon smallIcon;
    }

    public static class NotificationManager
    {
        public static readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        static int lastId;

        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell)
        {
            ScheduledNotification notification = new ScheduledNotification
            {
                id = ++lastId,
                fireTime = DateTime.Now + delay,
                title = title,
                message = message,
                smallIconColor = smallIconColor,
                smallIcon = smallIcon
            };
            // Nothing is posted and entries stay after fireTime passes, while the library has
            // Android show the notification once the delay is over.
            scheduled.Add(notification);
            return notification.id;
        }

        public static void CancelAll()
        {
            scheduled.Clear();
        }
    }
}
