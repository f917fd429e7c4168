/*
 * Handles a successful Play Core request for app update info. It turns the result into
 * InAppUpdateStatus values for an optional callback and, when allowed, starts the immediate update
 * flow. The caller supplies the update manager, plus the activity and request code used to start
 * that flow. Each status goes to the callback with a null second argument.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Com.Google.Android.Play.Core.Appupdate;
using Com.Google.Android.Play.Core.Tasks;
using Sunny.Droid;
using NorsaVo.Services;

namespace Sunny.Droid
{
    public class AppUpdateSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        private readonly IAppUpdateManager _appUpdateManager;
        private readonly Activity _mainActivity;
        private readonly int _update_request;
        private readonly Intent _intent;
        private readonly InAppUpdateStatusCallback _inAppUpdateResult = null;
        /// <summary>
        /// When false, an available immediate update is only reported and the update flow is not
        /// started.
        /// </summary>
        private readonly bool _isStartUpdateFlow;


        public AppUpdateSuccessListener(IAppUpdateManager appUpdateManager, Activity mainActivity, int update_request, Intent intent, InAppUpdateStatusCallback inAppUpdateResult = null, bool isStartUpdateFlow = true)
        {

            _appUpdateManager = appUpdateManager;
            _mainActivity = mainActivity;
            _update_request = update_request;
            _intent = intent;
            _inAppUpdateResult = inAppUpdateResult;
            _isStartUpdateFlow = isStartUpdateFlow;
        }

        private void RaiseInAppUpdateResultEvents(InAppUpdateStatus status)
        {
            if (_inAppUpdateResult != null)
            {
                _inAppUpdateResult(status, null);
            }
        }

        public void OnSuccess(Java.Lang.Object p0)
        {
            // A result that is not AppUpdateInfo is reported as Failed, and nothing else happens.
            var appUpdateInfo = p0 as AppUpdateInfo;
            if (appUpdateInfo == null)
            {
                RaiseInAppUpdateResultEvents(InAppUpdateStatus.Failed);
                return;
            }
            Log.Debug("AVAILABLE VERSION CODE", string.Format("{0}", appUpdateInfo.AvailableVersionCode()));

            var availabilityInfo = appUpdateInfo.UpdateAvailability();

            // An available update and an update already in progress both lead to the immediate
            // flow. If the immediate type is not allowed, no status is raised at all.
            if (availabilityInfo.Equals(UpdateAvailability.UpdateAvailable) || availabilityInfo.Equals(UpdateAvailability.DeveloperTriggeredUpdateInProgress))
            {
                if (appUpdateInfo.IsUpdateTypeAllowed(AppUpdateType.Immediate))
                {
                    RaiseInAppUpdateResultEvents(InAppUpdateStatus.ImmediateUpdateAvailable);
                    if (!_isStartUpdateFlow)
                    {
                        return;
                    }
                    // The outcome of this flow goes back to the activity under _update_request,
                    // not to this listener.
                    _appUpdateManager.StartUpdateFlowForResult(appUpdateInfo, AppUpdateType.Immediate, _mainActivity, _update_request);
                }
            }
            // Unknown availability is treated like no update, so callers see UpToDate.
            if (availabilityInfo.Equals(UpdateAvailability.UpdateNotAvailable) || availabilityInfo.Equals(UpdateAvailability.Unknown))
            {
                Log.Debug("UPDATE NOT AVAILABLE", string.Format("{0}", appUpdateInfo.AvailableVersionCode()));
                RaiseInAppUpdateResultEvents(InAppUpdateStatus.UpToDate);
            }
        }
    }
}
