/*
 * Checks and requests two Android permissions for the shared services layer. Audio recording
 * applies only on TV devices from SDK 23, and exact-alarm scheduling applies from SDK 31. Below
 * those levels, or off TV for audio, the checks report granted with no rationale and the requests
 * do nothing. Each call looks up the current foreground activity afresh, so it needs one to exist.
 */
using AndroidX.Core.App;

using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.App;

using Xamarin.Forms;
using NorsaVo.Services;
using Plugin.CurrentActivity;

[assembly: Dependency(typeof(NorsaVo.Droid.Permissions))]
namespace NorsaVo.Droid
{
  public class Permissions : IPermissions
  {
    //
    // Access is permitted only for TV
    //
    public const int REQUEST_RECORD_AUDIO_PERMISSION = 1006;
    /// <summary>
    /// Request code 1006 comes back to the activity's permission-result callback, and 1008 to its
    /// activity result from the exact-alarm settings screen.
    /// </summary>
    const string recordAudioPermission = Android.Manifest.Permission.RecordAudio;
    //
    public const int REQUEST_SCHEDULE_EXACT_ALARM_PERMISSION = 1008;
    const string exactAlarmPermission = "android.permission.SCHEDULE_EXACT_ALARM";
    //
    public bool HasRecordAudioPermission()
    {
      // Before SDK 23 permissions are granted at install time, so there is nothing to check at
      // runtime.
      if (!MainActivity.IsTV || (int)Build.VERSION.SdkInt < 23) return true;
      return HasPermission(recordAudioPermission);
    }
    //
    public bool ShouldShowRecordAudioPermissionRationale()
    {
      if (!MainActivity.IsTV || (int)Build.VERSION.SdkInt < 23) return false;
      return ShouldShowRequestPermissionRationale(recordAudioPermission);
    }
    //
    public void RequestRecordAudioPermission()
    {
      // An already granted permission is not asked again, so no dialog shows needlessly.
      if (MainActivity.IsTV && !HasPermission(recordAudioPermission) &&
        (int)Build.VERSION.SdkInt >= 23)
      {
        string[] permissions = { recordAudioPermission };
        RequestPermission(permissions, REQUEST_RECORD_AUDIO_PERMISSION);
      }
    }
    //
    public bool HasSheduleExactAlarmPermission()
    {
      // Exact alarms need no grant before SDK 31.
      if ((int)Build.VERSION.SdkInt < 31) return true;
      return HasPermission(exactAlarmPermission);
    }
    //
    public bool ShouldShowSheduleExactAlarmPermissionRationale()
    {
      if ((int)Build.VERSION.SdkInt < 31) return false;
      return ShouldShowRequestPermissionRationale(exactAlarmPermission);
    }
    //
    public void RequestSheduleExactAlarmPermission()
    {
      if (!HasPermission(exactAlarmPermission) &&
        (int)Build.VERSION.SdkInt >= 31)
      {
        // A special-access permission: only its settings screen grants it, not a runtime request.
        Activity activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
        // The package URI opens this app's own page of that settings screen.
        activity.StartActivityForResult(new Intent(Android.Provider.Settings.ActionRequestScheduleExactAlarm,
          Android.Net.Uri.Parse("package:" + activity.PackageName)), REQUEST_SCHEDULE_EXACT_ALARM_PERMISSION);
      }
    }
    //
    bool HasPermission(string permission)
    {
      Activity activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
      // Any result other than Granted, including denied, reads as false.
      return activity.PackageManager.CheckPermission(permission, activity.PackageName) == Permission.Granted;
    }
    //
    bool ShouldShowRequestPermissionRationale(string permission)
    {
      Activity activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
      // True only after the user has refused once without choosing not to be asked again.
      return ActivityCompat.ShouldShowRequestPermissionRationale(activity, permission);
    }
    //
    void RequestPermission(string[] permissions, int code)
    {
      Activity activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
      ActivityCompat.RequestPermissions(activity, permissions, code);
    }
  }
}
