/*
 * Checks MainActivity start-up on the test host: the page it loads, the device id, the TV flag,
 * the notification permission request that depends on API level, and the handling of the launch
 * intent. Further tests cover the speech recogniser that only a TV start creates and that Pause
 * releases, and the crash log, which writes unhandled and unobserved exceptions to the error log.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using NorsaVo.Views;
using Xunit;

namespace NorsaVo.Droid.Tests
{
    public class LaunchTests
    {
        const string PostNotifications = "android.permission.POST_NOTIFICATIONS";

        [Theory]
        [InlineData(33, true)]
        [InlineData(32, false)]
        public void Launch_LoadsTheAppAndAsksForNotificationsFromApi33(int api, bool asked)
        {
            var host = TestHost.Start(api: api);

            Assert.IsType<PhysKeyContentPage>(Xamarin.Forms.Application.Current.MainPage);
            Assert.Equal(host.DeviceId, MainActivity.DeviceId);
            Assert.False(MainActivity.IsTV);
            // At API 33 one request with code 0 asks for just POST_NOTIFICATIONS; at API 32 no
            // such request appears.
            Assert.Equal(asked, host.PermissionRequests.Any(r => r.Permissions.Single() == PostNotifications && r.RequestCode == 0));
            // FirebasePushNotificationManager.ProcessIntent writes this line when it is given the
            // MAIN launch intent.
            Assert.Contains("push notifications given Intent { act=android.intent.action.MAIN }", host.Output);
        }

        [Fact]
        public void Launch_DoesNotAskForGrantedNotifications()
        {
            // With the permission already granted before start-up, no permission request of any
            // kind is made.
            Assert.Empty(TestHost.Start(h => h.Granted.Add(PostNotifications)).PermissionRequests);
        }

        [Fact]
        public void Resume_OnTvCreatesRecogniserThatPauseReleases()
        {
            // A start that is not on TV creates no recogniser at all.
            Assert.Empty(TestHost.Start().Recognizers);

            var host = TestHost.Start(tv: true);
            Assert.True(MainActivity.IsTV);
            Assert.Single(host.Recognizers);
            host.Pause();
            Assert.Empty(host.Recognizers);
        }

        /// <summary>
        /// NoInlining keeps the faulted task out of the test method's own frame, so the collection
        /// below can reclaim it; the task is never awaited, so its exception stays unobserved.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void LoseAFaultedTask() => Task.FromException(new InvalidOperationException("lost"));

        [Fact]
        public void CrashLog_LogsUnhandledAndUnobservedExceptions()
        {
            var host = TestHost.Start();

            host.RaiseUnhandledException(new InvalidOperationException("boom"));
            LoseAFaultedTask();
            // The collection and the finaliser wait make the runtime raise
            // TaskScheduler.UnobservedTaskException for that task before the log is checked.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Each log line names the handler that caught the exception and carries its message.
            Assert.Contains(host.Output, l => l.StartsWith("log E/NorsaVo: CrashLog.AndroidEnvironmentUnhandledExceptionRaiser()") && l.Contains("boom"));
            Assert.Contains(host.Output, l => l.StartsWith("log E/NorsaVo: CrashLog.TaskSchedulerOnUnobservedTaskException()") && l.Contains("lost"));
        }
    }
}
