/*
 * Declares Initialize and a settable NotificationReceived action that takes no arguments.
 */
using System;

namespace NorsaVo.Services
{
    public interface IReminderNotificationManager
    {
        Action NotificationReceived { get; set; }
        void Initialize();
    }
}
