/*
 * Launches Android's built-in speech recognition screen from the current activity and hands the
 * first recognized phrase to a caller-supplied callback. StartSpeechToText stores the callback in
 * a static field and launches the recognizer intent. The hosting activity must forward its
 * activity results to the static OnActivityResult, which matches the request code and invokes the
 * stored callback. While a callback is stored, further starts return OK without launching anything
 * until StopSpeechToText clears it.
 */
using Android.App;
using Android.Content;
using Android.Speech;
using Plugin.CurrentActivity;
using NorsaVo.Services;
using System;
using System.Collections.Generic;


namespace Sunny.Droid
{
    public class SpeechToText : ISpeechToText
    {
        /// <summary>
        /// Request code passed to StartActivityForResult and checked again in OnActivityResult to
        /// pick out this screen's result.
        /// </summary>
        public static readonly int REQUEST_OPEN_VOICE_DIALOG = 1004;

        /// <summary>
        /// Static so the static OnActivityResult can reach it; it is shared by every instance.
        /// </summary>
        private static ISpeechToTextResult _onSpeechToTextResult;

        public SpeechToTextStatus StartSpeechToText(ISpeechToTextResult onSpeechToTextResult, string speakNow)
        {
            SpeechToTextStatus result = SpeechToTextStatus.OK;

            if (_onSpeechToTextResult == null)
            {
                _onSpeechToTextResult = onSpeechToTextResult;
                result = StartRecordingAndRecognizing(speakNow);
            }
            return result;
        }

        public void StopSpeechToText()
        {
            _onSpeechToTextResult = null;
        }

        private SpeechToTextStatus StartRecordingAndRecognizing(string speakNow)
        {
            var result = SpeechToTextStatus.Error;

            var microphoneFeatureName = Android.Content.PM.PackageManager.FeatureMicrophone;
            // Without a microphone nothing is launched and ErrorMicrophoneNotFound is returned.
            if (CrossCurrentActivity.Current.Activity.PackageManager.HasSystemFeature(microphoneFeatureName))
            {
                Activity currentActivity = CrossCurrentActivity.Current.Activity;
                try
                {
                    Intent intent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
                    intent.PutExtra(RecognizerIntent.ExtraLanguageModel, RecognizerIntent.LanguageModelFreeForm);
                    intent.PutExtra(RecognizerIntent.ExtraPrompt, speakNow);
                    // These extras use string keys with millisecond values, so 1500 is 1.5 seconds
                    // of silence and 15000 is 15 seconds.
                    intent.PutExtra("android.speech.extras.SPEECH_INPUT_COMPLETE_SILENCE_LENGTH_MILLIS", 1500);
                    intent.PutExtra("android.speech.extras.SPEECH_INPUT_POSSIBLY_COMPLETE_SILENCE_LENGTH_MILLIS", 1500);
                    intent.PutExtra("android.speech.extras.SPEECH_INPUT_MINIMUM_LENGTH_MILLIS", 15000);
                    intent.PutExtra(RecognizerIntent.ExtraMaxResults, 1);
                    intent.PutExtra(RecognizerIntent.ExtraLanguage, Java.Util.Locale.Default);
                    // The recognized text arrives later through OnActivityResult, so OK here only
                    // means the screen was launched.
                    currentActivity.StartActivityForResult(intent, REQUEST_OPEN_VOICE_DIALOG);
                    result = SpeechToTextStatus.OK;
                }
                catch (ActivityNotFoundException)
                {
                    result = SpeechToTextStatus.ErrorActivityNotFound;
                }
            }
            else
            {
                result = SpeechToTextStatus.ErrorMicrophoneNotFound;
            }
            return result;           
        }

        public static void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == REQUEST_OPEN_VOICE_DIALOG)
            {
                string speechToText = null;
                // A cancelled or other non-OK result still reaches the callback, with null.
                if (resultCode == Result.Ok)
                {
                    // Any exception while reading the results is swallowed, which leaves
                    // speechToText null.
                    try
                    {
                        IList<string> matchesList = data.GetStringArrayListExtra(RecognizerIntent.ExtraResults);
                        if (matchesList.Count > 0)
                        {
                            speechToText = matchesList[0];
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                _onSpeechToTextResult?.Invoke(speechToText);
            }
        }

      }
}
