/*
 * Serves as the app's launcher activity for phones and Android TV, and as the Android
 * implementation of local notifications. OnCreate attaches crash handlers, fills the static device
 * values, initialises the media players, Xamarin and Firebase push, and loads the Forms App. It
 * then passes the launch intent to the three notification handlers; OnNewIntent does the same for
 * later intents. Activity results, permission results and the Menu key are forwarded to shared
 * services. LocalNotificationManager shows a notification at once, or schedules a broadcast to
 * LocalNotificationShowHandler through AlarmManager. Tapping a shown notification reopens
 * MainActivity with tagged extras, which are turned back into a NotificationReceived event on the
 * static Instance.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.OS;
using Android.Content;
using System.Threading.Tasks;
using Sunny;
using Android.Media;
using AndroidX.Core.App;
using Xamarin.Forms;
using Plugin.CurrentActivity;
using Plugin.FirebasePushNotification;
using System.Net.Http;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Auth.Api;
using Android.Speech;
using AndroidX.Leanback.Widget;
using Android.Content.Res;
using Android.Provider;
using Java.Util;
using NorsaVo;
using NorsaVo.Views;
using Xam.Forms.VideoPlayer.Android;
using Xamarin.Forms.Platform.Android;
using FormsControls.Droid;
using Xam.Droid.SimpleMediaPlayer;
using Xam.Droid.Media3.SimpleExoPlayer;
using SunnyLiht.Droid.Services;
using NorsaVo.Droid.Services;
using NorsaVo.Services;
using Sunny.Droid;

[assembly: Dependency(typeof(NorsaVo.Droid.LocalNotificationManager))]
namespace NorsaVo.Droid
{
    /// <summary>
    /// SingleTop makes a launch aimed at the running top instance arrive in OnNewIntent instead of
    /// creating a new activity. The listed configuration changes do not recreate the activity, so
    /// OnCreate's one-time setup is not repeated on rotation or a UI mode switch.
    /// </summary>
    [Activity(Label = "@string/app_name", 
             Banner = "@drawable/banner",
             Icon = "@drawable/icon_tv",
             Theme = "@style/MainTheme", 
             MainLauncher = true, 
             LaunchMode = LaunchMode.SingleTop,
             ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode,
             Exported = true)]
    [IntentFilterAttribute(new[] {Intent.ActionMain}, AutoVerify = true, Categories = new[] {"android.intent.category.LEANBACK_LAUNCHER"} )]
    [IntentFilter(new [] {Android.Content.Intent.ActionSearch})]
    [MetaData("android.app.searchable", Resource = "@xml/searchable")]
    public class MainActivity : FormsAppCompatActivity
    {
        public const string TAG = "NorsaVo";

        // Holds a recognizer only on TV devices, and only between OnResume and OnPause; it is null
        // at all other times.
        SpeechRecognizer mSpeechRecognizer;

        // Created in OnCreate, so it is already set when the first OnResume calls SilentSignIn.
        GoogleAuthorization mGoogleAuthorization;

        // Static and set at the very start of OnCreate, so it points at the most recently created
        // activity.
        public static Activity Current
        {
            get;
            private set;
        }

        // Null until the first OnCreate reads Settings.Secure.AndroidId.
        public static string DeviceId
        {
            get;
            private set;
        }

        public static string NamePackage
        {
            get;
            private set;
        }

        // Assigned only after LoadApplication in OnCreate; before that it keeps its default of
        // false.
        public static bool IsTV
        {
            get;
            private set;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Current and the three crash handlers are set before base.OnCreate, so failures in
            // every later startup step reach the CrashLog handlers.
            Current = this;

            AppDomain.CurrentDomain.UnhandledException += CrashLog.CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += CrashLog.TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += CrashLog.AndroidEnvironmentUnhandledExceptionRaiser;

            DeviceId = Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId);

            NamePackage = PackageName;

            CrossCurrentActivity.Current.Activity = this;

            // The player, Essentials and Forms initialisers below run after the base activity is
            // created.
            base.OnCreate(savedInstanceState);

            //Hlavna aplikacia
            InitDataSyncContentProvider();
            VideoPlayerRenderer.Init();
            NativeMediaPlayer.Init(this);
            NativeExoPlayer.Init(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            // Forms must be initialised before LoadApplication creates the App further down.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // The in-app update service is started only on API 21 and above.
            if ((int)Build.VERSION.SdkInt >= 21) //21 = Android 5
            {
                InAppUpdateService.Init(this, Intent);
            }

            Main.Init(this); // init UI Forms.Controls

            var resetToken = false;

            DependencyService.Register<FirebasePushNotificationManager>(); //Register for android
            FirebasePushNotificationManager.Initialize(Android.App.Application.Context, resetToken);
            // The App is loaded before the launch intent is dispatched below. Whatever the App
            // attaches while it is being constructed is therefore in place when a notification tap
            // cold-starts the activity.
            LoadApplication(new App());
            FirebasePushNotificationManager.ProcessIntent(this, Intent, true);
            LocalNotificationManager.ReceiveNotificationFromIntent(Intent);
            ReminderNotificationManager.ReceiveNotificationFromIntent(Intent);
            IsTV = PackageManager.HasSystemFeature(PackageManager.FeatureLeanback);

            // Runs last, so the permission dialog appears after the App is loaded.
            CheckPostNotificationsPermission();
        }

        // Below API 33 the notification permission needs no runtime request, so the method returns
        // at once. On newer versions it asks only while the permission is not granted. It uses
        // request code 0, and the answer comes back through OnRequestPermissionsResult.
        void CheckPostNotificationsPermission()
        {
            if ((int)Build.VERSION.SdkInt < 33) //33 = Android 13 = Tiramisu
            {
                return;
            }

            if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) !=
                Permission.Granted)
            {
                string[] permissions = { Android.Manifest.Permission.PostNotifications};
                RequestPermissions(permissions, 0);
            }
        }

        // Taps on notifications that arrive while the activity is alive come in here because of
        // SingleTop and ClearTop. The activity's Intent property still holds the launch intent, so
        // the new intent is passed on directly to the same three handlers as in OnCreate.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            FirebasePushNotificationManager.ProcessIntent(this, intent, true);
            LocalNotificationManager.ReceiveNotificationFromIntent(intent);
            ReminderNotificationManager.ReceiveNotificationFromIntent(intent);
        }

        // Must run in OnCreate, because OnResume uses mGoogleAuthorization without a null check.
        private void InitDataSyncContentProvider()
        {
            mGoogleAuthorization = new GoogleAuthorization();
            mGoogleAuthorization.AddSyncAccount();
        }
   
        // No handler here is picked by requestCode. Each receives the raw result and must ignore
        // codes that are not its own.
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] global::Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // These four handlers see results only while App.Current is set. The others always
            // get every result.
            if (App.Current != null)
            {
                FilePicker.OnActivityResult(requestCode, resultCode, data);
                FileNamePicker.OnActivityResult(requestCode, resultCode, data);
                VideoPlayerLauncher.OnActivityResult(requestCode, resultCode, data); //also processed in NativeExoPlayer
                NativeExoPlayer.OnActivityResult(requestCode, resultCode, data);
            }
            SpeechToText.OnActivityResult(requestCode, resultCode, data);
            InAppUpdateService.OnActivityResult(requestCode, resultCode, data);
            PackageInstall.OnActivityResult(requestCode, resultCode, data);
            NativeMediaPlayer.OnActivityResult(requestCode, resultCode, data);
            // A static handler, separate from the mGoogleAuthorization instance.
            GoogleAuthorization.OnActivityResult(requestCode, resultCode, data);
        }

        // On TV a new recognizer is created on each resume and destroyed on the matching pause, so
        // each foreground period gets a fresh one. Silent sign-in is attempted on every resume, on
        // every device type.
        protected override void OnResume()
        {
            base.OnResume();
            
            if (IsTV && mSpeechRecognizer == null)
            {
                mSpeechRecognizer = SpeechRecognizer.CreateSpeechRecognizer(this);
                SpeechToText.SetSpeechRecognizer(mSpeechRecognizer);
            }

            mGoogleAuthorization.SilentSignIn();
        }

        // Destroys the recognizer and clears the field. It then passes null to SpeechToText in
        // place of the destroyed recognizer, so OnResume will build a new one.
        void ReleaseRecognizer()
        {
            if (IsTV && mSpeechRecognizer != null)
            {
                mSpeechRecognizer.Destroy();
                mSpeechRecognizer = null;
                SpeechToText.SetSpeechRecognizer(mSpeechRecognizer); // null
            }
        }

        // The recognizer is released before the base pause runs.
        protected override void OnPause()
        {
            ReleaseRecognizer();
            base.OnPause();
        }

        // The POST_NOTIFICATIONS request from CheckPostNotificationsPermission also ends up here.
        // Essentials sees every result before the base class does.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Menu is consumed for both the down and the up event, so the base class never handles it.
        // Pressing Menu on a remote therefore calls OnKeyUp exactly once, on release, and only if
        // an IDispatchHardwareKey is registered. All other keys go to the base dispatcher.
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            var key = e.KeyCode;
            switch (key)
            {
                case Keycode.Menu:
                    if (e.Action == KeyEventActions.Up)
                    {
                        var dispatchHardwareKey = DependencyService.Get<IDispatchHardwareKey>();
                        dispatchHardwareKey?.OnKeyUp(PhysKeyContentPage.KeyCode.Menu);
                    }
                    return true;
                default:
                    break;
            }

            return base.DispatchKeyEvent(e);
        }

    }

    #region Droid LocalNotificationManager

    /// <summary>
    /// Registered as the Forms dependency through the assembly attribute above the namespace.
    /// </summary>
    public class LocalNotificationManager : ILocalNotificationManager
    {
        /// <summary>
        /// The first constructed instance. The static tap path raises its events on this object.
        /// </summary>
        public static LocalNotificationManager Instance
        {
            get;
            private set;
        }

        // Local Notification Channel.
        // If you are running Android 8.0 or higher, you must create a notification channel with CreateNotificationChannel before you can actually use send notifications.
        const string defaultChannelId = "defaultLocalNotificationChannelId";
        const string defaultChannelName = "DefaultLocalNotificationChannel";
        const string defaultChannelDescription = "The default channel for local notifications.";

        /// <summary>
        /// Per instance. Only the first instance creates the channel in its constructor, so any
        /// later instance creates it on its first SendNotification.
        /// </summary>
        bool channelInitialized = false;
        // The ids start from the clock, so a new process does not take the ids of alarms and
        // notifications that an earlier one left behind.
        int messageId = (int)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        /// <summary>
        /// The cast keeps only the low 32 bits of the millisecond count, so the starting id can be
        /// any int, negative included.
        /// </summary>
        int pendingIntentId = (int)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public event EventHandler NotificationReceived;
        public event EventHandler NotificationDeleted;

        /// <summary>
        /// Added only by Show. The alarm and delete broadcast intents carry no tag, so
        /// IsLocalNotification returns false for them.
        /// </summary>
        public const string DefaultNotifyTag = "norsavo_local_notification";
        public const string TitleKey = "title";
        public const string MessageKey = "message";
        public const string TagKey = "tag";

        /// <summary>
        /// Assigned only in CreateNotificationChannel.
        /// </summary>
        NotificationManager manager;

        public LocalNotificationManager()
        {
            Initialize();
        }

        public void Initialize()
        {
            // Only the first instance creates the channel in Initialize and becomes Instance. The
            // id counters are per instance.
            if (Instance == null)
            {
                CreateNotificationChannel();
                Instance = this;
            }
        }

        /// <summary>
        /// The manager is fetched on every API level. channelInitialized becomes true on every
        /// level as well, even where no channel object is created.
        /// </summary>
        void CreateNotificationChannel()
        {
            manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);

            // From API 26 notifications need a channel. Creating an existing channel again only
            // updates its name and description.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26) //Android 8.0 "O"
            {
                Java.Lang.String channelName = new Java.Lang.String(defaultChannelName);
                var channel = new NotificationChannel(defaultChannelId, channelName, NotificationImportance.Default)
                {
                    Description = defaultChannelDescription
                };
                manager.CreateNotificationChannel(channel);
            }
            channelInitialized = true;
        }

        /// <summary>
        /// With notifyTime null the notification is shown at once. Otherwise an alarm later sends
        /// the title and message to LocalNotificationShowHandler.
        /// </summary>
        public void SendNotification(string title, string message, DateTime? notifyTime = null)
        {
            if (!channelInitialized)
            {
                CreateNotificationChannel();
            }

            if (notifyTime != null)
            {
                Intent intent = new Intent(Android.App.Application.Context, typeof(LocalNotificationShowHandler));
                intent.PutExtra(TitleKey, title);
                intent.PutExtra(MessageKey, message);

                // Each alarm takes a new request code. CancelCurrent then replaces only a
                // PendingIntent with the same code, so earlier alarms survive. From API 31 a
                // mutability flag is required, hence Immutable.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, pendingIntentId++, intent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);
                long triggerTime = GetNotifyTime(notifyTime.Value);
                AlarmManager alarmManager = Android.App.Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
                // RtcWakeup takes wall-clock milliseconds since the Unix epoch in UTC and wakes
                // the device. Set is inexact, so delivery may be deferred on API 19 and above.
                alarmManager.Set(AlarmType.RtcWakeup, triggerTime, pendingIntent);
            }
            else
            {
                Show(title, message);
            }
        }

        /// <summary>
        /// If no handler is attached, the event invoke does nothing.
        /// </summary>
        public void ReceiveNotification(string title, string message)
        {
            var args = new LocalNotificationEventArgs
            {
                Title = title,
                Message = message,
            };
            NotificationReceived?.Invoke(this, args);
        }

        public void DeleteNotification(string title, string message)
        {
            var args = new LocalNotificationEventArgs
            {
                Title = title,
                Message = message,
            };
            NotificationDeleted?.Invoke(this, args);
        }

        /// <summary>
        /// A null intent, or one without extras, returns false. Otherwise the tag must equal
        /// DefaultNotifyTag exactly; a push intent without a tag extra returns false.
        /// </summary>
        public static bool IsLocalNotification(Intent intent)
        {
            if (intent?.Extras is object)
            {
                string tag = intent.GetStringExtra(TagKey);
                return (tag?.Equals(DefaultNotifyTag)) == true;
            }
            return false;
        }



        /// <summary>
        /// Each call takes two PendingIntent request codes (content and delete) and one
        /// notification id. Because every notification gets a new id, repeated calls add separate
        /// notifications instead of replacing one.
        /// </summary>
        public void Show(string title, string message)
        {
            Intent intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
            // With the activity's SingleTop launch mode, ClearTop brings a running MainActivity
            // forward and delivers this intent to OnNewIntent.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);
            intent.PutExtra(TagKey, DefaultNotifyTag);

            PendingIntent pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, pendingIntentId++, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            // The channel id is needed from API 26. Auto-cancel removes the notification when it
            // is tapped, and BigTextStyle shows the whole message when expanded.
            var notifBuilder = new NotificationCompat.Builder(Android.App.Application.Context, defaultChannelId)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                .SetAutoCancel(true)
                .SetSmallIcon(Resource.Drawable.debug_noti)
                .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate);


            // Fires when the user dismisses the notification, and sends the title and message to
            // LocalNotificationDeleteHandler.
            Intent deleteIntent = new Intent(Android.App.Application.Context, typeof(LocalNotificationDeleteHandler));
            deleteIntent.PutExtra(TitleKey, title);
            deleteIntent.PutExtra(MessageKey, message);
            PendingIntent pendingDeleteIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, pendingIntentId++, deleteIntent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

            notifBuilder.SetDeleteIntent(pendingDeleteIntent);
            var notification = notifBuilder.Build();
            manager.Notify(messageId++, notification);
        }

        /// <summary>
        /// Converts to UTC, then to milliseconds since 1970-01-01. Local or Unspecified kinds are
        /// treated as local time. The subtracted offset is 62,135,596,800 seconds. Example:
        /// 1970-01-01 00:00:10 UTC minus that offset gives 0001-01-01 00:00:10, which is
        /// 100,000,000 ticks; divided by 10,000 that is 10,000 ms.
        /// </summary>
        long GetNotifyTime(DateTime notifyTime)
        {
            DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(notifyTime);
            double epochDiff = (new DateTime(1970, 1, 1) - DateTime.MinValue).TotalSeconds;
            return utcTime.AddSeconds(-epochDiff).Ticks / TimeSpan.TicksPerMillisecond;
        }

        //Tap
        public static void ReceiveNotificationFromIntent(Intent intent)
        {
            if (intent?.Extras is object)
            {
                if (!IsLocalNotification(intent))
                {
                    return;
                }

                string title = intent.GetStringExtra(TitleKey);
                string message = intent.GetStringExtra(MessageKey);

                // If no instance exists yet, constructing one runs Initialize, which creates the
                // channel and makes the new object Instance.
                LocalNotificationManager manager = Instance ?? new LocalNotificationManager();
                manager.ReceiveNotification(title, message);
            }
        }
    }
    #endregion
}
