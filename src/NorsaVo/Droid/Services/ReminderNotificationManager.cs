/*
 * Forwards Android notification intents to a shared callback for the dependency service. The first
 * instance constructed becomes the static Instance. The static ReceiveNotificationFromIntent then
 * filters each intent through SoundReminderService and invokes that instance's
 * NotificationReceived.
 */
using System;
using Android.App;
using Android.Content;
using Plugin.FirebasePushNotification;
using NorsaVo.Services;
using Context = Android.Content.Context;

[assembly: Xamarin.Forms.Dependency(typeof(NorsaVo.Droid.Services.ReminderNotificationManager))]
namespace NorsaVo.Droid.Services
{
    public class ReminderNotificationManager : IReminderNotificationManager
    {
        #region Properties
        public Action NotificationReceived { get; set; }
        public static ReminderNotificationManager Instance { get; private set; }
        #endregion

        #region Constructor
        public ReminderNotificationManager()
        {
            Initialize();
        }
        #endregion

        #region Methods

        public void Initialize()
        {
            // Only the first instance is kept, so a callback set on any later instance is never
            // reached from the static handler.
            if (Instance == null)
                Instance = this;
        }

        public static void ReceiveNotificationFromIntent(Intent intent)
        {
            if (intent?.Extras != null)
            {
                // Intents with extras that are not sound reminders are dropped here.
                if (!SoundReminderService.IsSoundReminderNotification(intent))
                    return;

                // This does nothing if no instance exists yet or no callback is assigned.
                Instance?.NotificationReceived?.Invoke();
            }
        }

        #endregion
    }
}
