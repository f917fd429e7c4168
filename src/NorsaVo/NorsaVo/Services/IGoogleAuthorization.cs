/*
 * Declares a Google sign-in service. SignIn returns the account details as a task, while
 * SilentSignIn and SignOut report through settable success and failure callbacks, and each failure
 * callback takes a string. GoogleAuthorizationInfo holds the account's id, names and e-mail. Sync
 * and AddSyncAccount return nothing.
 */
using System;
using System.Threading.Tasks;

namespace NorsaVo.Services
{
    public interface IGoogleAuthorization
    {
        string Token { get; }
        string ServerAuthCode { get; }
        Action OnSilentSignInSuccess { get; set; }
        Action<string> OnSilentSignInFailure { get; set; }
        Action OnSignOutSuccess { get; set; }
        Action<string> OnSignOutFailure { get; set; }
        IGoogleAuthorization CreateGoogleSignInClientWithAuthCode();
        GoogleAuthorizationInfo GetLastSigned();
        Task<GoogleAuthorizationInfo> SignIn();
        void SilentSignIn();
        void SignOut();
        void Sync();
        void AddSyncAccount();
    }

    public class GoogleAuthorizationInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string FamilyName { get; set; }
        public string GivenName { get; set; }
        public string Email { get; set; }
    }
}
