/*
 * Exercises the Android speech-to-text and permission services through the Xamarin.Forms
 * DependencyService, each test first restarting the app on a fresh device set up by
 * TestHost.Start. The phone tests drive the recogniser activity and its answer. The TV tests drive
 * the voice dialog and the bar inside it. The rest check how API level and TV mode decide whether
 * RecordAudio and exact-alarm permissions count as granted or must be requested. Results travel
 * back into the services only when the host answers an activity or permission request.
 */
using System.Collections.Generic;
using System.Linq;

using Android;
using Android.App;
using Android.Content;
using Android.Speech;
using NorsaVo.Services;
using VoiceBarLibrary;
using Xamarin.Forms;
using Xunit;

namespace NorsaVo.Droid.Tests
{
    public class SpeechToTextTests
    {
        /// <summary>
        /// Stops any running session before returning the shared service, so a start made through
        /// this helper begins from idle rather than reporting isUse.
        /// </summary>
        static ISpeechToText Speech()
        {
            var speech = DependencyService.Get<ISpeechToText>();
            speech.StopSpeechToText();
            return speech;
        }

        [Fact]
        public void Phone_OpensRecogniserAndGivesFirstMatchOrNullWhenCancelled()
        {
            var host = TestHost.Start();
            var heard = new List<string>();

            // The start reports notWork at once even though it opened the recogniser; the heard
            // text comes back only when the host answers request 1004.
            Assert.Equal(SpeechToTextStatus.notWork, Speech().StartSpeechToText(heard.Add, "Speak now"));
            var started = host.StartedForResult.Single();
            Assert.Equal((1004, "Speak now"), (started.RequestCode, started.Intent.GetStringExtra(RecognizerIntent.ExtraPrompt)));
            // Two matches are offered, but only the first, "weather", reaches the callback.
            host.AnswerActivity(1004, Result.Ok, new Intent().PutStringArrayListExtra(RecognizerIntent.ExtraResults, new List<string> { "weather", "whether" }));
            // Fetched without the stop in Speech(), the service still counts as in use after
            // delivering its result, so this start is refused with isUse and adds nothing to
            // heard.
            Assert.Equal(SpeechToTextStatus.isUse, DependencyService.Get<ISpeechToText>().StartSpeechToText(heard.Add, "Speak now"));

            Speech().StartSpeechToText(heard.Add, "Speak now");
            // A cancelled recogniser is reported as a null result rather than being skipped.
            host.AnswerActivity(1004, Result.Canceled);

            // The isUse call added no entry, so the list holds exactly the first match and the
            // cancellation's null.
            Assert.Equal(new[] { "weather", null }, heard);
        }

        [Fact]
        public void Phone_WithoutRecogniserActivityReturnsNotWorkService()
        {
            TestHost.Start(h => h.HasRecognizer = false);

            Assert.Equal(SpeechToTextStatus.notWorkService, Speech().StartSpeechToText(t => { }, "Speak now"));
        }

        [Fact]
        public void Tv_VoiceDialogSubmitsWhatTheBarHearsAndReportsItsDismissal()
        {
            var host = TestHost.Start(h => h.Granted.Add(Manifest.Permission.RecordAudio), tv: true);
            var heard = new List<string>();

            // Granting RecordAudio up front lets the dialog open straight away instead of showing
            // the rationale alert.
            Assert.Equal(SpeechToTextStatus.notWork, Speech().StartTvSpeechToText(heard.Add, "Speak now"));
            host.Dialogs.Single().FindViewById<VoiceBar>(Resource.Id.search_view).StartRecognition();
            host.Hear("news");

            Assert.Empty(host.Dialogs);
            // The dialog's dismissal is reported as null before the heard text, so null comes
            // first.
            Assert.Equal(new[] { null, "news" }, heard);
        }

        [Fact]
        public void Tv_WhenRationaleIsDueShowsAlertWhoseButtonAsksAndOpensTheDialog()
        {
            // A denied permission makes the rationale due, so an explanatory alert comes before
            // the voice dialog.
            var host = TestHost.Start(h => h.Denied.Add(Manifest.Permission.RecordAudio), tv: true);
            var heard = new List<string>();

            Speech().StartTvSpeechToText(heard.Add, "Speak now");

            var alert = (AlertDialog)host.Dialogs.Single();
            Assert.Equal("Allow NorsaVo to use the microphone to search by voice.", alert.Message);
            alert.GetButton((int)DialogButtonType.Positive).PerformClick();
            Assert.Equal(1006, host.PermissionRequests.Last().RequestCode);
            // After the click the alert is replaced by the voice dialog, yet nothing is heard
            // until the bar is used.
            Assert.IsNotType<AlertDialog>(host.Dialogs.Single());
            Assert.Empty(heard);
        }

        [Fact]
        public void Tv_BarWithoutAudioPermissionAsksForIt()
        {
            // With RecordAudio neither granted nor denied, opening the dialog works, and only
            // starting the bar triggers the request with code 1006.
            var host = TestHost.Start(tv: true);
            Speech().StartTvSpeechToText(t => { }, "Speak now");

            host.Dialogs.Single().FindViewById<VoiceBar>(Resource.Id.search_view).StartRecognition();

            var request = host.PermissionRequests.Last();
            Assert.Equal((Manifest.Permission.RecordAudio, 1006), (request.Permissions.Single(), request.RequestCode));
        }

        [Fact]
        public void RecordAudio_IsGrantedOffTvAndBelow23_AndCheckedAndRequestedOnTvFrom23()
        {
            TestHost.Start(api: 33);
            // One service instance is kept across the restarts below, so its answers follow the
            // current device settings.
            var permissions = DependencyService.Get<IPermissions>();
            Assert.True(permissions.HasRecordAudioPermission());
            TestHost.Start(tv: true, api: 22);
            Assert.True(permissions.HasRecordAudioPermission());

            var host = TestHost.Start(tv: true, api: 23);
            Assert.False(permissions.HasRecordAudioPermission());
            permissions.RequestRecordAudioPermission();
            Assert.Equal(1006, host.PermissionRequests.Single().RequestCode);
            // Refusing the request is what makes the rationale due on the next check.
            host.AnswerPermissions(false);
            Assert.True(permissions.ShouldShowRecordAudioPermissionRationale());
        }

        [Fact]
        public void ExactAlarms_AreGrantedBelow31_AndCheckedAndRequestedFrom31()
        {
            TestHost.Start(api: 30);
            var permissions = DependencyService.Get<IPermissions>();
            Assert.True(permissions.HasSheduleExactAlarmPermission());

            var host = TestHost.Start(api: 31);
            Assert.False(permissions.HasSheduleExactAlarmPermission());
            permissions.RequestSheduleExactAlarmPermission();
            var settings = host.StartedForResult.Single();
            // From API 31 the request opens the system exact-alarm settings page for this package
            // rather than a permission prompt.
            Assert.Equal(("android.settings.REQUEST_SCHEDULE_EXACT_ALARM", "package:com.prirarel.NorsaVo", 1008), (settings.Intent.Action, settings.Intent.Data.ToString(), settings.RequestCode));
            host.Granted.Add("android.permission.SCHEDULE_EXACT_ALARM");
            // The settings page answers Canceled, yet the permission is read again from the
            // device, so the later check passes.
            host.AnswerActivity(1008, Result.Canceled);
            Assert.True(permissions.HasSheduleExactAlarmPermission());
        }
    }
}
