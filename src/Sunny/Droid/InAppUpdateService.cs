using Android.App;
using Android.Content;
using Android.Util;
using Com.Google.Android.Play.Core.Appupdate;

namespace Sunny.Droid
{
    /// <summary>
    /// Asks Play for the app's update info at start; AppUpdateSuccessListener starts the immediate
    /// update flow when an update is available.
    /// </summary>
    public class InAppUpdateService
    {
        public static readonly int REQUEST_APP_UPDATE = 1007;

        public static void Init(Activity activity, Intent intent)
        {
            IAppUpdateManager appUpdateManager = AppUpdateManagerFactory.Create(activity);
            appUpdateManager.AppUpdateInfo.AddOnSuccessListener(new AppUpdateSuccessListener(appUpdateManager, activity, REQUEST_APP_UPDATE, intent));
        }

        /// <summary>
        /// The update flow reports here. Any result other than Ok means the update was not made.
        /// </summary>
        public static void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == REQUEST_APP_UPDATE && resultCode != Result.Ok)
            {
                Log.Error("NorsaVo", $"InAppUpdateService.OnActivityResult(), update not made: '{resultCode}'");
            }
        }
    }
}
