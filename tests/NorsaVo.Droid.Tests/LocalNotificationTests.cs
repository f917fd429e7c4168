/*
 * Tests the local notification manager that the DependencyService returns: notifications shown at
 * once, notifications scheduled for a local or UTC time, alarms kept when a second manager
 * instance schedules, and the events raised on tap and dismiss. Received subscribes to
 * NotificationReceived and records each event as "Title/Message". host.Now and host.Advance drive
 * the host clock, so an alarm fires only when Advance reaches its time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using NorsaVo.Services;
using Xamarin.Forms;
using Xunit;

using Application = Android.App.Application;

namespace NorsaVo.Droid.Tests
{
    public class LocalNotificationTests
    {
        static ILocalNotificationManager Manager => DependencyService.Get<ILocalNotificationManager>();

        static List<string> Received()
        {
            var received = new List<string>();
            // The cast throws if the event carries any other argument type, which fails the test.
            Manager.NotificationReceived += (s, e) => received.Add(((LocalNotificationEventArgs)e).Title + "/" + ((LocalNotificationEventArgs)e).Message);
            return received;
        }

        [Fact]
        public void SendNotification_ShowsItAtOnce()
        {
            var host = TestHost.Start();

            Manager.SendNotification("Match", "Starts now");

            // Without a time, exactly one notification is shown at once, carrying the given title
            // and text.
            var notification = host.Notifications.Values.Single();
            Assert.Equal(("Match", "Starts now"), (notification.Title, notification.Text));
        }

        [Theory]
        [InlineData(DateTimeKind.Local)]
        [InlineData(DateTimeKind.Utc)]
        public void SendNotification_WithTimeShowsItWhenTheAlarmFires(DateTimeKind kind)
        {
            // A zone away from UTC, so that a local time must be converted.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            // ClearCachedData makes TimeZoneInfo read the TZ value just set.
            TimeZoneInfo.ClearCachedData();
            var host = TestHost.Start();
            // The notification is scheduled 60 000 ms after the host's current time.
            long at = host.Now + 60_000;
            var time = DateTimeOffset.FromUnixTimeMilliseconds(at);

            Manager.SendNotification("Film", "Soon", kind == DateTimeKind.Utc ? time.UtcDateTime : time.LocalDateTime);

            var alarm = host.Alarms.Single();
            // Whether the time is passed as local or UTC, the alarm is an RtcWakeup set for
            // exactly that millisecond.
            Assert.Equal((AlarmType.RtcWakeup, at), (alarm.Type, alarm.Time));
            // One millisecond early nothing is shown; the final millisecond fires the alarm and
            // shows the notification.
            host.Advance(59_999);
            Assert.Empty(host.Notifications);
            host.Advance(1);
            Assert.Equal("Film", host.Notifications.Values.Single().Title);
        }

        [Fact]
        public void SendNotification_OfANewProcessKeepsTheAlarmsOfAnEarlierOne()
        {
            var host = TestHost.Start();
            Manager.SendNotification("Film", "Soon", DateTime.Now.AddMinutes(1));
            Thread.Sleep(2);

            // A fresh manager instance schedules as a new process would.
            new LocalNotificationManager().SendNotification("Quiz", "Later", DateTime.Now.AddMinutes(2));

            // Both alarms remain, so the new instance adds its own instead of replacing the
            // earlier one.
            Assert.Equal(2, host.Alarms.Count);
        }

        [Fact]
        public void Tap_WhileRunningRaisesNotificationReceived()
        {
            var host = TestHost.Start();
            var received = Received();
            Manager.SendNotification("News", "At nine");

            host.Tap(host.Notifications.Keys.Single());
            // A pending intent to MainActivity with only a "title" extra raises no further event,
            // so just the tap is counted.
            PendingIntent.GetActivity(Application.Context, 0, new Intent(Application.Context, typeof(MainActivity)).PutExtra("title", "x"), 0).Send();

            Assert.Equal(new[] { "News/At nine" }, received);
            // The tapped notification is removed.
            Assert.Empty(host.Notifications);
        }

        [Fact]
        public void Tap_StartsTheAppAndRaisesNotificationReceived()
        {
            var host = TestHost.Start();
            var received = Received();
            Manager.SendNotification("Quiz", "Tonight");
            host.Finish();

            // After Finish, the tap starts MainActivity again and the event still reaches the
            // subscriber added before.
            host.Tap(host.Notifications.Keys.Single());

            Assert.IsType<MainActivity>(host.Activity);
            Assert.Equal(new[] { "Quiz/Tonight" }, received);
        }

        [Fact]
        public void Dismiss_RaisesNotificationDeleted()
        {
            var host = TestHost.Start();
            LocalNotificationEventArgs deleted = null;
            Manager.NotificationDeleted += (s, e) => deleted = (LocalNotificationEventArgs)e;
            Manager.SendNotification("Quiz", "Tonight");

            host.Dismiss(host.Notifications.Keys.Single());

            // Dismissing the notification raises NotificationDeleted with the title and message it
            // was sent with.
            Assert.Equal(("Quiz", "Tonight"), (deleted.Title, deleted.Message));
        }
    }
}
