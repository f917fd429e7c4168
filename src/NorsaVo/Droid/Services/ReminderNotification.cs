/*
 * Posts one notification per Show call through the system NotificationManager, and on API 26 and
 * later registers the reminder channel first. The static counter serves as both the pending
 * intent's request code and the notification id, then advances, so each reminder keeps its own tap
 * intent and its own notification.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;

namespace NorsaVo.Droid.Services
{
    /// <summary>
    /// Shows the notification of a TV reminder. Its tap intent opens MainActivity with the
    /// sound-reminder tag, which ReminderNotificationManager hands on as NotificationReceived.
    /// </summary>
    public class ReminderNotification
    {
        const string defaultChannelId = "defaultReminderNotificationChannelId";
        const string defaultChannelName = "Default NorsaVo reminder channel";

        // Ids of their own, so a reminder never replaces a local notification.
        static int messageId = 1000;

        public void Show(string title, string message)
        {
            Context context = Application.Context;
            NotificationManager manager = (NotificationManager)context.GetSystemService(Context.NotificationService);

            // Channels exist from API 26 on, and registering the same channel again with the same
            // values changes nothing.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                manager.CreateNotificationChannel(new NotificationChannel(defaultChannelId, new Java.Lang.String(defaultChannelName), NotificationImportance.Default));
            }

            Intent intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra(SoundReminderService.TagKey, SoundReminderService.DefaultNotifyTag);
            // Pending intents need a mutability flag on API 31 and later. The distinct request
            // code keeps UpdateCurrent from overwriting another reminder's intent.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, messageId, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            Notification notification = new NotificationCompat.Builder(context, defaultChannelId)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                .SetAutoCancel(true)
                .SetSmallIcon(Resource.Drawable.logo)
                .Build();

            // The first call notifies with id 1000 and leaves the counter at 1001.
            manager.Notify(messageId++, notification);
        }
    }
}
