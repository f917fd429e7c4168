// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents,
// receivers, the package manager of the stand-in device and the app's resources, read from the
// Resources folder beside the app through the ids in its Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using Android.Accounts;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, ClearTop = 0x4000000, NewTask = 0x10000000, ClearTask = 0x8000 }

    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string AudioService = "audio";
        public const string AccountService = "account";
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            { AlarmService, new App.AlarmManager() }, { NotificationService, new App.NotificationManager() },
            { AudioService, new Media.AudioManager() }, { AccountService, new AccountManager() },
        };

        /// <summary>
        /// In this stub an unknown service name throws KeyNotFoundException. Android returns null.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => services[name];
        public string GetString(int resId) => Resources.GetString(resId);
        public Res.Resources Resources { get; } = new Res.Resources();
        public Context ApplicationContext => App.Application.Context;
        public string PackageName => Host.Current.PackageName;
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Java.IO.File FilesDir => new Java.IO.File(Host.Current.FilesDir);

        public void StartService(Intent service) => Host.Current.StartService(service);
        /// <summary>
        /// This stub treats a foreground start like any other. On Android, a service started this
        /// way must call StartForeground within a few seconds, or the app is stopped with an error.
        /// </summary>
        public void StartForegroundService(Intent service) => Host.Current.StartService(service);
        public bool StopService(Intent service) => Host.Current.StopService(service.Component);

        public PM.Permission CheckSelfPermission(string permission) => PackageManager.CheckPermission(permission, PackageName);

        public void GrantUriPermission(string toPackage, Net.Uri uri, ActivityFlags modeFlags) => Host.Current.UriGrants.Add((toPackage, uri));
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSearch = "android.intent.action.SEARCH";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        readonly Bundle extras = new Bundle();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; private set; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public Bundle Extras => extras.Count > 0 ? extras : null;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetDataAndType(Net.Uri data, string type) { Data = data; Type = type; return this; }

        public Intent PutExtra(string name, string value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, long value) { extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { extras.Put(name, value); return this; }
        public Intent PutStringArrayListExtra(string name, IList<string> value) { extras.Put(name, value); return this; }

        public string GetStringExtra(string name) => extras.Get(name) as string;
        public int GetIntExtra(string name, int defaultValue) => extras.Get(name) is int value ? value : defaultValue;
        public long GetLongExtra(string name, long defaultValue) => extras.Get(name) is long value ? value : defaultValue;
        public IList<string> GetStringArrayListExtra(string name) => extras.Get(name) as IList<string>;
        internal object GetExtra(string name) => extras.Get(name);

        public override string ToString() => $"Intent {{ {(Action != null ? "act=" + Action + " " : "")}{(Component != null ? "cmp=" + Component.Name + " " : "")}{(Data != null ? "dat=" + Data + " " : "")}}}";
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public interface IDialogInterface { void Dismiss(); }

    public interface IDialogInterfaceOnDismissListener { void OnDismiss(IDialogInterface dialog); }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    /// <summary>
    /// Keeps the sync settings of each account and authority. Nothing runs a sync on the stand-in,
    /// so none is ever active or pending.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        public class SyncSettings
        {
            public int Syncable = -1;
            public bool Automatic;
            public long? PeriodSeconds;
        }

        static SyncSettings Settings(Account account, string authority)
        {
            if (!Host.Current.Syncs.TryGetValue((account, authority), out var settings)) Host.Current.Syncs[(account, authority)] = settings = new SyncSettings();
            return settings;
        }

        public static bool IsSyncActive(Account account, string authority) => false;
        public static bool IsSyncPending(Account account, string authority) => false;
        public static void AddPeriodicSync(Account account, string authority, Bundle extras, long pollFrequency) => Settings(account, authority).PeriodSeconds = pollFrequency;
        public static void SetIsSyncable(Account account, string authority, int syncable) => Settings(account, authority).Syncable = syncable;
        public static void SetSyncAutomatically(Account account, string authority, bool sync) => Settings(account, authority).Automatic = sync;
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum LaunchMode { SingleTop = 1 }
    [Flags] public enum ConfigChanges { Orientation = 0x80, UiMode = 0x200, ScreenSize = 0x400 }
    [Flags] public enum ForegroundService { TypeMediaPlayback = 0x2 }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureLeanback = "android.software.leanback";
        public const string FeatureMicrophone = "android.hardware.microphone";

        /// <summary>
        /// These answers are fixed in this stub. Leanback follows the host's TV setting, the
        /// microphone is always present and every other feature reports false. On Android, the
        /// answers depend on the device.
        /// </summary>
        public bool HasSystemFeature(string name) => name == FeatureLeanback ? Host.Current.IsTV : name == FeatureMicrophone;

        public Permission CheckPermission(string permName, string packageName) =>
            Host.Current.Granted.Contains(permName) ? Permission.Granted : Permission.Denied;

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, int flags) =>
            Host.Current.Resolves(intent) ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; } = new ActivityInfo();
    }

    public class ActivityInfo : Java.Lang.Object
    {
        /// <summary>
        /// Every ResolveInfo in this stub names this same package. On Android, each names the
        /// package of the activity that matched.
        /// </summary>
        public string PackageName { get; } = "com.android.packageinstaller";
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// The type and name of each resource id, read once from the app's Resource class, which
        /// the ResourceDesigner attribute names.
        /// </summary>
        static readonly Lazy<Dictionary<int, (string Type, string Name)>> ids = new Lazy<Dictionary<int, (string Type, string Name)>>(() =>
        {
            var designer = Host.AppAssemblies()
                .Select(a => (a, attr: a.GetCustomAttribute<Runtime.ResourceDesignerAttribute>())).First(p => p.attr?.IsApplication == true);
            return designer.a.GetType(designer.attr.FullName).GetNestedTypes()
                .SelectMany(t => t.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)).Select(f => (t, f)))
                .ToDictionary(p => (int)p.f.GetRawConstantValue(), p => (p.t.Name.ToLowerInvariant(), p.f.Name));
        });

        /// <summary>
        /// The elements of the files in values/, read once.
        /// </summary>
        static readonly Lazy<List<XElement>> values = new Lazy<List<XElement>>(() =>
            Directory.GetFiles(Host.AppFile("Resources", "values"), "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements()).ToList());

        internal static (string Type, string Name) Lookup(int id) =>
            ids.Value.TryGetValue(id, out var entry) ? entry : throw new NotFoundException($"Resource ID #0x{id:x}");

        /// <summary>
        /// The file of a resource such as a layout, a raw sound or a drawable, or null.
        /// </summary>
        internal static string File(int id)
        {
            var (type, name) = Lookup(id);
            var folder = new DirectoryInfo(Host.AppFile("Resources", type));
            return folder.Exists ? folder.GetFiles(name + ".*").FirstOrDefault()?.FullName : null;
        }

        public string GetString(int id)
        {
            var (type, name) = Lookup(id);
            // This stub reads only values/ and returns the element's text exactly as stored.
            // Qualified folders such as values-de are not read, and Android's handling of escapes
            // and quotes in string resources does not apply here.
            return values.Value.FirstOrDefault(e => e.Name == type && (string)e.Attribute("name") == name)?.Value
                ?? throw new NotFoundException($"String resource ID #0x{id:x}");
        }

        /// <summary>
        /// Makes the root view of a layout from its tag, a full class name, and sets its id.
        /// </summary>
        internal static View Inflate(Context context, int layoutId)
        {
            // Only the root element becomes a view in this stub. Android also inflates the child
            // elements, and it accepts short tags such as LinearLayout for framework views, where
            // this stub needs a full class name.
            var root = XDocument.Load(File(layoutId)).Root;
            var type = Host.AppTypes().Concat(typeof(View).Assembly.GetTypes()).First(t => t.FullName == root.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)root.Attribute(XName.Get("id", "http://schemas.android.com/apk/res/android"));
            if (id != null) view.Id = ids.Value.First(p => p.Value == ("id", id.Substring(id.IndexOf('/') + 1))).Key;
            return view;
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
