/*
 * Provides speech input on TV devices by showing a dialog that holds a VoiceBar driven by an
 * Android SpeechRecognizer, rather than launching the recognizer activity. The dialog, recognizer,
 * listeners and permission helper are built on the first start and reused afterwards. A submitted
 * query closes the dialog and goes to the static callback shared with the other part of the class.
 * Any dismissal, including the one that follows a submit, passes null to that callback. When a
 * microphone permission rationale is due, an alert is shown first.
 */
using System;
using NorsaVo.Droid;
using Xamarin.Forms;
using VoiceBarLibrary;
using NorsaVo.Services;
using SpeechToTextStatus = NorsaVo.Services.SpeechToTextStatus;

namespace NorsaVo.Droid
{
    public partial class SpeechToText : ISpeechToText
    {
        private Permissions mPermissions;
        private Android.App.Dialog mVoiceDialog;
        private VoiceBar mVoiceBar;
        /// <summary>
        /// Static, so SetSpeechRecognizer can replace the recognizer the dialog created.
        /// </summary>
        private static Android.Speech.SpeechRecognizer mSpeechRecognizer;

        /// <summary>
        /// Returns isUse without doing anything when a callback is already registered. Otherwise it
        /// stores the callback and opens the dialog.
        /// </summary>
        public SpeechToTextStatus StartTvSpeechToText(ISpeechToTextResult onSpeechToTextResult, string speakNow)
        {
            var startStatus = SpeechToTextStatus.isUse;

            if (_onSpeechToTextResult == null)
            {
                _onSpeechToTextResult = onSpeechToTextResult;

                startStatus = StartTvVoiceRecognizing(speakNow);
            }

            return startStatus;
        }

        /// <summary>
        /// Returns notWork when the dialog or the alert was shown, and notSupport if building or
        /// showing them throws.
        /// </summary>
        private SpeechToTextStatus StartTvVoiceRecognizing(string speakNow)
        {
            SpeechToTextStatus startStatus = SpeechToTextStatus.notWork;

            try
            {
                // This setup runs only on the first call; later calls reuse the same dialog and
                // VoiceBar.
                if (mVoiceDialog == null)
                {
                    var currentActivity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
                    mVoiceDialog = new Android.App.Dialog(currentActivity);
                    mVoiceDialog.SetContentView(Resource.Layout.voice_dialog);
                    mVoiceDialog.Window.SetLayout(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
                    mVoiceDialog.Window.Attributes.WindowAnimations = Resource.Style.DialogAnimationTheme;

                    mVoiceBar = mVoiceDialog.FindViewById<VoiceBar>(Resource.Id.search_view);

                    // Listeners
                    mVoiceBar.SetSearchBarListener(new Listeners.SearchBar.SearchBarListener()
                    {
                        OnSearchQuerySubmitAction = OnVoiceQuerySubmitAction
                    });

                    mSpeechRecognizer = Android.Speech.SpeechRecognizer.CreateSpeechRecognizer(currentActivity);
                    mVoiceBar.SetSpeechRecognizer(mSpeechRecognizer);

                    mVoiceDialog.SetOnDismissListener(new Listeners.Dialog.OnDismissListener()
                    {
                        OnDismissAction = OnDismissVoiceDialog
                    });

                    mPermissions = new Permissions();

                    mVoiceBar.SetPermissionListener(new Listeners.SearchBar.SearchBarPermissionListener()
                    {
                        OnRequestAudioPermissionAction = OnRequestAudioPermission
                    });
                }

                // When a rationale is due, an alert is shown first. Clicking it requests the
                // permission and opens the dialog.
                if (mPermissions.ShouldShowRecordAudioPermissionRationale())
                {
                    var message = MainActivity.Current.GetString(Resource.String.TvAllowMicrophone);
                    Helpers.AlertDialog.ShowAlertDialog(message, OnAlertDialogClickEventHandler);
                }
                else
                {
                    mVoiceDialog.Show();
                }

            }
            catch (Exception)
            {
                startStatus = SpeechToTextStatus.notSupport;
            }

            return startStatus;
        }

        private void OnVoiceQuerySubmitAction(string query)
        {
            mVoiceDialog?.Dismiss();
            _onSpeechToTextResult?.Invoke(query);
        }

        /// <summary>
        /// Passes null to the callback. This happens on every dismissal, so after a submit the
        /// callback may also receive null besides the query.
        /// </summary>
        private void OnDismissVoiceDialog(Android.Content.IDialogInterface dialog)
        {
            _onSpeechToTextResult?.Invoke(null);
        }

        /// <summary>
        /// Replaces the recognizer in the static field only; the VoiceBar keeps the one it was
        /// given during dialog setup.
        /// </summary>
        public static void SetSpeechRecognizer(Android.Speech.SpeechRecognizer speechRecognizer)
        {
            mSpeechRecognizer = speechRecognizer;
        }

        private void OnRequestAudioPermission()
        {
            mPermissions?.RequestRecordAudioPermission();
        }

        /// <summary>
        /// Runs when the rationale alert is clicked: it requests the record-audio permission and
        /// shows the voice dialog.
        /// </summary>
        private void OnAlertDialogClickEventHandler(object sender, Android.Content.DialogClickEventArgs e)
        {
            mPermissions?.RequestRecordAudioPermission();
            mVoiceDialog?.Show();
        }
    }
}
