/*
 * Opens the system package installer for an APK file path and reports the installer's outcome to
 * one static callback. Init stores the callback, and Install builds and launches the install
 * intent under request code 1006. The static OnActivityResult gets the activity result from
 * outside and translates the result code into a PackageInstallStatus. Because the callback is
 * static, the latest Init applies to every instance.
 */
using Android.OS;
using Android.Util;
using Android.Content;
using System;
using NorsaVo.Droid;
using static Android.App.Application;
using NorsaVo.Services;
using Java.IO;
using Uri = Android.Net.Uri;
using Result = Android.App.Result;
using AndroidX.Core.Content;
using System.Collections.Generic;
using Android.Views;
using Android.Content.PM;
using Android.Gms.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(Sunny.Droid.PackageInstall))]
namespace Sunny.Droid
{
    public class PackageInstall : IPackageInstall
    {
        /// <summary>
        /// Matched in OnActivityResult; results with any other request code are ignored.
        /// </summary>
        public static readonly int REQUEST_APP_PACKAGE_INSTALL = 1006;
        static PackageInstallResult _onPackageInstall;
        public void Init(PackageInstallResult onPackageInstall)
        {
            _onPackageInstall = onPackageInstall;
        }

        /// <summary>
        /// Returns true once the installer activity has been started. Returns false when no
        /// activity can handle the intent or when any step throws. True does not mean the install
        /// succeeded.
        /// </summary>
        public bool Install(string url)
        {
            try
            {
                Intent promptInstall = new Intent(Intent.ActionView);

                var androidFile = new Java.IO.File(url);
                Uri fileUri;
                if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                {
                    fileUri = FileProvider.GetUriForFile(MainActivity.Current, MainActivity.Current.PackageName + ".fileProvider", androidFile);
                }
                else
                {
                    fileUri = Uri.FromFile(androidFile);
                }
                promptInstall.SetDataAndType(fileUri, "application/vnd.android.package-archive");
                promptInstall.AddFlags(ActivityFlags.GrantReadUriPermission);
                promptInstall.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                
                // Each activity that can open the APK is granted read access to the URI, since the
                // installer runs in another package.
                IList<ResolveInfo> resInfoList = MainActivity.Current.PackageManager.QueryIntentActivities(promptInstall, 0);
                if (resInfoList != null && resInfoList.Count > 0)

                {
                    foreach (ResolveInfo resolveInfo in resInfoList)
                    {
                        string packageName = resolveInfo.ActivityInfo.PackageName;

                        MainActivity.Current.GrantUriPermission(packageName, fileUri, ActivityFlags.GrantReadUriPermission);
                    }
                    
                    MainActivity.Current.StartActivityForResult(promptInstall, REQUEST_APP_PACKAGE_INSTALL);
                }

                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public static void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            switch (requestCode)
            {
                // A pattern guard is used because the request code is a static readonly field, not
                // a constant.
                case var value when value == REQUEST_APP_PACKAGE_INSTALL:
                    switch (resultCode)
                    {
                        // Exceptions thrown by the callback are swallowed only on Ok; the Canceled
                        // and FirstUser paths do not catch them. Other result codes are dropped.
                        case Result.Ok:
                            try
                            {
                                _onPackageInstall?.Invoke(PackageInstallStatus.Success);
                            }
                            catch (Exception)
                            {
                                
                            }                            
                            break;
                        case Result.Canceled:
                            _onPackageInstall?.Invoke(PackageInstallStatus.Failed);
                            break;
                        case Result.FirstUser:
                            _onPackageInstall?.Invoke(PackageInstallStatus.Missing);
                            break;
                    }
                    break;
            }
        }


    }
}
