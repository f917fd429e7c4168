/*
 * Registered as the Xamarin.Forms dependency for ISpeechToText, it launches Android's speech
 * recognition activity and passes the best match back through a static callback. StartSpeechToText
 * registers a callback only when none is set, so one request runs at a time. The callback stays
 * registered until StopSpeechToText clears it. The recognizer's result reaches the callback only
 * when the hosting activity calls the static OnActivityResult with its request code, result and
 * data.
 */
using Xamarin.Forms;
using NorsaVo.Droid;
using VoiceBarLibrary;
using NorsaVo.Services;
using SpeechToTextStatus = NorsaVo.Services.SpeechToTextStatus;
using Android.Content;
using Android.App;
using Android.Content.PM;
using Plugin.CurrentActivity;
using System;

[assembly: Dependency(typeof(SpeechToText))]
namespace NorsaVo.Droid
{
    public partial class SpeechToText : ISpeechToText
    {
        /// <summary>
        /// Request code given to StartActivityForResult and matched in OnActivityResult.
        /// </summary>
        public static readonly int REQUEST_OPEN_VOICE_DIALOG = 1004;
        public static readonly int REQUEST_RECORD_AUDIO_PERMISSION = Permissions.REQUEST_RECORD_AUDIO_PERMISSION;
        /// <summary>
        /// Shared by both parts of the class; a non-null value blocks new starts until
        /// StopSpeechToText clears it.
        /// </summary>
        private static ISpeechToTextResult _onSpeechToTextResult;

        public SpeechToTextStatus StartSpeechToText(ISpeechToTextResult onSpeechToTextResult, string speakNow)
        {
            var startStatus = SpeechToTextStatus.isUse;

            if (_onSpeechToTextResult == null)
            {
                _onSpeechToTextResult = onSpeechToTextResult;

                startStatus = StartRecordingAndRecognizing(speakNow);
            }

            return startStatus;
        }
        public void StopSpeechToText()
        {
            _onSpeechToTextResult = null;
        }

        private SpeechToTextStatus StartRecordingAndRecognizing(string speakNow)
        {
            SpeechToTextStatus startStatus = SpeechToTextStatus.notWork;

            // Without a microphone the feature is null, and notSupport is returned.
            var feature = CrossCurrentActivity.Current.Activity.PackageManager.HasSystemFeature(PackageManager.FeatureMicrophone) ? PackageManager.FeatureMicrophone : null;

            switch (feature)
            {
                case PackageManager.FeatureMicrophone:

                    var currentActivity = CrossCurrentActivity.Current.Activity;

                    try
                    {
                        var voiceIntent = new Intent(Android.Speech.RecognizerIntent.ActionRecognizeSpeech);
                        voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraLanguageModel, Android.Speech.RecognizerIntent.LanguageModelFreeForm);
                        voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraPrompt, speakNow);
                        // Both silence limits are 1500 ms, the minimum input length is 15000 ms,
                        // and one result is requested in the default locale.
                        voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, 1500);
                        voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputPossiblyCompleteSilenceLengthMillis, 1500);
                        voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputMinimumLengthMillis, 15000);
                        voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraMaxResults, 1);
                        voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraLanguage, Java.Util.Locale.Default);

                        // The result arrives later through OnActivityResult under
                        // REQUEST_OPEN_VOICE_DIALOG; the status returned here stays notWork.
                        currentActivity.StartActivityForResult(voiceIntent, REQUEST_OPEN_VOICE_DIALOG);
                    }
                    catch (ActivityNotFoundException)
                    {
                        // Raised when no activity can handle the recognition intent.
                        startStatus = SpeechToTextStatus.notWorkService;
                    }
                    break;

                default:

                    startStatus = SpeechToTextStatus.notSupport;
                    break;
            }

            return startStatus;
        }

        /// <summary>
        /// Ignores other request codes. A cancelled result, an empty match list or an exception
        /// while reading the data leaves speech null, and the callback is still invoked with that
        /// null.
        /// </summary>
        public static void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            if (requestCode == REQUEST_OPEN_VOICE_DIALOG)
            {
                string speech = null;
                if (resultCode == Result.Ok)
                {
                    try
                    {
                        var matches = data.GetStringArrayListExtra(Android.Speech.RecognizerIntent.ExtraResults);
                        if (matches.Count > 0)
                        {
                            speech = matches[0];
                        }
                    }
                    catch (Exception) { }
                }
                _onSpeechToTextResult?.Invoke(speech);
            }
        }
    }
}
