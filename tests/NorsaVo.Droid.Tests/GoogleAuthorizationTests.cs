/*
 * Exercises the Android Google sign-in service that the DependencyService returns, on a fresh host
 * from TestHost.Start in every test. The SignIn helper drives the interactive path: it starts a
 * sign-in, finds the single activity started for result with request code 10011, answers it with
 * an account result the host builds, and hands back the task for the caller to await. The tests
 * check the returned account and the token change, the server auth code that carries over between
 * clients, the failure messages, and the silent sign-in, sign-out and sync callbacks. They also
 * check the sync account that a launch of MainActivity adds, and the authenticator that
 * AuthenticatorService binds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Android.Accounts;
using Android.App;
using Android.Content;
using NorsaVo.Droid.AppSync;
using NorsaVo.Services;
using StandIn;
using SunnyLiht.Droid.Services;
using Xamarin.Forms;
using Xunit;

using Application = Android.App.Application;

namespace NorsaVo.Droid.Tests
{
    public class GoogleAuthorizationTests
    {
        static IGoogleAuthorization Google => DependencyService.Get<IGoogleAuthorization>();

        /// <summary>
        /// Signs in through the sign-in activity, where the person picks the account.
        /// </summary>
        static Task<GoogleAuthorizationInfo> SignIn(Host host, IGoogleAuthorization google, string email = "ann@example.com")
        {
            var signIn = google.SignIn();
            // Single fails the test when no activity, or more than one, was started with this
            // request code, so each use of the helper also asserts that exactly one sign-in screen
            // opened.
            var started = host.StartedForResult.Single(s => s.RequestCode == 10011);
            // Answers with Result.Ok and an account built from the started intent; email may be
            // null, which the launch theory uses to see the account name fall back to the display
            // name.
            host.AnswerActivity(10011, Result.Ok, host.SignInResult(started.Intent, email, "Ann Lee", "Ann", "Lee"));
            return signIn;
        }

        [Fact]
        public async Task SignIn_StartsTheSignInActivityOnce_ThenReturnsTheAccountWithoutUi()
        {
            var host = TestHost.Start();
            // Nothing is signed in yet, and the token read here is kept to show that signing in
            // replaces it.
            Assert.Null(Google.GetLastSigned());
            string token = Google.Token;

            var info = await SignIn(host, Google);

            Assert.Equal(("ann@example.com", "Ann Lee", "Ann", "Lee"), (info.Email, info.DisplayName, info.GivenName, info.FamilyName));
            // After sign-in the token carries the "id-" prefix and differs from the one read
            // before.
            Assert.StartsWith("id-", Google.Token);
            Assert.NotEqual(token, Google.Token);
            // A second SignIn while already signed in returns the same account, and
            // StartedForResult stays empty, so it opened no activity.
            Assert.Equal("ann@example.com", (await Google.SignIn()).Email);
            Assert.Empty(host.StartedForResult);
        }

        [Fact]
        public async Task AuthCodeClient_GetsTheServerAuthCodeThatALaterSignInKeeps_AndKeepsTheToken()
        {
            var host = TestHost.Start();
            // The auth-code client is made before any sign-in and used only after the default
            // client has signed in and out.
            var google = Google.CreateGoogleSignInClientWithAuthCode();
            await SignIn(host, Google);
            string token = Google.Token;
            Google.SignOut();

            await SignIn(host, google);
            string code = google.ServerAuthCode;
            // Signing in through the auth-code client leaves the token equal to the one the
            // earlier default sign-in produced.
            Assert.Equal(token, google.Token);
            Google.SignOut();
            await SignIn(host, Google);

            Assert.StartsWith("code-", code);
            // The default client's later sign-in reports the same server auth code that the
            // auth-code client received.
            Assert.Equal(code, Google.ServerAuthCode);
        }

        [Theory]
        [InlineData(Result.Canceled, "12501: SIGN_IN_CANCELLED")]
        [InlineData(Result.FirstUser, "Operation failed!")]
        public async Task SignIn_FailsWhenTheSignInActivityReturnsNoAccount(Result result, string message)
        {
            var host = TestHost.Start();
            var signIn = Google.SignIn();

            // No result intent is given, so the activity returns without an account;
            // ThrowsAnyAsync accepts any exception type, so only the message is pinned.
            host.AnswerActivity(10011, result);

            Assert.Equal(message, (await Assert.ThrowsAnyAsync<Exception>(() => signIn)).Message);
        }

        [Fact]
        public async Task SilentSignIn_NeedsASignedInAccount_SignOutEndsIt_SyncRunsSyncAction()
        {
            var host = TestHost.Start();
            var google = Google;
            string failure = null;
            int succeeded = 0, signedOut = 0, synced = 0;
            // Each callback counts its calls, so the final tuple shows every path fired exactly
            // once.
            google.OnSilentSignInFailure = m => failure = m;
            google.OnSilentSignInSuccess = () => succeeded++;
            google.OnSignOutSuccess = () => signedOut++;
            GoogleAuthorization.SyncAction = () => synced++;

            google.SilentSignIn();
            // Before any interactive sign-in, silent sign-in reports "4: SIGN_IN_REQUIRED" through
            // OnSilentSignInFailure.
            Assert.Equal("4: SIGN_IN_REQUIRED", failure);
            await SignIn(host, google);
            string token = google.Token;
            // The interactive sign-in above raised no success callback; only this silent sign-in
            // counts in succeeded.
            google.SilentSignIn();
            google.SignOut();
            // Sync calls the static SyncAction, which is why the hook is set on the type and not
            // on the instance.
            google.Sync();

            Assert.Equal((1, 1, 1), (succeeded, signedOut, synced));
            // Signing out replaces the token and clears the last signed-in account.
            Assert.NotEqual(token, google.Token);
            Assert.Null(google.GetLastSigned());
        }

        [Theory]
        [InlineData("ann@example.com", "ann@example.com")]
        [InlineData(null, "Ann Lee")]
        public async Task Launch_WhenSignedInAddsTheSyncAccountThatTheSyncHelpersUse(string email, string accountName)
        {
            var host = TestHost.Start();
            // With a null email the sync account is named by the display name instead, as the
            // second data row expects.
            await SignIn(host, Google, email);
            string token = Google.Token;
            host.Finish();

            host.Launch<MainActivity>();

            // Launching MainActivity while signed in changes the token again.
            Assert.NotEqual(token, Google.Token);
            var account = AppSyncAccount.GetSyncAccount();
            // The sync account pairs the expected name with the app's account type.
            Assert.Equal(new Account(accountName, "com.prirarel.NorsaVo"), account);
            Assert.True(AppSyncAccount.SetIsSyncable(1, "tv") && AppSyncAccount.SetSyncAutomatically(true, "tv") && AppSyncAccount.AddPeriodicSync("tv"));
            var sync = host.Syncs[(account, "tv")];
            // The host records the sync as syncable 1, automatic, and periodic every 3600 seconds.
            Assert.Equal((1, true, 3600L), (sync.Syncable, sync.Automatic, sync.PeriodSeconds.Value));
            Assert.True(AppSyncAccount.RemoveSyncAccount());
            Assert.Null(AppSyncAccount.UserAccount);
            // Once the account is removed, every helper returns false, a second removal included.
            Assert.False(AppSyncAccount.SetIsSyncable(1, "tv") || AppSyncAccount.SetSyncAutomatically(true, "tv") || AppSyncAccount.AddPeriodicSync("tv") || AppSyncAccount.RemoveSyncAccount());
        }

        [Fact]
        public void AuthenticatorService_BindsAnAuthenticatorThatOnlyAddsAndConfirms()
        {
            var host = TestHost.Start();

            // Bind returns the service's binder; the cast to
            // AbstractAccountAuthenticator.Transport reaches the authenticator it wraps.
            var authenticator = ((AbstractAccountAuthenticator.Transport)host.Bind(new Intent(Application.Context, typeof(AuthenticatorService)))).Authenticator;

            // AddAccount and ConfirmCredentials return null even with null arguments, while the
            // other five operations throw NotImplementedException.
            Assert.Null(authenticator.AddAccount(null, "com.prirarel.NorsaVo", null, null, null));
            Assert.Null(authenticator.ConfirmCredentials(null, null, null));
            Assert.Throws<NotImplementedException>(() => authenticator.EditProperties(null, null));
            Assert.Throws<NotImplementedException>(() => authenticator.GetAuthToken(null, null, null, null));
            Assert.Throws<NotImplementedException>(() => authenticator.GetAuthTokenLabel(null));
            Assert.Throws<NotImplementedException>(() => authenticator.HasFeatures(null, null, null));
            Assert.Throws<NotImplementedException>(() => authenticator.UpdateCredentials(null, null, null, null));
        }
    }
}
