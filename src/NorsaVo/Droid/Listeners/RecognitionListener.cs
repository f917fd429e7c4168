/*
 * Bridges SpeechRecognizer callbacks to public Action fields, so callers can subscribe to
 * readiness, loudness, error, partial and final result events without subclassing. Events that
 * have no matching field are accepted and dropped.
 */
using System;

using Android.OS;
using Android.Runtime;
using Android.Speech;

using Java.Lang;
using Java.Util;

using TextToSpeech = Android.Speech.Tts.TextToSpeech;

namespace NorsaVo.Droid.Listeners
{
	public class RecognitionListener : Java.Lang.Object, IRecognitionListener
	{
        public Action<Bundle> OnReadyForSpeechAction;

        public Action<float> OnRmsChangedAction;

        public Action<SpeechRecognizerError> OnErrorAction;

        public Action<Bundle> OnResultsAction;

        public Action<Bundle> OnPartialResultsAction;

        /// <summary>
        /// Beginning of speech, buffer, end of speech and OnEvent have no action field, so these
        /// callbacks do nothing.
        /// </summary>
        public void OnBeginningOfSpeech() 
        {


        }

        public void OnBufferReceived(byte[] buffer)
        {

        }

        public void OnEndOfSpeech()
        {

        }

        public void OnError([GeneratedEnum] SpeechRecognizerError error)
        {
            OnErrorAction?.Invoke(error);
        }

        public void OnEvent(int eventType, Bundle @params)
        {

        }

        public void OnPartialResults(Bundle partialResults)
        {
            OnPartialResultsAction?.Invoke(partialResults);
        }

        public void OnReadyForSpeech(Bundle bundle)
        {
            OnReadyForSpeechAction?.Invoke(bundle);
        }

        public void OnResults(Bundle results)
        {
            // The bundle is passed on unchanged, so subscribers read the recognized text from it
            // themselves.
            OnResultsAction?.Invoke(results);
        }

        public void OnRmsChanged(float rmsdB)
        {
            // The level is forwarded as reported, in decibels.
            OnRmsChangedAction?.Invoke(rmsdB);
        }
    }
}
