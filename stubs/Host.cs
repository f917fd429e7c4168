// Stand-in: the control of the Android host stand-in. It holds the one device (set by tests and the
// launcher), the host's clock and what the host keeps (notifications, alarms, services, dialogs),
// and it does the host's part: it launches activities, delivers intents and answers requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api.SignIn;
using Android.Media;
using Android.Speech;

namespace StandIn
{
    public class Host
    {
        public static Host Current { get; private set; } = new Host();

        /// <summary>
        /// Starts a new device with its own clock, files folder and empty state.
        /// </summary>
        public static Host Reset() => Current = new Host();

        // The device.
        public int ApiLevel = 33;
        public bool IsTV;
        public string DeviceId = "0123456789abcdef";
        public bool NightMode;
        public bool HasRecognizer = true;
        public bool HasInstaller = true;
        public int MusicVolume = 7;
        public int MaxMusicVolume = 15;
        public readonly HashSet<string> Granted = new HashSet<string>();
        public readonly HashSet<string> Denied = new HashSet<string>();
        public readonly string FilesDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid())).FullName;

        // What the host keeps and saw.
        /// <summary>
        /// The clock of alarms and handler messages, in Unix milliseconds. It starts at the real
        /// time and moves only when advanced; the app's own DateTime.Now keeps the real time.
        /// </summary>
        public long Now { get; private set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public Activity Activity { get; private set; }
        public readonly List<string> Output = new List<string>();
        public readonly Dictionary<int, Notification> Notifications = new Dictionary<int, Notification>();
        public readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        public readonly List<Alarm> Alarms = new List<Alarm>();
        public readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        public readonly List<(Activity Activity, Intent Intent, int RequestCode)> StartedForResult = new List<(Activity, Intent, int)>();
        public readonly List<(Activity Activity, string[] Permissions, int RequestCode)> PermissionRequests = new List<(Activity, string[], int)>();
        public readonly List<Dialog> Dialogs = new List<Dialog>();
        public readonly List<string> Spoken = new List<string>();
        public readonly List<Sound> Sounds = new List<Sound>();
        public readonly List<Account> Accounts = new List<Account>();
        public readonly List<SpeechRecognizer> Recognizers = new List<SpeechRecognizer>();
        public readonly List<(string Package, Android.Net.Uri Uri)> UriGrants = new List<(string, Android.Net.Uri)>();
        public readonly Dictionary<(Account, string Authority), ContentResolver.SyncSettings> Syncs = new Dictionary<(Account, string), ContentResolver.SyncSettings>();
        public AudioManager.IOnAudioFocusChangeListener AudioFocusOwner { get; internal set; }
        internal GoogleSignInAccount SignedIn;
        internal int? UpdateVersionCode;
        internal Android.Views.View Focused;
        internal SpeechRecognizer Listening;
        readonly List<(long Due, long Seq, Action Run)> queue = new List<(long, long, Action)>();
        long seq;
        int startId;

        public class Alarm
        {
            public AlarmType Type;
            public long Time;
            public PendingIntent Operation;
            public string Method;
        }

        public class Sound
        {
            public string Name;
            public float Volume;
            public int Loop;
            public string State;
        }

        /// <summary>
        /// Writes what Android would show a person as one line.
        /// </summary>
        public void Show(string line)
        {
            Output.Add(line);
            Console.WriteLine(line);
        }

        internal void Post(long delayMillis, Action run) => queue.Add((Now + delayMillis, seq++, run));

        /// <summary>
        /// Moves the clock on, firing the alarms and handler messages that fall due, in time order.
        /// </summary>
        public void Advance(long millis)
        {
            long end = Now + millis;
            while (true)
            {
                var alarm = Alarms.Where(a => a.Time <= end).OrderBy(a => a.Time).FirstOrDefault();
                var post = queue.Where(p => p.Due <= end).OrderBy(p => p.Due).ThenBy(p => p.Seq).FirstOrDefault();
                if (alarm == null && post.Run == null) break;
                if (alarm != null && (post.Run == null || alarm.Time < post.Due))
                {
                    Now = Math.Max(Now, alarm.Time);
                    Alarms.Remove(alarm);
                    Show($"alarm fired: {alarm.Operation.Intent}");
                    alarm.Operation.Send();
                }
                else
                {
                    Now = Math.Max(Now, post.Due);
                    queue.Remove(post);
                    post.Run();
                }
            }
            Now = end;
        }

        public T Launch<T>(Intent intent = null) where T : Activity => (T)Launch(typeof(T), intent ?? new Intent(Intent.ActionMain));

        Activity Launch(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Activity = activity;
            Show($"activity {type.Name} launched");
            // The activity is created with no saved state, then started and resumed in one call.
            // The activity shown before is replaced as Activity without being paused or stopped,
            // unlike on Android.
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            return activity;
        }

        public void Pause() => Activity.OnPause();

        public void Finish()
        {
            Activity.OnPause();
            Activity.OnStop();
            Activity.OnDestroy();
            Show($"activity {Activity.GetType().Name} finished");
            Activity = null;
        }

        internal void StartActivity(Intent intent)
        {
            var launchMode = intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode;
            // A SingleTop activity already on top gets OnNewIntent without being paused first and
            // resumed afterwards, as Android does around onNewIntent.
            if (Activity?.GetType() == intent.Component && launchMode == LaunchMode.SingleTop)
                Activity.OnNewIntent(intent);
            else
                Launch(intent.Component, intent);
        }

        internal bool Resolves(Intent intent)
        {
            if (intent.Action == RecognizerIntent.ActionRecognizeSpeech) return HasRecognizer;
            if (intent.Type == "application/vnd.android.package-archive") return HasInstaller;
            // Every other intent resolves. So StartActivityForResult throws
            // ActivityNotFoundException only for speech recognition with no recogniser, or for a
            // package archive with no installer.
            return true;
        }

        internal void StartActivityForResult(Activity activity, Intent intent, int requestCode)
        {
            if (!Resolves(intent)) throw new ActivityNotFoundException($"No Activity found to handle {intent}");
            // The calling activity is not paused, unlike on Android. The request waits in
            // StartedForResult until AnswerActivity delivers a result.
            StartedForResult.Add((activity, intent, requestCode));
            Show($"activity started for result {requestCode}: {intent}");
        }

        /// <summary>
        /// The started activity finishes with a result, which reaches the activity that started it.
        /// </summary>
        public void AnswerActivity(int requestCode, Result result, Intent data = null)
        {
            var started = StartedForResult.Last(s => s.RequestCode == requestCode);
            StartedForResult.Remove(started);
            started.Activity.OnActivityResult(requestCode, result, data);
        }

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            PermissionRequests.Add((activity, permissions, requestCode));
            Show($"permission requested ({requestCode}): {string.Join(", ", permissions)}");
        }

        /// <summary>
        /// The person answers the last permission request.
        /// </summary>
        public void AnswerPermissions(bool grant)
        {
            var request = PermissionRequests.Last();
            PermissionRequests.Remove(request);
            foreach (var permission in request.Permissions)
                (grant ? Granted : Denied).Add(permission);
            var results = request.Permissions.Select(p => grant ? Permission.Granted : Permission.Denied).ToArray();
            request.Activity.OnRequestPermissionsResult(request.RequestCode, request.Permissions, results);
        }

        public void SendBroadcast(Intent intent)
        {
            // Receivers are matched on the action alone; categories and data are not checked. Each
            // receiver is a new instance and runs at once, synchronously, while Android delivers
            // broadcasts asynchronously.
            var receivers = intent.Component != null ? new[] { intent.Component } : AppTypes()
                .Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)) && typeof(BroadcastReceiver).IsAssignableFrom(t));
            foreach (var type in receivers.ToList())
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent);
        }

        internal void StartService(Intent intent)
        {
            var service = Create(intent.Component);
            // Flags are always 0, so no start is marked as a redelivery or retry. Each start gets
            // the next id from one counter shared by all services, starting at 1.
            var result = service.OnStartCommand(intent, 0, service.StartId = ++startId);
            Show($"service {intent.Component.Name} started ({intent.Action}): {result}");
        }

        /// <summary>
        /// Creates the service if needed and calls OnBind on every bind; Android calls onBind once
        /// for an intent and reuses the binder it returned.
        /// </summary>
        public Android.OS.IBinder Bind(Intent intent) => Create(intent.Component).OnBind(intent);

        Service Create(Type type)
        {
            if (!Services.TryGetValue(type, out var service))
            {
                Services[type] = service = (Service)Activator.CreateInstance(type);
                service.OnCreate();
            }
            return service;
        }

        internal bool StopService(Type type)
        {
            if (!Services.TryGetValue(type, out var service)) return false;
            Services.Remove(type);
            service.OnDestroy();
            Show($"service {type.Name} destroyed");
            return true;
        }

        /// <summary>
        /// The person taps a notification: its content intent is sent.
        /// </summary>
        public void Tap(int id)
        {
            var notification = Notifications[id];
            if (notification.AutoCancel) Notifications.Remove(id);
            notification.ContentIntent?.Send();
        }

        /// <summary>
        /// The person swipes a notification away: its delete intent is sent.
        /// </summary>
        public void Dismiss(int id)
        {
            var notification = Notifications[id];
            Notifications.Remove(id);
            notification.DeleteIntent?.Send();
        }

        public void PressAction(int id, int action) => Notifications[id].Actions[action].ActionIntent.Send();

        /// <summary>
        /// The person speaks to the recogniser that is listening.
        /// </summary>
        public void Hear(string text)
        {
            var recognizer = Listening;
            Listening = null;
            recognizer.Deliver(text);
        }

        public void MakeUpdateAvailable(int versionCode) => UpdateVersionCode = versionCode;

        /// <summary>
        /// The account that the person picks in the sign-in activity started with signInIntent.
        /// </summary>
        public Intent SignInResult(Intent signInIntent, string email, string displayName, string givenName, string familyName) =>
            GoogleSignIn.ResultIntent(signInIntent, email, displayName, givenName, familyName);

        public void RaiseUnhandledException(Exception exception) => Android.Runtime.AndroidEnvironment.Raise(exception);

        static readonly Lazy<XDocument> manifest = new Lazy<XDocument>(() => XDocument.Load(AppFile("Properties", "AndroidManifest.xml")));

        /// <summary>
        /// The app's manifest, read once.
        /// </summary>
        internal static XDocument Manifest => manifest.Value;

        public string PackageName => (string)Manifest.Root.Attribute("package");

        internal static string AppFile(params string[] parts) => Path.Combine(new[] { AppContext.BaseDirectory }.Concat(parts).ToArray());

        /// <summary>
        /// The loaded assemblies that are built on the stand-in: the app's.
        /// </summary>
        internal static IEnumerable<Assembly> AppAssemblies() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(Host).Assembly.GetName().Name));

        internal static IEnumerable<Type> AppTypes() => AppAssemblies().SelectMany(a => a.GetTypes());
    }
}
