/*
 * Wraps Google Sign-In: interactive sign-in through an activity, silent sign-in, sign-out, and
 * building GoogleAuthorizationInfo from an account. Interactive sign-in launches the sign-in
 * intent and awaits a static TaskCompletionSource. The static OnActivityResult completes that
 * source when the activity result for request code 10011 is forwarded to it. Silent sign-in and
 * sign-out report through the settable success and failure actions instead of a task. The ID token
 * and server auth code sit in static fields shared by all instances, and each is overwritten only
 * by a non-null value.
 */
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Lang;
using SunnyLiht.Listeners.GMS;
using NorsaVo.Droid;
using NorsaVo.Services;
using System;
using System.Threading.Tasks;
using static Android.Gms.Auth.Api.SignIn.GoogleSignInOptions;
using Application = Android.App.Application;
using Exception = System.Exception;
using Task = System.Threading.Tasks.Task;

[assembly: Xamarin.Forms.Dependency(typeof(SunnyLiht.Droid.Services.GoogleAuthorization))]
namespace SunnyLiht.Droid.Services
{
    public class GoogleAuthorization : IGoogleAuthorization
    {
        // Must be a unique code
        private const int RC_SIGN_IN = 10011;

        /// <summary>
        /// Invoked by Sync() in order to request any pending sync operations.
        /// </summary>
        public static Action SyncAction;

        /// <summary>
        /// Set in Init by both constructors. If it is null, SilentSignIn and SignOut do nothing and
        /// raise no callback.
        /// </summary>
        private GoogleSignInClient mGoogleSignInClient;
        private static string token = null;
        private static string serverAuthCode = null;

        private static TaskCompletionSource<GoogleAuthorizationInfo> mSignInTaskCompletionSource = null;

        /// <summary>
        /// Requests an ID token for the web client ID stored in the app's resources. Built when the
        /// type is first used, so the application context must exist by then.
        /// </summary>
        private static GoogleSignInOptions defGso = new GoogleSignInOptions
        .Builder(GoogleSignInOptions.DefaultSignIn)
        .RequestIdToken(Application.Context.GetString(Resource.String.default_web_client_id))
        .RequestId()
        .RequestProfile()
        .RequestEmail()
        .Build();

        /// <summary>
        /// Same fields, but requests a one-time server auth code for that client ID instead of an
        /// ID token. Used by instances created with withAuthCodeGso set to true.
        /// </summary>
        private static GoogleSignInOptions authCodeGso = new GoogleSignInOptions
        .Builder(GoogleSignInOptions.DefaultSignIn)
        .RequestServerAuthCode(Application.Context.GetString(Resource.String.default_web_client_id))
        .RequestId()
        .RequestProfile()
        .RequestEmail()
        .Build();

        /// <summary>
        /// Filled by a successful silent sign-in or an interactive sign-in result. SignIn does not
        /// refresh it when it returns an existing account.
        /// </summary>
        public string Token => token;

        public Action OnSilentSignInSuccess { get; set; }

        public Action<string> OnSilentSignInFailure { get; set; }

        public Action OnSignOutSuccess { get; set; }

        public Action<string> OnSignOutFailure { get; set; }

        public string ServerAuthCode => serverAuthCode;

        public GoogleAuthorization()
        {
            Init(defGso);
        }

        public GoogleAuthorization(bool withAuthCodeGso)
        {
            Init(withAuthCodeGso ? authCodeGso : defGso);
        }

        private void Init(GoogleSignInOptions gso)
        {
            // The client to use for google sign in.
            mGoogleSignInClient = GoogleSignIn.GetClient(Application.Context, gso);
        }

        /// <summary>
        /// Returns a separate instance with its own client using the server-auth-code options. The
        /// token and auth code stay shared through the static fields.
        /// </summary>
        public IGoogleAuthorization CreateGoogleSignInClientWithAuthCode()
        {
            return new GoogleAuthorization(true);
        }

        // Starts the sign-in process.
        private async Task<GoogleAuthorizationInfo> StartGoogleSignIn(GoogleSignInClient googleSignInClient)
        {
            Android.Content.Intent signInIntent = googleSignInClient.SignInIntent;
            MainActivity.Current.StartActivityForResult(signInIntent, RC_SIGN_IN);

            // A new source replaces any earlier one, so OnActivityResult can complete only the
            // latest pending sign-in.
            mSignInTaskCompletionSource = new TaskCompletionSource<GoogleAuthorizationInfo>();

            return await mSignInTaskCompletionSource.Task;
        }

        public GoogleAuthorizationInfo GetLastSigned()
        {
            var account = GoogleSignIn.GetLastSignedInAccount(Android.App.Application.Context);
            return UpdateAuthorizationInfo(account);
        }

        public async Task<GoogleAuthorizationInfo> SignIn()
        {
            // An existing signed-in account is returned at once, with no UI. The interactive flow
            // runs only when there is none.
            GoogleSignInAccount account = GoogleSignIn.GetLastSignedInAccount(Android.App.Application.Context);
            if (account == null)
            {
                return await StartGoogleSignIn(mGoogleSignInClient);
            }
            else
            {
                return UpdateAuthorizationInfo(account);
            }
        }

        public void SilentSignIn()
        {
            // The activity-scoped overload removes the listener if MainActivity.Current stops
            // before the task finishes.
            mGoogleSignInClient?.SilentSignIn().AddOnCompleteListener(MainActivity.Current, new GMSOnCompleteListener()
            {
                OnCompleteAction = SilentSignIn_OnComplete
            });
        }

