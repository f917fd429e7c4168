// Stand-in for the AndroidX libraries the app calls: Core (NotificationCompat, ActivityCompat,
// FileProvider), Media (audio attributes and focus) and Leanback's SearchBar listeners.
using System.Linq;
using System.Xml.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using StandIn;

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => activity.ShouldShowRequestPermissionRationale(permission);
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }

    public class NotificationCompat
    {
        public const int PriorityMax = 2;

        public class Style { internal string Text; }

        public class BigTextStyle : Style
        {
            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Title = title;
                ActionIntent = intent;
            }

            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();
            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetDeleteIntent(PendingIntent intent) { notification.DeleteIntent = intent; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetTicker(Java.Lang.String tickerText) { notification.Ticker = tickerText.ToString(); return this; }
            public Builder SetStyle(Style style) { notification.BigText = style.Text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetCategory(string category) { notification.Category = category; return this; }
            /// <summary>
            /// The icons, defaults, sound and priority are ignored in this stub.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetPriority(int pri) => this;
            public Builder AddAction(Action action) { notification.Actions.Add(action); return this; }
            /// <summary>
            /// Every Build returns the same Notification object, so setter calls made after a build
            /// change the one already built. Android makes a new one each time.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>
        /// The content uri of a file under one of the paths that the manifest's provider of that
        /// authority declares; only files-path, the app's files folder, is known here.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var provider = Host.Manifest.Descendants("provider")
                .FirstOrDefault(p => ((string)p.Attribute(android + "authorities")).Replace("${applicationId}", context.PackageName) == authority)
                ?? throw new Java.Lang.IllegalArgumentException($"Couldn't find meta-data for provider with authority {authority}");
            string paths = (string)provider.Element("meta-data").Attribute(android + "resource");
            foreach (var root in XDocument.Load(Host.AppFile("Resources", "xml", paths.Substring(paths.IndexOf('/') + 1) + ".xml")).Root.Elements("files-path"))
            {
                string folder = System.IO.Path.GetFullPath(System.IO.Path.Combine(Host.Current.FilesDir, (string)root.Attribute("path")));
                if (file.Path.StartsWith(folder + "/"))
                    return Android.Net.Uri.Parse($"content://{authority}/{(string)root.Attribute("name")}/{file.Path.Substring(folder.Length + 1)}");
            }
            throw new Java.Lang.IllegalArgumentException($"Failed to find configured root that contains {file.Path}");
        }
    }
}

namespace AndroidX.Media
{
    public class AudioAttributesCompat : Java.Lang.Object
    {
        public const int ContentTypeMusic = 2;
        public const int UsageMedia = 1;

        public class Builder
        {
            public Builder SetContentType(int contentType) => this;
            public Builder SetUsage(int usage) => this;
            public AudioAttributesCompat Build() => new AudioAttributesCompat();
        }
    }

    public class AudioFocusRequestCompat : Java.Lang.Object
    {
        internal AudioManager.IOnAudioFocusChangeListener Listener;

        public class Builder
        {
            readonly AudioFocusRequestCompat request = new AudioFocusRequestCompat();
            public Builder(int focusGain) { }
            public Builder SetAudioAttributes(AudioAttributesCompat attributes) => this;
            public Builder SetOnAudioFocusChangeListener(AudioManager.IOnAudioFocusChangeListener listener) { request.Listener = listener; return this; }
            public AudioFocusRequestCompat Build() => request;
        }
    }

    public static class AudioManagerCompat
    {
        public const int AudiofocusGain = 1;

        /// <summary>
        /// The stand-in has no other audio, so focus is always granted to the latest request.
        /// </summary>
        public static int RequestAudioFocus(AudioManager audioManager, AudioFocusRequestCompat focusRequest)
        {
            // The previous owner is not sent a focus loss, unlike Android, which calls the
            // listener of the request that loses focus.
            Host.Current.AudioFocusOwner = focusRequest.Listener;
            return (int)AudioFocusRequest.Granted;
        }

        public static int AbandonAudioFocusRequest(AudioManager audioManager, AudioFocusRequestCompat focusRequest)
        {
            if (Host.Current.AudioFocusOwner == focusRequest.Listener) Host.Current.AudioFocusOwner = null;
            return (int)AudioFocusRequest.Granted;
        }
    }
}

namespace AndroidX.Leanback.Widget
{
    public class SearchBar
    {
        public interface ISearchBarListener
        {
            void OnSearchQuerySubmit(string query);
        }

        public interface ISearchBarPermissionListener
        {
            void RequestAudioPermission();
        }
    }
}
