/*
 * Supplies the account authenticator that Android binds to for this app's account type. It gives
 * no credential handling of its own: two operations return null, and the remaining overrides throw
 * NotImplementedException.
 */
using Android.Accounts;
using Android.Content;
using Android.OS;
using Android.Runtime;

using System;

namespace NorsaVo.Droid.AppSync
{
    public class Authenticator : AbstractAccountAuthenticator
    {
        public Authenticator(Context context) : base(context)
        {
        }

        public override Bundle AddAccount(AccountAuthenticatorResponse response, string accountType, string authTokenType, string[] requiredFeatures, Bundle options)
        {
            // A null Bundle tells the account framework that no result is returned here.
            return null;
        }

        public override Bundle ConfirmCredentials(AccountAuthenticatorResponse response, Android.Accounts.Account account, Bundle options)
        {
            // As with AddAccount, a null result is handed back.
            return null;
        }

        public override Bundle EditProperties(AccountAuthenticatorResponse response, string accountType)
        {
            throw new NotImplementedException();
        }

        public override Bundle GetAuthToken(AccountAuthenticatorResponse response, Android.Accounts.Account account, string authTokenType, Bundle options)
        {
            throw new NotImplementedException();
        }

        public override string GetAuthTokenLabel(string authTokenType)
        {
            throw new NotImplementedException();
        }

        public override Bundle HasFeatures(AccountAuthenticatorResponse response, Android.Accounts.Account account, string[] features)
        {
            throw new NotImplementedException();
        }

        public override Bundle UpdateCredentials(AccountAuthenticatorResponse response, Android.Accounts.Account account, string authTokenType, Bundle options)
        {
            throw new NotImplementedException();
        }
    }
}
