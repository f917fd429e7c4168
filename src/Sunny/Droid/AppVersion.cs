/*
 * Reads the installed package's version info once, at construction, from the application context.
 * Exposes the version name and a numeric build number.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using NorsaVo.Services;

namespace Sunny.Droid
{
    public class AppVersion : IAppVersion
    {
        private PackageInfo _appInfo;
        public AppVersion()
        {
                var context = global::Android.App.Application.Context;
            _appInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }

        public string GetVersionNumber()
        {
            return _appInfo.VersionName;
        }

        public string GetBuildNumber()
        {
            // Before Android P only the int VersionCode exists. From P on, LongVersionCode is read
            // and cut to its low 16 bits, so 65541 (0x10005) gives "5".
            if (Build.VERSION.SdkInt < BuildVersionCodes.P)
            {
                return _appInfo.VersionCode.ToString();
            }

            // Masks off the first 16 bits so we match what is on the Play store
            long longVersionCode = _appInfo.LongVersionCode & 0xffff;
            return longVersionCode.ToString();
        }
    }
}
