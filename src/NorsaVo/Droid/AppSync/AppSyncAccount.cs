/*
 * Keeps a single sync account, of the type named by the app_id string resource, registered with
 * Android's AccountManager, and forwards sync settings for that account to ContentResolver. Every
 * call re-reads the account through UserAccount rather than caching it. So CreateSyncAccount must
 * run before the sync methods do anything, and each of those returns false while no such account
 * exists. RemoveSyncAccount undoes the registration.
 */
using System.Linq;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Accounts;

using Java.Interop;


namespace NorsaVo.Droid.AppSync
{
    public class AppSyncAccount
    {
        public static long SECONDS_PER_MINUTE = 60L;
        public static long SYNC_INTERVAL_IN_MINUTES = 60L;
        /// <summary>
        /// 60 minutes times 60 seconds gives 3600, in seconds, because
        /// ContentResolver.AddPeriodicSync takes its poll frequency in seconds.
        /// </summary>
        public static long SYNC_INTERVAL = SYNC_INTERVAL_IN_MINUTES * SECONDS_PER_MINUTE;

        /// <summary>
        /// Read once from resources when the class is first used. GetSyncAccount matches accounts
        /// on this type only, whatever their name.
        /// </summary>
        public static readonly string ACCOUNT_TYPE = Android.App.Application.Context.GetString(Resource.String.app_id);

        public static Android.Accounts.Account UserAccount { get { return GetSyncAccount(); } }

        static AccountManager mAccountManager = (AccountManager)Android.App.Application.Context.GetSystemService(Android.App.Application.AccountService);

        public static Android.Accounts.Account CreateSyncAccount(string email)
        {
            Android.Accounts.Account newAccount = new Android.Accounts.Account(email, ACCOUNT_TYPE);

            
            // The account is added with no password and no user data bundle.
            mAccountManager.AddAccountExplicitly(newAccount, null, null);

                
            return newAccount;
        }

        public static Android.Accounts.Account GetSyncAccount()
        {

            // Returns the first account of this app's type, or null when there is none.
            return mAccountManager.GetAccounts().Where(e => e.Type == ACCOUNT_TYPE).FirstOrDefault();
        }

        public static bool RemoveSyncAccount()
        {
            if (UserAccount != null)
            {
                // RemoveAccountExplicitly exists from API 22. Because the test is strictly greater
                // than 22, API 22 itself takes the older RemoveAccount path.
                if ((int)Android.OS.Build.VERSION.SdkInt > 22)
                {
                    mAccountManager.RemoveAccountExplicitly(UserAccount);
                }
                else
                {
                    mAccountManager.RemoveAccount(UserAccount, null, null);
                }
                // True means removal was requested. The older RemoveAccount call runs
                // asynchronously with no callback, so its outcome is not awaited.
                return true;
            }

            return false;
        }

        public static bool IsSyncActive(string authority)
        {
            // One lookup is made and reused, so the null check and the ContentResolver call see
            // the same account.
            var account = UserAccount;
            if (account == null)
                return false;
            else
                return ContentResolver.IsSyncActive(account, authority);
        }

        public static bool IsSyncPending(string authority)
        {
            var account = UserAccount;
            if (account == null)
                return false;
            else
                return ContentResolver.IsSyncPending(account, authority);
        }

        public static bool AddPeriodicSync(string authority)
        {
            var account = UserAccount;
            if (account == null)
                return false;
            else
            {
                ContentResolver.AddPeriodicSync(account, authority, Bundle.Empty, SYNC_INTERVAL);
                return true;
            }
        }

        public static bool SetIsSyncable(int syncable, string authority)
        {
            var account = UserAccount;
            if (account == null)
                return false;
            else
            {
                ContentResolver.SetIsSyncable(account, authority, syncable);
                return true;
            }
        }

        public static bool SetSyncAutomatically(bool sync, string authority)
        {
            var account = UserAccount;
            if (account == null)
                return false;
            else
            {
                ContentResolver.SetSyncAutomatically(account, authority, sync);
                return true;
            }
        }
    }
}
