/*
 * Drives SoundReminderService through SoundReminderOnActuationHandler.SendSoundReminderCommand,
 * which sends an action with ticker, title and message extras. Playing starts a host, sends
 * MediaPlay and advances by zero so that work due now runs, and returns with one sound playing.
 * The tests cover the foreground notification, looping and volume, the delay before speech, pause,
 * resume and stop, the Cancel action, and reactions to audio focus changes.
 */
using System.Collections.Generic;
using System.Linq;

using Android.Media;
using Xunit;

namespace NorsaVo.Droid.Tests
{
    public class SoundReminderServiceTests
    {
        static void Send(string action) => SoundReminderOnActuationHandler.SendSoundReminderCommand(action,
            new Dictionary<string, string> { { "ticker", "News" }, { "title", "News" }, { "message", "News starts" } });

        static StandIn.Host Playing()
        {
            var host = TestHost.Start();
            Send(SoundReminderService.Action.MediaPlay);
            host.Advance(0);
            return host;
        }

        [Fact]
        public void Play_GoesForegroundPlaysFiveTimesThenSpeaks()
        {
            var host = Playing();

            // The service is started with the MEDIA_PLAY action and returns Sticky.
            Assert.Contains("service SoundReminderService started (SoundReminderService.Action.MEDIA_PLAY): Sticky", host.Output);
            var notification = host.Notifications.Values.Single();
            // The foreground notification shows the title, the message as big text and a single
            // Cancel action.
            Assert.Equal(("News", "News starts", "Cancel"), (notification.Title, notification.BigText, notification.Actions.Single().Title));
            var sound = host.Sounds.Single();
            // The sound loops with a count of 4 at volume 7/15, about 0.47.
            Assert.Equal((4, 7f / 15, "playing"), (sound.Loop, sound.Volume, sound.State));
            // Speech starts 6 000 ms after play, and not one millisecond before.
            host.Advance(5_999);
            Assert.Empty(host.Spoken);
            host.Advance(1);
            Assert.Equal(new[] { "News starts" }, host.Spoken);
            host.Advance(24_000);
            Send(SoundReminderService.Action.MediaPlay);
            host.Advance(0);
            // Another MediaPlay 30 s after the start creates a second sound but still only one
            // notification.
            Assert.Equal(2, host.Sounds.Count);
            Assert.Single(host.Notifications);
        }

        [Fact]
        public void Pause_LeavesForeground_PlayResumesTheSameStream_StopReleasesIt()
        {
            var host = Playing();

            Send(SoundReminderService.Action.MediaPause);
            Assert.Equal("paused", host.Sounds.Single().State);
            // Pause leaves the foreground, so the notification goes away.
            Assert.Empty(host.Notifications);

            Send(SoundReminderService.Action.MediaPlay);
            // Play resumes the same single stream and brings the notification back.
            Assert.Equal("playing", host.Sounds.Single().State);
            Assert.Single(host.Notifications);

            Send(SoundReminderService.Action.MediaPause);
            Assert.Equal("paused", host.Sounds.Single().State);
            Send(SoundReminderService.Action.MediaStop);
            Assert.Equal("released", host.Sounds.Single().State);
            // Stop releases the paused stream and ends the service.
            Assert.Empty(host.Services);
        }

        [Fact]
        public void StopAction_StopsTheStreamAndTheService()
        {
            var host = Playing();

            // Action 0 is the Cancel action on the notification.
            host.PressAction(host.Notifications.Keys.Single(), 0);
            host.Advance(6_000);

            Assert.Equal("stopped", host.Sounds.Single().State);
            Assert.Empty(host.Services);
            Assert.Empty(host.Notifications);
            Assert.Null(host.AudioFocusOwner);
            // After 6 s nothing has been spoken, as the stop came before the speech delay ran out.
            Assert.Empty(host.Spoken);
            // The service also gives up audio focus and shuts down text to speech.
            Assert.Contains("text to speech shut down", host.Output);
        }

        [Fact]
        public void AudioFocus_TransientLossPauses_GainResumes_DuckLowersVolume_LossStops()
        {
            var host = Playing();
            var sound = host.Sounds.Single();

            // A transient loss pauses the sound, and regaining focus resumes it at full volume 1.
            host.AudioFocusOwner.OnAudioFocusChange(AudioFocus.LossTransient);
            Assert.Equal("paused", sound.State);
            host.AudioFocusOwner.OnAudioFocusChange(AudioFocus.Gain);
            Assert.Equal(("playing", 1f), (sound.State, sound.Volume));
            host.AudioFocusOwner.OnAudioFocusChange(AudioFocus.LossTransientCanDuck);
            // A loss that may duck lowers the volume to 0.1 without pausing.
            Assert.Equal(0.1f, sound.Volume);
            host.AudioFocusOwner.OnAudioFocusChange(AudioFocus.Loss);
            // A permanent loss stops the sound and ends the service.
            Assert.Equal("stopped", sound.State);
            Assert.Empty(host.Services);
        }
    }
}
