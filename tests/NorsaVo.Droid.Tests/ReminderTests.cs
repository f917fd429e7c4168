/*
 * Tests TV programme reminders. SetReminder arms an exact alarm 15 s before the programme and
 * stores the reminder in the SimpleTvReminderJavaArray file, and DeleteReminder removes both. When
 * the alarm fires, subscribers are told, a notification is shown, a sound plays and the message is
 * then spoken. Further tests cover tapping a reminder notification, re-arming on boot, and
 * reminders stored in UTC in a zone east of UTC. Programme builds a reminder that starts startsIn
 * ms after host.Now, as a local time, and File opens the stored list afresh on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using NorsaVo.Droid.Models;
using NorsaVo.Droid.Services;
using NorsaVo.Models;
using NorsaVo.Services;
using StandIn;
using Xamarin.Forms;
using Xunit;

using Application = Android.App.Application;

namespace NorsaVo.Droid.Tests
{
    public class ReminderTests
    {
        static IReminder Reminders => DependencyService.Get<IReminder>();

        static TvReminderItemModel Programme(Host host, long startsIn, string channel = "One") =>
            new TvReminderItemModel { Name = "News", ChName = channel, Time = DateTimeOffset.FromUnixTimeMilliseconds(host.Now + startsIn).LocalDateTime };

        /// <summary>
        /// Each call reads the file again, so the assertions see what has been stored and not a
        /// cached list.
        /// </summary>
        static SimpleTvReminderJavaArray File() => new SimpleTvReminderJavaArray(Application.Context);

        [Theory]
        [InlineData(23, "SetExactAndAllowWhileIdle")]
        [InlineData(19, "SetExact")]
        public void SetReminder_ArmsExactAlarm15sEarlyAndStoresIt_DeleteUndoesBoth(int api, string method)
        {
            var host = TestHost.Start(api: api);
            var programme = Programme(host, 3_600_000);
            var other = Programme(host, 3_600_000, "Two");

            Reminders.SetReminder(programme);

            var alarm = host.Alarms.Single();
            // For a programme one hour ahead the alarm is at Now + 3 600 000 − 15 000 = Now + 3
            // 585 000; API 23 arms it with SetExactAndAllowWhileIdle and API 19 with SetExact.
            Assert.Equal((method, host.Now + 3_600_000 - 15_000), (alarm.Method, alarm.Time));
            Assert.NotNull(File().Search("News", "One", programme.Time));
            // Same name and time as programme, but on channel Two, so it is a separate reminder.
            Reminders.SetReminder(other);

            // Deletion matches on name, channel and time rather than on the object, as the newly
            // built model in the next call shows.
            Reminders.DeleteReminder(programme);
            // The same programme as the app reads it again, as after a restart.
            Reminders.DeleteReminder(new TvReminderItemModel { Name = "News", ChName = "Two", Time = other.Time });

            Assert.Empty(host.Alarms);
            // Both alarms and both stored entries are gone.
            Assert.Equal(0, File().SimpleTvReminders.Size());
        }

        [Fact]
        public void Alarm_TellsSubscribersOnceShowsNotificationPlaysSoundThenSpeaks()
        {
            var host = TestHost.Start();
            var programme = Programme(host, 60_000);
            var told = new List<TvReminderItemModel>();
            // Two subscriptions, one for each channel; only the one whose programme fires may be
            // told.
            Reminders.SubscribeOnActuation(told.Add, programme);
            Reminders.SubscribeOnActuation(m => told.Add(m), Programme(host, 60_000, "Two"));
            Reminders.SetReminder(programme);

            // The alarm is due at 60 000 − 15 000 = 45 000 ms, so this step fires it.
            host.Advance(45_000);

            Assert.Equal(new[] { programme }, told);
            string message = $"News on One starts at {programme.Time.ToShortTimeString()}";
            Assert.Equal(message, host.Notifications.Values.Single().Text);
            Assert.Equal("playing", host.Sounds.Single().State);
            // Nothing has been spoken when the sound starts; the message is spoken within the next
            // 100 ms.
            Assert.Empty(host.Spoken);
            host.Advance(100);
            Assert.Equal(new[] { message }, host.Spoken);
            Reminders.SetReminder(new TvReminderItemModel { Name = "News", ChName = "One", Time = programme.Time });
            host.Advance(0);
            // Setting the same programme again and running the alarms due now tells the subscriber
            // no second time.
            Assert.Single(told);
            host.Advance(29_999);
            Assert.DoesNotContain("text to speech shut down", host.Output);
            host.Advance(1);
            // The shutdown is logged exactly 30 000 ms after the 100 ms step, and not one
            // millisecond sooner.
            Assert.Contains("text to speech shut down", host.Output);
        }

        [Fact]
        public void ReminderNotificationTap_RaisesNotificationReceived()
        {
            var host = TestHost.Start();
            int received = 0;
            DependencyService.Get<IReminderNotificationManager>().NotificationReceived = () => received++;
            // One reminder notification and one local notification, so two taps.
            new ReminderNotification().Show("News", "Soon");
            DependencyService.Get<ILocalNotificationManager>().SendNotification("Quiz", "Tonight");
            host.Finish();

            foreach (var id in host.Notifications.Keys.ToList())
                host.Tap(id);

            Assert.IsType<MainActivity>(host.Activity);
            // Tapping both restarts MainActivity, but only the reminder notification raises this
            // manager's NotificationReceived.
            Assert.Equal(1, received);
        }

        [Fact]
        public void Boot_RearmsRemindersAheadAndDropsExpiredOnes()
        {
            var host = TestHost.Start();
            var ahead = Programme(host, 3_600_000);
            var expired = Programme(host, -3_600_000);
            Reminders.SetReminder(ahead);
            Reminders.SetReminder(expired);
            // The recorded alarms are cleared, so the only alarms left afterwards are the ones the
            // boot handling arms.
            host.Alarms.Clear();

            // An explicit intent to the boot handler with ActionMain arms nothing and keeps both
            // stored reminders; only the boot-completed action acts.
            host.SendBroadcast(new Intent(Application.Context, typeof(SoundReminderOnBootHandler)).SetAction(Intent.ActionMain));
            Assert.Empty(host.Alarms);
            Assert.Equal(2, File().SimpleTvReminders.Size());

            host.SendBroadcast(new Intent(Intent.ActionBootCompleted));
            // On boot only the reminder still ahead is re-armed, again 15 s early, and the expired
            // one is deleted from the file.
            Assert.Equal(host.Now + 3_600_000 - 15_000, host.Alarms.Single().Time);
            Assert.NotNull(File().Search("News", "One", ahead.Time));
            Assert.Null(File().Search("News", "One", expired.Time));
            // A new Reminder instance adds a second alarm instead of replacing the re-armed one.
            new Reminder().SetReminder(Programme(host, 7_200_000, "Two"));
            Assert.Equal(2, host.Alarms.Count);
        }

        [Fact]
        public void RemindersStoredInUtc_StayAndAreRearmedEastOfUtc()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            // Tokyo is ahead of UTC; the previous TZ value is restored in finally.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var host = TestHost.Start();
                // This reminder's time is a UTC DateTime, unlike Programme's local time.
                var ahead = new TvReminderItemModel { Name = "News", ChName = "One", Time = DateTimeOffset.FromUnixTimeMilliseconds(host.Now + 3_600_000).UtcDateTime };
                Reminders.SetReminder(ahead);
                Reminders.SetReminder(Programme(host, 7_200_000, "Two"));
                host.Alarms.Clear();

                host.SendBroadcast(new Intent(Intent.ActionBootCompleted));

                // After boot the UTC reminder is still found by its own time and re-armed 15 s
                // before it.
                Assert.NotNull(File().Search("News", "One", ahead.Time));
                Assert.Contains(host.Now + 3_600_000 - 15_000, host.Alarms.Select(a => a.Time));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
