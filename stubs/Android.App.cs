// Stand-in for Android.App: activities, services, receivers, dialogs, notifications, pending
// intents and alarms, run by the stand-in host (StandIn.Host).
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
    public enum StartCommandResult { Sticky = 1, NotSticky = 2 }
    [Flags] public enum StartCommandFlags { None = 0 }
    public enum NotificationImportance { Default = 3 }
    public enum NotificationVisibility { Private = 0 }
    [Flags] public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2 }
    [Flags] public enum PendingIntentFlags { Immutable = 0x4000000, UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000, NoCreate = 0x20000000 }
    public enum AlarmType { RtcWakeup = 0 }
    public enum DialogButtonType { Positive = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Banner { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public string Label { get; set; }
        public ForegroundService ForegroundServiceType { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Label { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public bool AutoVerify { get; set; }
        public string[] Categories { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public View CurrentFocus => Host.Current.Focused;

        /// <summary>
        /// These lifecycle bases do nothing in this stub, and nothing checks that overrides call
        /// them. On Android, an override of OnCreate, OnStart, OnResume and the others that skips
        /// the base call throws SuperNotCalledException.
        /// </summary>
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>
        /// In this stub only the focused view is offered the key, and false comes back when nothing
        /// has focus. On Android, a key the views leave unhandled also goes to the activity's own
        /// key callbacks.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e) => CurrentFocus?.DispatchKeyEvent(e) == true;

        public void StartActivityForResult(Intent intent, int requestCode) => Host.Current.StartActivityForResult(this, intent, requestCode);

        public void RequestPermissions(string[] permissions, int requestCode) => Host.Current.RequestPermissions(this, permissions, requestCode);

        /// <summary>
        /// True after the person has refused the permission once, while it is still not granted.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) =>
            Host.Current.Denied.Contains(permission) && !Host.Current.Granted.Contains(permission);
    }

    public abstract class Service : Context
    {
        internal int StartId;
        int foregroundId;

        public virtual void OnCreate() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }

        public void StopSelf() => Host.Current.StopService(GetType());

        public bool StopSelfResult(int startId) => startId == StartId && Host.Current.StopService(GetType());

        /// <summary>
        /// As on Android, a new id takes the place of the service's earlier notification.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            if (foregroundId != 0 && foregroundId != id) StopForeground(true);
            foregroundId = id;
            ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification) ((NotificationManager)GetSystemService(NotificationService)).Cancel(foregroundId);
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        readonly Context context;
        View content;
        IDialogInterfaceOnDismissListener onDismiss;

        public Dialog(Context context) { this.context = context; }
        public Window Window { get; } = new Window();

        public void SetContentView(int layoutResId) => content = Content.Res.Resources.Inflate(context, layoutResId);
        public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => onDismiss = listener;

        public virtual void Show()
        {
            Host.Current.Dialogs.Add(this);
            Host.Current.Show($"dialog shown: {content?.GetType().Name}");
        }

        public void Dismiss()
        {
            if (!Host.Current.Dialogs.Remove(this)) return;
            onDismiss?.OnDismiss(this);
        }
    }

    public class AlertDialog : Dialog
    {
        string title, message;
        readonly View positive = new View(null);

        AlertDialog(Context context) : base(context) { }

        public string Title => title;
        public string Message => message;
        public View GetButton(int whichButton) => whichButton == (int)DialogButtonType.Positive ? positive : null;

        public override void Show()
        {
            base.Show();
            Host.Current.Show($"alert: {title}: {message}");
        }

        public class Builder
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.title = title; return this; }
            public Builder SetMessage(string message) { dialog.message = message; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                // The button text is ignored in this stub. On Android it is shown on the button.
                dialog.positive.Click += (s, e) => { handler(dialog, new DialogClickEventArgs((int)DialogButtonType.Positive)); dialog.Dismiss(); };
                return this;
            }

            public AlertDialog Create() => dialog;
        }
    }

    public class Notification : Java.Lang.Object
    {
        public const string CategoryAlarm = "alarm";
        public string ChannelId, Title, Text, BigText, Ticker, Category;
        public PendingIntent ContentIntent, DeleteIntent;
        public bool AutoCancel;
        public readonly List<AndroidX.Core.App.NotificationCompat.Action> Actions = new List<AndroidX.Core.App.NotificationCompat.Action>();
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.String name, NotificationImportance importance)
        {
            Id = id;
            Name = name.ToString();
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public Graphics.Color LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public Net.Uri Sound { get; private set; } = Net.Uri.Parse("content://settings/system/notification_sound");
        public void SetSound(Net.Uri sound, Java.Lang.Object audioAttributes) => Sound = sound;
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// This stub replaces any channel with the same id outright. Android keeps an existing
        /// channel's settings and updates only a few of them, such as its name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Host.Current.Channels[channel.Id] = channel;

        public void Notify(int id, Notification notification)
        {
            // This stub posts the notification even when no channel with its ChannelId was
            // created. From API 26, Android does not post a notification whose channel does not
            // exist.
            Host.Current.Notifications[id] = notification;
            Host.Current.Show($"notification {id}: {notification.Title}: {notification.Text ?? notification.BigText}");
        }

        public void Cancel(int id) => Host.Current.Notifications.Remove(id);
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly char kind;
        readonly int requestCode;

        PendingIntent(char kind, int requestCode, Intent intent)
        {
            this.kind = kind;
            this.requestCode = requestCode;
            Intent = intent;
        }

        public Intent Intent { get; }

        /// <summary>
        /// The flags are ignored in this stub. On Android, NoCreate gives null when no matching
        /// pending intent exists, UpdateCurrent replaces the extras of the existing one, and from
        /// API 31 leaving out the mutability flag throws.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent('b', requestCode, intent);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent('a', requestCode, intent);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent('s', requestCode, intent);

        /// <summary>
        /// As on Android, two pending intents are the same when their kind, request code, action
        /// and component are; extras do not count.
        /// </summary>
        public bool IsSameAs(PendingIntent other) =>
            kind == other.kind && requestCode == other.requestCode && Intent.Action == other.Intent.Action && Intent.Component == other.Intent.Component;

        public void Send()
        {
            if (kind == 'b') Host.Current.SendBroadcast(Intent);
            else if (kind == 'a') Host.Current.StartActivity(Intent);
            else Host.Current.StartService(Intent);
        }
    }

    public class AlarmManager : Java.Lang.Object
    {
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(type, triggerAtMillis, operation, nameof(Set));
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(type, triggerAtMillis, operation, nameof(SetExact));
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(type, triggerAtMillis, operation, nameof(SetExactAndAllowWhileIdle));

        /// <summary>
        /// Matching uses IsSameAs, which leaves out the data, type and categories. Android's intent
        /// comparison also counts these, so alarms that differ only in them are cancelled together
        /// here but not on Android.
        /// </summary>
        public void Cancel(PendingIntent operation) => Host.Current.Alarms.RemoveAll(a => a.Operation.IsSameAs(operation));

        void Add(AlarmType type, long time, PendingIntent operation, string method)
        {
            Cancel(operation);
            Host.Current.Alarms.Add(new Host.Alarm { Type = type, Time = time, Operation = operation, Method = method });
            Host.Current.Show($"alarm set ({method}) at {DateTimeOffset.FromUnixTimeMilliseconds(time):u}: {operation.Intent}");
        }
    }
}
