/*
 * Runs an Android foreground service that plays a bundled reminder sound through a SoundPool,
 * shows an alarm-category notification with a stop button, and reads the notification message
 * aloud with text-to-speech. Intents with play, pause or stop actions reach OnStartCommand, which
 * records the action in currentAction and calls Play, Pause or Stop. The first Play only builds
 * the pool and starts loading. OnLoadComplete calls Play again once the load ends, provided play
 * is still the current action. IsPlaying and isPaused are shared by Play, Pause, Stop, the delayed
 * stop handler and the audio focus callback, and they decide whether Play resumes, starts fresh or
 * does nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Media;
using Plugin.CurrentActivity;
using static Android.Media.SoundPool;
using NorsaVo.Droid.Services;

namespace NorsaVo.Droid
{
    /// <summary>
    /// Exported = false keeps other apps from starting or binding the service; the foreground type
    /// marks it as media playback, matching the StartForeground calls made while sound plays.
    /// </summary>
    [Service(Enabled = true,
          Label = "Sound reminder service",
          ForegroundServiceType = ForegroundService.TypeMediaPlayback,
          Exported = false)]
    [IntentFilter(new String[] {
        "SoundReminderService.Action.MEDIA_PLAY",
        "SoundReminderService.Action.MEDIA_PAUSE",
        "SoundReminderService.Action.MEDIA_STOP"
        })]

    public class SoundReminderService : Service, AudioManager.IOnAudioFocusChangeListener, IOnLoadCompleteListener
    {
        // Handed out by OnBind, so a bound client can call GetService to reach this running
        // service instance directly.
        public class SoundReminderBinder : Binder
        {
            SoundReminderService _service;
            public SoundReminderBinder(SoundReminderService service)
            {
                _service = service;
            }

            public SoundReminderService GetService()
            {
                return _service;
            }
        }

        // OnStartCommand switches on MediaPlay, MediaPause and MediaStop, and handles Stop
        // separately by dropping the notification and stopping the service.
        public static class Action
        {
            public const string Absent = "SoundReminderService.Action.ABSENT";
            public const string MediaPlay = "SoundReminderService.Action.MEDIA_PLAY";
            public const string MediaPause = "SoundReminderService.Action.MEDIA_PAUSE";
            public const string MediaStop = "SoundReminderService.Action.MEDIA_STOP";
            public const string Stop = "SoundReminderService.Action.STOP";
        }

        // Put on the notification's content intent together with DefaultNotifyTag, so
        // IsSoundReminderNotification can tell that an activity launch came from this
        // notification.
        public const string TagKey = "tag";

        private const string defaultChannelId = "defaultSunnySoundReminderServiceChannelId";
        private const string defaultChannelName = "Default NorsaVo sound reminder service channel";
        private const string defaultChannelDescription = "The default channel for NorsaVo sound reminder foreground service.";
        public const string DefaultNotifyTag = "norsavo_sound_reminder_service";
        // Pre-incremented in StartForeground, so the first notification id is 1 and each later
        // call uses a new nonzero id.
        private int messageId = 0;
        // Set after the first CreateNotificationChannel call, so the channel is registered once
        // per service instance.
        private bool channelInitialized = false;

        private SoundPool soundPool;
        private AudioManager audioManager;
        private AudioFocusRequestCompat audioFocusRequest;

        // Holds -1 until SoundPool.Load returns an id; Play starts a stream only when soundId is
        // above zero.
        private int soundId = -1;
        // Set by SoundPool.Play and reused by Pause, Stop, Resume and SetVolume to address that
        // one stream.
        private int streamId = -1;

        SoundReminderBinder sbinder;
        // Play returns early while IsPlaying is set; isPaused, set by Pause, makes the next Play
        // resume the stream instead of starting a new one.
        private bool IsPlaying = false;
        private bool isPaused = false;

        // Starts as MediaStop, so OnLoadComplete plays only when a play intent arrived before
        // loading finished.
        string currentAction = Action.MediaStop;
        // Filled from the latest intent extras; messageNotification is also the text handed to
        // text-to-speech.
        string tickerNotification;
        string titleNotification;
        string messageNotification;

        SimpleTextToSpeech sTextToSpeech;
        Handler ttsHandler;
        Handler stopHandler;

        const string TTS_MSG_KEY = "tts_msg";

        public override void OnCreate()
        {
            base.OnCreate();
            audioManager = (AudioManager)GetSystemService(AudioService);

            // Reads the text from the message bundle under TTS_MSG_KEY and speaks it only if a
            // speech engine has been created by Play.
            ttsHandler = new Handler((msg) =>
            {
                Bundle bundle = msg.Data;
                var str = bundle.GetString(TTS_MSG_KEY);
                sTextToSpeech?.Speak(str);
            });

            // Shuts down text-to-speech later, on a timer armed by Play. The sound has ended by
            // then, so a later Play starts it again.
            stopHandler = new Handler((msg) =>
            {
                sTextToSpeech?.Shutdown();
                IsPlaying = false;
            });
        }


        // Creates the binder on the first bind and returns that same instance on every later bind.
        public override IBinder OnBind(Intent intent)
        {
            if (sbinder == null)
            {
                sbinder = new SoundReminderBinder(this);
            }
            return sbinder;
        }


        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Play and Pause switch this to Sticky. If the system then restarts the service, the
            // intent is null, nothing runs and NotSticky is returned.
            var start = StartCommandResult.NotSticky;

            if (intent != null)
            {
                if (intent.Action.Equals(Action.Stop))
                {
                    // Stop service
                    StopForeground(true);
                    // StopSelfResult stops the service only when startId is the most recent start
                    // request.
                    StopSelfResult(startId);
                }
                else
                {
                    // Extras are copied only when present, so an intent without extras keeps the
                    // texts from the previous one.
                    if (intent.Extras != null)
                    {
                        tickerNotification = intent.GetStringExtra("ticker");
                        titleNotification = intent.GetStringExtra("title");
                        messageNotification = intent.GetStringExtra("message");
                    }

                    // Actions outside the three cases leave the state unchanged and return
                    // NotSticky.
                    switch (intent.Action)
                    {
                        case Action.MediaPlay:

                            currentAction = Action.MediaPlay;

                            start = StartCommandResult.Sticky;
                            Play();
                            break;
                        case Action.MediaStop:
                            currentAction = Action.MediaStop;

                            Stop();
                            break;
                        case Action.MediaPause:
                            currentAction = Action.MediaPause;

                            start = StartCommandResult.Sticky;
                            Pause();
                            break;
                    }
                }
            }

            return start;
        }

        // A single-stream pool is enough because only one sound plays. Below API 21 the old
        // constructor is used. Load is asynchronous: it returns the id at once and reports
        // completion to OnLoadComplete.
        void InitializePlayer()
        {
            if ((int)Build.VERSION.SdkInt < 21)
            {
                soundPool = new SoundPool(1, Stream.Music, 0); // Deprecated constructor, used for older Android versions
            }
            else
            {
                soundPool = new SoundPool.Builder()
                  .SetMaxStreams(1)
                  .Build();
            }

            soundPool.SetOnLoadCompleteListener(this); // Will play audio after audio file has loaded
            soundId = soundPool.Load(ApplicationContext, Resource.Raw.sound_reminders, 1);
        }

        // Checks currentAction, so a pause or stop that arrives while the sound is loading keeps
        // it from starting.
        public void OnLoadComplete(SoundPool soundPool, int sampleId, int status)
        {
            if (currentAction == Action.MediaPlay)
            {
                // Audio has now loaded and can now start playing
                Play();
            }
        }

        // Notification channels exist only from API 26; on older versions only the flag is set.
        // The channel has no sound because the reminder sound comes from the SoundPool.
        private void CreateNotificationChannel()
        {
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                var name = new Java.Lang.String(defaultChannelName);

                NotificationChannel channel = new NotificationChannel(defaultChannelId, name, NotificationImportance.Default);
                channel.LightColor = Color.Blue;
                channel.Description = defaultChannelDescription;
                channel.LockscreenVisibility = NotificationVisibility.Private;
                channel.SetSound(null, null);
                NotificationManager notificationManager = (NotificationManager)ApplicationContext.GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
            channelInitialized = true;
        }

        private void StartForeground()
        {
            if (!channelInitialized)
            {
                CreateNotificationChannel();
            }

            Intent mainIntent = new Intent(ApplicationContext, typeof(MainActivity));
            mainIntent.PutExtra(TagKey, DefaultNotifyTag);

            // CancelCurrent replaces any earlier pending intent with the same request code.
            // Immutable is added only from API 23, where the flag exists.
            PendingIntent mainPendingIntent = PendingIntent.GetActivity(ApplicationContext, 0, mainIntent, PendingIntentFlags.CancelCurrent | (Build.VERSION.SdkInt >= BuildVersionCodes.M ? PendingIntentFlags.Immutable : 0));

            //Prepare notification action
            NotificationCompat.Builder mBuilder = new NotificationCompat.Builder(ApplicationContext, defaultChannelId);

            Bitmap largeIconBitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.logo);

            // SetSound(null) together with all defaults minus Sound keeps the notification silent,
            // leaving vibration and lights to the defaults.
            mBuilder.SetContentIntent(mainPendingIntent)
              .SetTicker(new Java.Lang.String(tickerNotification))
              .SetContentTitle(titleNotification)
              .SetLargeIcon(largeIconBitmap)
              .SetStyle(new NotificationCompat.BigTextStyle().BigText(messageNotification))
              .SetCategory(Notification.CategoryAlarm)
              .SetSmallIcon(Resource.Drawable.logo)
              .SetSound(null)
              .SetDefaults((int)(NotificationDefaults.All & ~NotificationDefaults.Sound));

            if ((int)Build.VERSION.SdkInt >= 24)
            {
                mBuilder.SetPriority(NotificationCompat.PriorityMax);
            }

            // The stop button sends MediaStop back to this service, and OnStartCommand then calls
            // Stop.
            Intent stopIntent = new Intent(this, typeof(SoundReminderService));
            stopIntent.SetAction(Action.MediaStop);

            PendingIntent stopPendingIntent = PendingIntent.GetService(this, 0, stopIntent, PendingIntentFlags.CancelCurrent | (Build.VERSION.SdkInt >= BuildVersionCodes.M ? PendingIntentFlags.Immutable : 0));

            var stopAction = new NotificationCompat.Action(Resource.Drawable.ic_mtrl_media_btn_stop, GetString(Resource.String.action_cancel), stopPendingIntent);

            mBuilder.AddAction(stopAction);

            Notification notification = mBuilder.Build();

            StartForeground(++messageId, notification);
        }

        // Follows one of three paths. A paused stream with a live pool is resumed and the
        // notification restored. With no pool, the player is built and the method returns;
        // OnLoadComplete calls Play again. With a loaded sound, a new stream starts, the message
        // is scheduled for speech and the shutdown timer is armed.
        private void Play()
        {
            if (IsPlaying) return;
            if (isPaused && soundPool != null)
            {
                isPaused = false;
                soundPool.Resume(streamId);
                IsPlaying = true;
                StartForeground();
            }
            else
            {
                if (soundPool == null) { InitializePlayer(); return; }

                if (soundId > 0)
                {
                    IsPlaying = true;

                    StartForeground();

                    sTextToSpeech = new SimpleTextToSpeech(ApplicationContext);

                    // Request audio focus for playback
                    var audioAttributesBuilder = new AudioAttributesCompat.Builder()
                        .SetContentType(AudioAttributesCompat.ContentTypeMusic)
                        .SetUsage(AudioAttributesCompat.UsageMedia);

                    var audioFocusRequestBuilder = new AudioFocusRequestCompat.Builder(AudioManagerCompat.AudiofocusGain)
                        .SetAudioAttributes(audioAttributesBuilder.Build())
                        .SetOnAudioFocusChangeListener(this);

                    // The request is kept in audioFocusRequest so OnDestroy can abandon it. A
                    // refused request is only logged, and the sound plays anyway.
                    var focusResult = AudioManagerCompat.RequestAudioFocus(audioManager, audioFocusRequest = audioFocusRequestBuilder.Build());
                    if (focusResult != (int)AudioFocusRequest.Granted)
                    {
                        System.Console.WriteLine("Could not get audio focus");
                    }

                    // Get the current volume
                    int val = audioManager.GetStreamVolume(Stream.Music);
                    int max = audioManager.GetStreamMaxVolume(Stream.Music);
                    // Scales playback to the current music volume, for example 6 of 15 gives 0.4
                    // for both channels.
                    float volume = ((float)val) / max;

                    // Priority 1, rate 1f, and a loop count of 4, which is 4 repeats, so the sound
                    // plays 5 times in all.
                    streamId = soundPool.Play(soundId, volume, volume, 1, 4, 1f);

                    var ttsMessage = ttsHandler.ObtainMessage();
                    var bundle = new Bundle();
                    bundle.PutString(TTS_MSG_KEY, messageNotification);
                    ttsMessage.Data = bundle;

                    // The message is read aloud 6 seconds after the sound starts, and TTS is shut
                    // down after 30 seconds. Both timers still fire if playback is stopped
                    // earlier, but OnDestroy has shut TTS down by then.
                    ttsHandler?.SendMessageDelayed(ttsMessage, 6000);

                    stopHandler?.SendMessageDelayed(stopHandler.ObtainMessage(), 30000);
                }
            }
        }

        // Returns true only when the intent's tag extra equals DefaultNotifyTag, as set on the
        // content intent; a null intent or one without extras gives false.
        public static bool IsSoundReminderNotification(Intent intent)
        {
            if(intent?.Extras != null)
            {
                var tag = intent.GetStringExtra(TagKey);
                return tag != null && tag.Equals(DefaultNotifyTag);
            }
            return false;
        }

        // Does nothing before the pool exists. Otherwise the stream is paused if it is playing,
        // the notification is always removed and isPaused is set, so the next Play resumes.
        private void Pause()
        {
            if (soundPool == null) return;
            if (IsPlaying) { soundPool.Pause(streamId); IsPlaying = false; }

            StopForeground(true);

            isPaused = true;
        }

        // Clears isPaused so a later Play starts a fresh stream; StopSelf ends the service, which
        // then runs OnDestroy.
        private void Stop()
        {
            if (soundPool == null) return;
            if (IsPlaying) { soundPool.Stop(streamId); IsPlaying = false; }

            isPaused = false;
            StopForeground(true);
            StopSelf();
        }


        // Shuts down speech, gives up the focus request Play made and releases the pool; nulling
        // soundPool makes Pause and Stop return early afterwards.
        public override void OnDestroy()
        {
            base.OnDestroy();

            sTextToSpeech?.Shutdown();
            if (audioFocusRequest != null)
            {
                AudioManagerCompat.AbandonAudioFocusRequest(audioManager, audioFocusRequest);
            }

            if (soundPool != null)
            {
                soundPool.Release();
                soundPool = null;
            }
        }

        // On gain, playback is resumed and set to full volume 1.0 rather than the ratio Play
        // computed. Ducking lowers the volume to 0.1. A permanent loss stops the service, and a
        // transient loss pauses it so a later gain resumes.
        public void OnAudioFocusChange([GeneratedEnum] AudioFocus focusChange)
        {
            switch (focusChange)
            {
                case AudioFocus.Gain: // Focus gained

                    if (soundPool == null) InitializePlayer();

                    if (!IsPlaying)
                    {
                        soundPool.Resume(streamId);
                        isPaused = false;
                        IsPlaying = true;
                    }

                    soundPool.SetVolume(streamId, 1.0f, 1.0f); // Turn up volume
                    break;

                case AudioFocus.LossTransientCanDuck:
                    // Focus lost for a short time, but playback may go on quietly

                    if (IsPlaying)
                        soundPool.SetVolume(streamId, 0.1f, 0.1f); // Turn down the volume but keep playing
                    break;


                case AudioFocus.Loss: // Lose focus permanently
                                      // Stop track, clean up resources
                    Stop();
                    break;


                case AudioFocus.LossTransient: // Temporary loss of focus, can loud but not play sound

                    Pause();
                    break;

                default: break;
            }
        }
    }
}
