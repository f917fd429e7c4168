// Stand-in for Android.Media, Android.Speech and Android.Speech.Tts: sound pools, media players,
// audio focus, speech recognisers and text to speech on the stand-in host, which keeps what is
// played and spoken.
using System;
using System.Collections.Generic;

using Android.Content;
using Android.OS;
using StandIn;

namespace Android.Media
{
    public enum Stream { Music = 3 }
    public enum AudioFocus { Gain = 1, Loss = -1, LossTransient = -2, LossTransientCanDuck = -3 }
    public enum AudioFocusRequest { Failed = 0, Granted = 1 }

    public class AudioManager : Java.Lang.Object
    {
        public interface IOnAudioFocusChangeListener
        {
            void OnAudioFocusChange(AudioFocus focusChange);
        }

        public int GetStreamVolume(Stream streamType) => Host.Current.MusicVolume;
        public int GetStreamMaxVolume(Stream streamType) => Host.Current.MaxMusicVolume;
    }

    public class SoundPool : Java.Lang.Object
    {
        public interface IOnLoadCompleteListener
        {
            void OnLoadComplete(SoundPool soundPool, int sampleId, int status);
        }

        readonly List<string> samples = new List<string>();
        readonly List<Host.Sound> streams = new List<Host.Sound>();
        IOnLoadCompleteListener onLoadComplete;

        public SoundPool(int maxStreams, Stream streamType, int srcQuality) { }

        public class Builder
        {
            /// <summary>
            /// The requested stream count is ignored in this stub.
            /// </summary>
            public Builder SetMaxStreams(int maxStreams) => this;
            public SoundPool Build() => new SoundPool(1, Stream.Music, 0);
        }

        public void SetOnLoadCompleteListener(IOnLoadCompleteListener listener) => onLoadComplete = listener;

        /// <summary>
        /// As on Android, the load finishes later, on the main looper, with status 0 when the
        /// resource has a file.
        /// </summary>
        public int Load(Context context, int resId, int priority)
        {
            samples.Add(Content.Res.Resources.Lookup(resId).Name);
            int sampleId = samples.Count;
            int status = Content.Res.Resources.File(resId) != null ? 0 : 1;
            Host.Current.Post(0, () => onLoadComplete?.OnLoadComplete(this, sampleId, status));
            return sampleId;
        }

        public int Play(int soundId, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            // An id that Load never returned throws here, whereas Android's play returns stream id
            // 0. Only the left volume is kept, and the right volume, priority and rate are
            // ignored.
            var sound = new Host.Sound { Name = samples[soundId - 1], Volume = leftVolume, Loop = loop, State = "playing" };
            streams.Add(sound);
            Host.Current.Sounds.Add(sound);
            Host.Current.Show($"sound {sound.Name} playing {loop + 1} times at volume {leftVolume:0.##}");
            return streams.Count;
        }

        Host.Sound StreamOf(int streamId) => streamId > 0 && streamId <= streams.Count ? streams[streamId - 1] : new Host.Sound();

        public void Pause(int streamId) => StreamOf(streamId).State = "paused";
        public void Resume(int streamId) { if (StreamOf(streamId).State == "paused") StreamOf(streamId).State = "playing"; }
        public void Stop(int streamId) => StreamOf(streamId).State = "stopped";
        public void SetVolume(int streamId, float leftVolume, float rightVolume) => StreamOf(streamId).Volume = leftVolume;
        public void Release() => streams.FindAll(s => s.State != "stopped").ForEach(s => s.State = "released");
    }

    /// <summary>
    /// Plays a raw WAV resource once and reports completion through the main looper when the
    /// length of its data has played.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        Host.Sound sound;
        long duration;
        public event EventHandler Completion;

        public static MediaPlayer Create(Context context, int resid)
        {
            if (!(Content.Res.Resources.File(resid) is string file)) return null;
            var wav = System.IO.File.ReadAllBytes(file);
            return new MediaPlayer
            {
                sound = new Host.Sound { Name = Content.Res.Resources.Lookup(resid).Name, Volume = 1 },
                duration = (wav.Length - 44) * 1000L / BitConverter.ToInt32(wav, 28),
            };
        }

        public void Start()
        {
            sound.State = "playing";
            Host.Current.Sounds.Add(sound);
            Host.Current.Show($"sound {sound.Name} playing");
            Host.Current.Post(duration, () => { sound.State = "completed"; Completion?.Invoke(this, EventArgs.Empty); });
        }

        /// <summary>
        /// Release does nothing in this stub, so a completion already posted by Start still fires,
        /// unlike Android, where a released player sends no more callbacks.
        /// </summary>
        public void Release() { }
    }
}

namespace Android.Speech
{
    public enum SpeechRecognizerError { }

    public static class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
        public const string ExtraPrompt = "android.speech.extra.PROMPT";
        public const string ExtraSpeechInputCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_COMPLETE_SILENCE_LENGTH_MILLIS";
        public const string ExtraSpeechInputPossiblyCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_POSSIBLY_COMPLETE_SILENCE_LENGTH_MILLIS";
        public const string ExtraSpeechInputMinimumLengthMillis = "android.speech.extras.SPEECH_INPUT_MINIMUM_LENGTH_MILLIS";
        public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraResults = "android.speech.extra.RESULTS";
    }

    public interface IRecognitionListener
    {
        void OnResults(Bundle results);
    }

    public class SpeechRecognizer : Java.Lang.Object
    {
        public const string ResultsRecognition = "results_recognition";
        IRecognitionListener listener;

        public static SpeechRecognizer CreateSpeechRecognizer(Context context)
        {
            var recognizer = new SpeechRecognizer();
            Host.Current.Recognizers.Add(recognizer);
            return recognizer;
        }

        public void SetRecognitionListener(IRecognitionListener listener) => this.listener = listener;

        /// <summary>
        /// The intent's extras are ignored here, and results arrive only when the host calls
        /// Deliver.
        /// </summary>
        public void StartListening(Intent recognizerIntent)
        {
            Host.Current.Listening = this;
            Host.Current.Show("speech recogniser listening");
        }

        internal void Deliver(string text)
        {
            var results = new Bundle();
            results.Put(ResultsRecognition, new List<string> { text });
            listener?.OnResults(results);
        }

        public void Destroy() => Host.Current.Recognizers.Remove(this);
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Error = -1, Success = 0 }
    public enum QueueMode { Flush = 0 }

    /// <summary>
    /// Reports a successful init through the main looper and keeps what it speaks.
    /// </summary>
    public class TextToSpeech : Java.Lang.Object
    {
        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }

        bool shutdown;

        public TextToSpeech(Context context, IOnInitListener listener)
        {
            // Init always reports Success in this stub, whereas Android can report Error.
            Host.Current.Post(0, () => listener.OnInit(OperationResult.Success));
        }

        /// <summary>
        /// The queue mode, params and utterance id are ignored here, and each text is recorded at
        /// once rather than queued.
        /// </summary>
        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            if (shutdown) return OperationResult.Error;
            Host.Current.Spoken.Add(text);
            Host.Current.Show($"spoken: {text}");
            return OperationResult.Success;
        }

        public void Shutdown()
        {
            shutdown = true;
            Host.Current.Show("text to speech shut down");
        }
    }
}
