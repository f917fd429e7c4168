// Stand-in for Android.OS, Android.Runtime, Android.Util, Android.Provider, Android.Net,
// Android.Graphics, Android.Accounts and Android.Manifest: bundles, the build version and
// handlers on the stand-in host's clock, the log, accounts and the few values the app reads.
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using StandIn;

namespace Android.OS
{
    /// <summary>
    /// Only M and N have names here, so other host API levels give unnamed enum values, though
    /// comparisons with M and N still work by number.
    /// </summary>
    public enum BuildVersionCodes { M = 23, N = 24 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Host.Current.ApiLevel;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static readonly Bundle Empty = new Bundle();

        internal int Count => values.Count;
        internal void Put(string key, object value) => values[key] = value;
        internal object Get(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => Put(key, value);
        public string GetString(string key) => Get(key) as string;
        public IList<string> GetStringArrayList(string key) => Get(key) as IList<string>;
    }

    public interface IBinder { }

    public class Binder : Java.Lang.Object, IBinder { }

    public class Message : Java.Lang.Object
    {
        public Bundle Data { get; set; } = new Bundle();
    }

    /// <summary>
    /// Runs its messages on the main looper of the stand-in host when they fall due on its clock.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        readonly Action<Message> handleMessage;
        public Handler(Action<Message> handleMessage) { this.handleMessage = handleMessage; }

        public Message ObtainMessage() => new Message();
        public bool SendMessage(Message msg) => SendMessageDelayed(msg, 0);

        public bool SendMessageDelayed(Message msg, long delayMillis)
        {
            // Always returns true here, while Android returns false when the looper processing the
            // queue is exiting.
            Host.Current.Post(delayMillis, () => handleMessage(msg));
            return true;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(Exception exception) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Both log calls return 0 here, whereas Android returns the number of bytes written.
        /// </summary>
        public static int Error(string tag, string msg) { Host.Current.Show($"log E/{tag}: {msg}"); return 0; }
        public static int Debug(string tag, string msg) { Host.Current.Show($"log D/{tag}: {msg}"); return 0; }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionRequestScheduleExactAlarm = "android.settings.REQUEST_SCHEDULE_EXACT_ALARM";

        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Host.Current.DeviceId : null;
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;
        Uri(string value) { this.value = value; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.Path);
        public override string ToString() => value;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }
        public int ToArgb { get; }
        public static Color Blue => new Color(unchecked((int)0xff0000ff));
    }

    public class Bitmap : Java.Lang.Object { }

    public static class BitmapFactory
    {
        /// <summary>
        /// Null when the resource has no file, as Android gives when it cannot decode one.
        /// </summary>
        public static Bitmap DecodeResource(Content.Res.Resources res, int id) =>
            Content.Res.Resources.File(id) != null ? new Bitmap() : null;
    }
}

namespace Android.Accounts
{
    public class Account : Java.Lang.Object
    {
        public Account(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public string Type { get; }
        public override bool Equals(object obj) => obj is Account other && other.Name == Name && other.Type == Type;
        public override int GetHashCode() => (Name, Type).GetHashCode();
    }

    public class AccountManager : Java.Lang.Object
    {
        /// <summary>
        /// The password and userdata are ignored in this stub.
        /// </summary>
        public bool AddAccountExplicitly(Account account, string password, OS.Bundle userdata)
        {
            if (Host.Current.Accounts.Contains(account)) return false;
            Host.Current.Accounts.Add(account);
            Host.Current.Show($"account added: {account.Name} ({account.Type})");
            return true;
        }

        public Account[] GetAccounts() => Host.Current.Accounts.ToArray();
        public bool RemoveAccountExplicitly(Account account) => Host.Current.Accounts.Remove(account);
        /// <summary>
        /// Removal happens at once, and the callback and handler are ignored, so no callback ever
        /// runs. Android's call is asynchronous, reports through the callback and returns a future.
        /// </summary>
        public void RemoveAccount(Account account, Java.Lang.Object callback, OS.Handler handler) => Host.Current.Accounts.Remove(account);
    }

    public class AccountAuthenticatorResponse : Java.Lang.Object { }

    public abstract class AbstractAccountAuthenticator : Java.Lang.Object
    {
        protected AbstractAccountAuthenticator(Context context) { }

        /// <summary>
        /// The binder that the account framework talks to; it hands on to this authenticator.
        /// </summary>
        public OS.IBinder IBinder => new Transport(this);

        public class Transport : OS.Binder
        {
            public Transport(AbstractAccountAuthenticator authenticator) { Authenticator = authenticator; }
            public AbstractAccountAuthenticator Authenticator { get; }
        }

        public abstract OS.Bundle AddAccount(AccountAuthenticatorResponse response, string accountType, string authTokenType, string[] requiredFeatures, OS.Bundle options);
        public abstract OS.Bundle ConfirmCredentials(AccountAuthenticatorResponse response, Account account, OS.Bundle options);
        public abstract OS.Bundle EditProperties(AccountAuthenticatorResponse response, string accountType);
        public abstract OS.Bundle GetAuthToken(AccountAuthenticatorResponse response, Account account, string authTokenType, OS.Bundle options);
        public abstract string GetAuthTokenLabel(string authTokenType);
        public abstract OS.Bundle HasFeatures(AccountAuthenticatorResponse response, Account account, string[] features);
        public abstract OS.Bundle UpdateCredentials(AccountAuthenticatorResponse response, Account account, string authTokenType, OS.Bundle options);
    }
}
