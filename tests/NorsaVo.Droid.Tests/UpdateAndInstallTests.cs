/*
 * Checks the in-app update flow and the package installer as the app sees them after a real
 * launch. MainActivity starts an immediate update only when the device offers one and logs a
 * cancelled flow. AppUpdateSuccessListener is driven directly to see which status it reports for
 * each update-info answer. IPackageInstall builds a content URI for files under the app's files
 * directory, grants the installer read access, and passes the installer's activity result back
 * through MainActivity to the handler registered with Init.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Com.Google.Android.Play.Core.Appupdate;
using NorsaVo.Services;
using Sunny.Droid;
using Xamarin.Forms;
using Xunit;

namespace NorsaVo.Droid.Tests
{
    public class UpdateAndInstallTests
    {
        [Fact]
        public void Launch_StartsTheImmediateUpdateFlowOnlyWhenAnUpdateIsAvailable()
        {
            // With no update offered, launching starts no activity for a result.
            Assert.Empty(TestHost.Start().StartedForResult);

            var host = TestHost.Start(h => h.MakeUpdateAvailable(42));

            var flow = host.StartedForResult.Single();
            Assert.Equal((InAppUpdateService.REQUEST_APP_UPDATE, (Activity)host.Activity), (flow.RequestCode, flow.Activity));
            Assert.Equal(AppUpdateType.Immediate, flow.Intent.GetIntExtra("update_type", -1));
            host.AnswerActivity(flow.RequestCode, Result.Canceled);
            // A cancelled flow is only logged, with the result name quoted.
            Assert.Contains("log E/NorsaVo: InAppUpdateService.OnActivityResult(), update not made: 'Canceled'", host.Output);
        }

        [Fact]
        public void UpdateListener_ReportsUpToDateImmediateUpdateAvailableOrFailed()
        {
            var host = TestHost.Start();
            var statuses = new List<InAppUpdateStatus>();
            var manager = AppUpdateManagerFactory.Create(host.Activity);
            var listener = new AppUpdateSuccessListener(manager, host.Activity, 1, null, (status, error) => statuses.Add(status), false);

            manager.AppUpdateInfo.AddOnSuccessListener(listener);
            host.MakeUpdateAvailable(42);
            manager.AppUpdateInfo.AddOnSuccessListener(listener);
            // A null update info is reported as Failed rather than throwing.
            listener.OnSuccess(null);

            Assert.Equal(new[] { InAppUpdateStatus.UpToDate, InAppUpdateStatus.ImmediateUpdateAvailable, InAppUpdateStatus.Failed }, statuses);
            // None of the three reports starts an update flow.
            Assert.Empty(host.StartedForResult);
        }

        [Fact]
        public void Install_StartsTheInstallerWithAContentUriItMayRead()
        {
            var host = TestHost.Start();
            var install = DependencyService.Get<IPackageInstall>();

            Assert.True(install.Install(host.FilesDir + "/update.apk"));

            var started = host.StartedForResult.Single();
            Assert.Equal((1006, "content://com.prirarel.NorsaVo.fileProvider/files/update.apk"), (started.RequestCode, started.Intent.Data.ToString()));
            // Read access to the URI is granted to the installer package alone.
            Assert.Equal(("com.android.packageinstaller", started.Intent.Data), host.UriGrants.Single());
            // A path outside the files directory is refused.
            Assert.False(install.Install("/sdcard/update.apk"));
            host.HasInstaller = false;
            // Without an installer on the device, even a valid file is refused.
            Assert.False(install.Install(host.FilesDir + "/update.apk"));
        }

        [Theory]
        [InlineData(Result.Ok, PackageInstallStatus.Success)]
        [InlineData(Result.Canceled, PackageInstallStatus.Failed)]
        [InlineData(Result.FirstUser, PackageInstallStatus.Missing)]
        public void InstallerResult_ReachesTheHandlerThroughMainActivity(Result result, PackageInstallStatus expected)
        {
            var host = TestHost.Start();
            var install = DependencyService.Get<IPackageInstall>();
            PackageInstallStatus? status = null;
            install.Init(s => status = s);
            install.Install(host.FilesDir + "/update.apk");

            // The result arrives at MainActivity under request code 1006 and is mapped to Success,
            // Failed or Missing for the handler.
            host.AnswerActivity(1006, result);

            Assert.Equal(expected, status);
        }
    }
}
