// Stand-ins for the plug-ins and libraries that MainActivity starts: the Android half of
// Xamarin.Essentials, Plugin.CurrentActivity, Plugin.FirebasePushNotification (no push service
// here), VoiceBarLibrary's leanback-style search bar, and the media and forms-control libraries,
// whose start-up and activity-result hooks do nothing here.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Speech;
using AndroidX.Leanback.Widget;
using StandIn;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }

        /// <summary>
        /// Essentials completes its own pending permission requests here; none are made here.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
        public Activity Activity { get; set; }
    }
}

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationManager
    {
        public static void Initialize(Context context, bool resetToken) => Host.Current.Show("push notifications initialised");

        /// <summary>
        /// No push message reaches the stand-in, so an intent never carries one.
        /// </summary>
        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse) => Host.Current.Show($"push notifications given {intent}");
    }
}

namespace VoiceBarLibrary
{
    /// <summary>
    /// A search bar that, when the person presses its speech orb, asks for the audio permission
    /// if it is missing, or else listens and submits what it recognises.
    /// </summary>
    public class VoiceBar : Android.Views.View, IRecognitionListener
    {
        SearchBar.ISearchBarListener searchBarListener;
        SpeechRecognizer speechRecognizer;
        SearchBar.ISearchBarPermissionListener permissionListener;

        public VoiceBar(Context context) : base(context) { }

        public void SetSearchBarListener(SearchBar.ISearchBarListener listener) => searchBarListener = listener;
        public void SetSpeechRecognizer(SpeechRecognizer recognizer) => speechRecognizer = recognizer;
        public void SetPermissionListener(SearchBar.ISearchBarPermissionListener listener) => permissionListener = listener;

        public void StartRecognition()
        {
            if (Context.CheckSelfPermission(Android.Manifest.Permission.RecordAudio) != Permission.Granted)
            {
                permissionListener?.RequestAudioPermission();
                return;
            }
            speechRecognizer.SetRecognitionListener(this);
            speechRecognizer.StartListening(new Intent(RecognizerIntent.ActionRecognizeSpeech));
        }

        public void OnResults(Bundle results) => searchBarListener?.OnSearchQuerySubmit(results.GetStringArrayList(SpeechRecognizer.ResultsRecognition)[0]);
    }
}

namespace Xam.Forms.VideoPlayer.Android
{
    public static class VideoPlayerRenderer
    {
        public static void Init() { }
    }
}

namespace Xam.Droid.SimpleMediaPlayer
{
    public static class NativeMediaPlayer
    {
        public static void Init(Activity activity) { }
        public static void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    }

    public static class FilePicker
    {
        public static void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    }

    public static class FileNamePicker
    {
        public static void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    }
}

namespace Xam.Droid.Media3.SimpleExoPlayer
{
    public static class NativeExoPlayer
    {
        public static void Init(Activity activity) { }
        public static void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    }

    public static class VideoPlayerLauncher
    {
        public static void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
    }
}

namespace FormsControls.Droid
{
    public static class Main
    {
        public static void Init(Activity activity) { }
    }
}
