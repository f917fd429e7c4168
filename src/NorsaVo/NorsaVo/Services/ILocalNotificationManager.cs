/*
 * Declares local notifications that can be sent with an optional time, received, deleted or shown,
 * with events for receipt and deletion. LocalNotificationEventArgs carries a notification's title
 * and message.
 */
using System;

namespace NorsaVo.Services
{
    public interface ILocalNotificationManager
    {
        event EventHandler NotificationReceived;
        event EventHandler NotificationDeleted;
        void Initialize();
        void SendNotification(string title, string message, DateTime? notifyTime = null);
        void ReceiveNotification(string title, string message);
        void DeleteNotification(string title, string message);
        void Show(string title, string message);
    }

    public class LocalNotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
