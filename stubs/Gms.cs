// Stand-in for Google sign-in (Android.Gms.Auth.Api.SignIn) and Play services tasks
// (Android.Gms.Tasks), and for Play's in-app update (Com.Google.Android.Play.Core.*). They are
// not rebuilt: nobody is signed in until a sign-in activity's result carries an account, and no
// update is available until a test makes one available.
using System;

using Android.App;
using Android.Content;
using StandIn;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    /// <summary>
    /// A task that is already complete; a listener runs when it is added.
    /// </summary>
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result, Java.Lang.Exception exception)
        {
            Result = result;
            Exception = exception;
        }

        public bool IsSuccessful => Exception == null;
        public Java.Lang.Object Result { get; }
        public Java.Lang.Exception Exception { get; }

        /// <summary>
        /// Calls the listener at once, before returning, and ignores the activity; Play services
        /// calls listeners later on the main thread.
        /// </summary>
        public Task AddOnCompleteListener(Activity activity, IOnCompleteListener listener)
        {
            listener.OnComplete(this);
            return this;
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    using Android.Gms.Tasks;

    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions();
        internal string IdTokenClientId, ServerAuthCodeClientId;

        public class Builder
        {
            readonly GoogleSignInOptions options = new GoogleSignInOptions();
            /// <summary>
            /// The options passed in are ignored, so every builder starts empty; Play services
            /// copies their settings into the new options.
            /// </summary>
            public Builder(GoogleSignInOptions googleSignInOptions) { }
            public Builder RequestIdToken(string serverClientId) { options.IdTokenClientId = serverClientId; return this; }
            public Builder RequestServerAuthCode(string serverClientId) { options.ServerAuthCodeClientId = serverClientId; return this; }
            /// <summary>
            /// These three calls change nothing here. Only RequestIdToken and RequestServerAuthCode
            /// affect the account that Issue builds.
            /// </summary>
            public Builder RequestId() => this;
            public Builder RequestProfile() => this;
            public Builder RequestEmail() => this;
            public GoogleSignInOptions Build() => options;
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        public string Id { get; internal set; }
        public string DisplayName { get; internal set; }
        public string FamilyName { get; internal set; }
        public string GivenName { get; internal set; }
        public string Email { get; internal set; }
        public string IdToken { get; internal set; }
        public string ServerAuthCode { get; internal set; }
    }

    public class GoogleSignInClient : Java.Lang.Object
    {
        readonly GoogleSignInOptions options;
        internal GoogleSignInClient(GoogleSignInOptions options) { this.options = options; }

        public Intent SignInIntent => new Intent("com.google.android.gms.auth.GOOGLE_SIGN_IN").PutExtra("options", options);

        /// <summary>
        /// Succeeds with the signed-in account and fresh tokens, and fails without one.
        /// </summary>
        public Task SilentSignIn()
        {
            var account = Host.Current.SignedIn;
            Host.Current.Show($"silent sign-in: {(account != null ? account.Email ?? account.DisplayName : "nobody signed in")}");
            return account != null
                ? new Task(GoogleSignIn.Issue(options, account.Id, account.Email, account.DisplayName, account.GivenName, account.FamilyName), null)
                : new Task(null, new Java.Lang.Exception("4: SIGN_IN_REQUIRED"));
        }

        /// <summary>
        /// Clears the signed-in account at once and returns a task that has already succeeded.
        /// </summary>
        public Task SignOut()
        {
            Host.Current.SignedIn = null;
            return new Task(null, null);
        }
    }

    public static class GoogleSignIn
    {
        public static GoogleSignInClient GetClient(Context context, GoogleSignInOptions options) => new GoogleSignInClient(options);
        public static GoogleSignInAccount GetLastSignedInAccount(Context context) => Host.Current.SignedIn;

        /// <summary>
        /// The account the sign-in activity returned, which is now the signed-in one.
        /// </summary>
        public static Task GetSignedInAccountFromIntent(Intent data)
        {
            if (data?.GetExtra("account") is GoogleSignInAccount account)
                return new Task(Host.Current.SignedIn = account, null);
            return new Task(null, new Java.Lang.Exception("12501: SIGN_IN_CANCELLED"));
        }

        internal static Intent ResultIntent(Intent signInIntent, string email, string displayName, string givenName, string familyName) =>
            new Intent().PutExtra("account", Issue((GoogleSignInOptions)signInIntent.GetExtra("options"), Guid.NewGuid().ToString("N"), email, displayName, givenName, familyName));

        /// <summary>
        /// An account with the tokens that the options ask for.
        /// </summary>
        internal static GoogleSignInAccount Issue(GoogleSignInOptions options, string id, string email, string displayName, string givenName, string familyName) => new GoogleSignInAccount
        {
            Id = id, Email = email, DisplayName = displayName, GivenName = givenName, FamilyName = familyName,
            IdToken = options.IdTokenClientId != null ? "id-" + Guid.NewGuid().ToString("N") : null,
            ServerAuthCode = options.ServerAuthCodeClientId != null ? "code-" + Guid.NewGuid().ToString("N") : null,
        };
    }
}

namespace Com.Google.Android.Play.Core.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public class Task : Java.Lang.Object
    {
        readonly Java.Lang.Object result;
        internal Task(Java.Lang.Object result) { this.result = result; }

        /// <summary>
        /// Calls the listener at once with the result, before returning; Play Core calls success
        /// listeners later, and only when the task succeeds.
        /// </summary>
        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            listener.OnSuccess(result);
            return this;
        }
    }
}

namespace Com.Google.Android.Play.Core.Appupdate
{
    using Com.Google.Android.Play.Core.Tasks;

    public static class AppUpdateType
    {
        public const int Immediate = 1;
    }

    public static class UpdateAvailability
    {
        public const int Unknown = 0;
        public const int UpdateNotAvailable = 1;
        public const int UpdateAvailable = 2;
        public const int DeveloperTriggeredUpdateInProgress = 3;
    }

    public class AppUpdateInfo : Java.Lang.Object
    {
        readonly int? versionCode;
        internal AppUpdateInfo(int? versionCode) { this.versionCode = versionCode; }

        public int AvailableVersionCode() => versionCode ?? 0;
        public int UpdateAvailability() => versionCode != null ? Appupdate.UpdateAvailability.UpdateAvailable : Appupdate.UpdateAvailability.UpdateNotAvailable;
        /// <summary>
        /// The update type is ignored: every type is allowed once a version code has been made
        /// available.
        /// </summary>
        public bool IsUpdateTypeAllowed(int appUpdateType) => versionCode != null;
    }

    public interface IAppUpdateManager
    {
        Task AppUpdateInfo { get; }
        bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, Activity activity, int requestCode);
    }

    public static class AppUpdateManagerFactory
    {
        public static IAppUpdateManager Create(Context context) => new Manager();

        class Manager : IAppUpdateManager
        {
            public Task AppUpdateInfo => new Task(new AppUpdateInfo(Host.Current.UpdateVersionCode));

            public bool StartUpdateFlowForResult(AppUpdateInfo appUpdateInfo, int appUpdateType, Activity activity, int requestCode)
            {
                // Ignores appUpdateInfo and always returns true. The flow is recorded as an
                // activity started for result, which a test answers through Host.AnswerActivity.
                Host.Current.StartActivityForResult(activity, new Intent("com.google.android.play.core.UPDATE").PutExtra("update_type", appUpdateType), requestCode);
                return true;
            }
        }
    }
}
