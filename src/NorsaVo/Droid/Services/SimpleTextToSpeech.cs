/*
 * Constructing the object registers it as the engine's init listener. Until OnInit reports
 * success, Speak only stores the latest text, and OnInit then speaks it. Each spoken text flushes
 * whatever the engine is still saying.
 */
using Android.Content;
using Android.Speech.Tts;

namespace NorsaVo.Droid.Services
{
    /// <summary>
    /// Speaks through Android's TextToSpeech. Text given before the engine is initialised is
    /// spoken once it is.
    /// </summary>
    public class SimpleTextToSpeech : Java.Lang.Object, TextToSpeech.IOnInitListener
    {
        TextToSpeech textToSpeech;
        bool initialized;
        string pendingText;

        public SimpleTextToSpeech(Context context)
        {
            textToSpeech = new TextToSpeech(context, this);
        }

        public void OnInit(OperationResult status)
        {
            // On failure, initialized stays false, so every later text is only stored and never
            // spoken.
            initialized = status == OperationResult.Success;
            if (initialized && pendingText != null)
            {
                Speak(pendingText);
            }
        }

        public void Speak(string text)
        {
            if (!initialized)
            {
                pendingText = text;
                return;
            }
            pendingText = null;
            textToSpeech?.Speak(text, QueueMode.Flush, null, null);
        }

        public void Shutdown()
        {
            textToSpeech?.Shutdown();
            // Speak keeps returning quietly after this, because the engine call is
            // null-conditional.
            textToSpeech = null;
        }
    }
}
