using Android.App;
using Android.Content;

namespace NorsaVo.Droid
{
    /// <summary>
    /// Receives the alarm of a scheduled local notification and shows it. When the app was not
    /// running, the manager made here becomes LocalNotificationManager.Instance.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Broadcast Receiver", Exported = false)]
    public class LocalNotificationShowHandler : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string title = intent.GetStringExtra(LocalNotificationManager.TitleKey);
            string message = intent.GetStringExtra(LocalNotificationManager.MessageKey);
            (LocalNotificationManager.Instance ?? new LocalNotificationManager()).Show(title, message);
        }
    }

    /// <summary>
    /// Receives the delete intent of a dismissed local notification and raises NotificationDeleted.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Label = "Local Notifications Delete Broadcast Receiver", Exported = false)]
    public class LocalNotificationDeleteHandler : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string title = intent.GetStringExtra(LocalNotificationManager.TitleKey);
            string message = intent.GetStringExtra(LocalNotificationManager.MessageKey);
            (LocalNotificationManager.Instance ?? new LocalNotificationManager()).DeleteNotification(title, message);
        }
    }
}
