/*
 * Android service that hands the account framework the binder of an Authenticator. The intent
 * filter and authenticator metadata attributes register it as this app's account authenticator.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Runtime;

namespace NorsaVo.Droid.AppSync
{
    //
    // A service that exposes the Authenticator via an IBinder.
    //
    [Service(Name = "com.prirarel.NorsaVo.AuthenticatorService",
        Exported = true
    ), IntentFilter(new[] { "android.accounts.AccountAuthenticator" }),
    MetaData("android.accounts.AccountAuthenticator", Resource = "@xml/authenticator")]
    public class AuthenticatorService : Service
    {
        private Authenticator mAuthenticator;

        public override void OnCreate()
        {
            base.OnCreate();
            mAuthenticator = new Authenticator(this);
        }

        public override IBinder OnBind(Intent intent)
        {
            // OnCreate runs before OnBind, so mAuthenticator is already set here, and every bind
            // shares that one instance.
            return mAuthenticator.IBinder;
        }
    }
}