        private void SilentSignIn_OnComplete(Android.Gms.Tasks.Task task)
        {
            try
            {
                if (task.IsSuccessful)
                {
                    var signInAccount = task.Result as GoogleSignInAccount;
                    // When the account has no ID token, as with the auth-code options, which do
                    // not request one, the stored token is left as it was.
                    if (signInAccount.IdToken != null)
                    {
                        token = signInAccount.IdToken;
                    }
                    OnSilentSignInSuccess?.Invoke();
                }
                else
                {
                    OnSilentSignInFailure?.Invoke(task.Exception.Message);
                }
            }
            catch (Java.Lang.Exception ex)
            {
                // Java exceptions raised while reading the result are logged and reported as a
                // failure. Other exception types are not caught here.
                Log.Error("NorsaVo", $"GoogleAuthorization.SilentSignIn.OnComplete() ERROR: '{ex.Message}'");
                OnSilentSignInFailure?.Invoke(ex.Message);
            }
        }

        public void SignOut()
        {
            mGoogleSignInClient?.SignOut().AddOnCompleteListener(MainActivity.Current, new GMSOnCompleteListener()
            {
                OnCompleteAction = SignOut_OnComplete
            });
        }

        private void SignOut_OnComplete(Android.Gms.Tasks.Task task)
        {
            try
            {
                if (task.IsSuccessful)
                {
                    OnSignOutSuccess?.Invoke();
                }
                else
                {
                    OnSignOutFailure?.Invoke(task.Exception.Message);
                }
            }
            catch (Java.Lang.Exception ex)
            {
                Log.Error("NorsaVo", $"GoogleAuthorization.SignOut.OnComplete() ERROR: '{ex.Message}'");
                OnSignOutFailure?.Invoke(ex.Message);
            }
        }

        // Builds the authorization info from the account.
        private static GoogleAuthorizationInfo UpdateAuthorizationInfo(GoogleSignInAccount account)
        {
            // A null account gives null. Tokens are not copied into the info; Token and
            // ServerAuthCode hold them.
            if (account == null)
            {
                return null;
            }

            return new GoogleAuthorizationInfo()
            {
                Id = account.Id,
                DisplayName = account.DisplayName,
                FamilyName = account.FamilyName,
                GivenName = account.GivenName,
                Email = account.Email,
            };
        }

        // Callback called from OnActivityResult of MainActivity
        public static void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Android.Content.Intent data)
        {
            // Only request code 10011 is handled; any other, such as PackageInstall's 1006, is
            // ignored.
            switch (requestCode)
            {
                case RC_SIGN_IN:
                    {
                        // The sign-in task is read from the returned intent before the result code
                        // is checked, because both the Ok and Canceled branches use it.
                        var task = GoogleSignIn.GetSignedInAccountFromIntent(data);
                        switch (resultCode)
                        {
                            case Android.App.Result.Ok:
                                {
                                    var signInAccount = task.Result as GoogleSignInAccount;
                                    // A code or token is stored only when present, so an earlier
                                    // value survives a sign-in that lacks one.
                                    if (signInAccount.ServerAuthCode != null)
                                    {
                                        serverAuthCode = signInAccount.ServerAuthCode;
                                    }
                                    if (signInAccount.IdToken != null)
                                    {
                                        token = signInAccount.IdToken;
                                    }
                                    GoogleAuthorizationInfo signInAccountInfo = UpdateAuthorizationInfo(signInAccount);
                                    // Completes the awaited SignIn with the account info. With no
                                    // pending source, the values above are still stored.
                                    if (mSignInTaskCompletionSource != null)
                                    {
                                        mSignInTaskCompletionSource.SetResult(signInAccountInfo);
                                    }
                                    break;
                                }
                            case Android.App.Result.Canceled:
                                {
                                    // When Canceled comes with an unsuccessful task, the awaiting
                                    // SignIn faults with the Java exception's localized message.
                                    // Otherwise the await ends in cancellation and throws
                                    // TaskCanceledException.
                                    if (!task.IsSuccessful)
                                    {
                                        Log.Error("NorsaVo", $"GoogleAuthorization.OnActivityResult(), error: '{task.Exception}'");
                                        mSignInTaskCompletionSource?.SetException(new Exception(task.Exception.LocalizedMessage));
                                    }
                                    else
                                    {
                                        mSignInTaskCompletionSource?.SetCanceled();
                                    }
                                    break;
                                }
                            // FirstUser and any other result code fault the pending task with a
                            // generic message.
                            case Android.App.Result.FirstUser:
                                PutError();
                                break;
                            default:
                                PutError();
                                break;
                        }
                        break;
                    }
            }
        }

        private static void PutError()
        {
            mSignInTaskCompletionSource?.SetException(new Exception("Operation failed!"));
        }

        /// <summary>
        /// SyncAction is a static hook assigned outside this class; nothing runs if it is unset.
        /// </summary>
        public void Sync()
        {
            SyncAction?.Invoke();
        }

        public void AddSyncAccount()
        {
            var googleSignInInfo = GetLastSigned();
            if (googleSignInInfo != null)
            {
                // The sync account is named by the email, or by the display name when the email is
                // null. Nothing is created when no account is signed in.
                var authName = googleSignInInfo.Email != null ? googleSignInInfo.Email : googleSignInInfo.DisplayName;
                NorsaVo.Droid.AppSync.AppSyncAccount.CreateSyncAccount(authName);
            }
        }
    }
}
