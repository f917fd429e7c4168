/*
 * Schedules spoken TV-programme reminders through AlarmManager and keeps them across reboots.
 * SetReminder builds the message text and arms an exact wake-up alarm 15 seconds before the
 * programme. It records the alarm's PendingIntent in a static map and saves a copy of the reminder
 * to a file-backed list. When the alarm fires, SoundReminderOnActuationHandler notifies
 * subscribers matched by channel and time, shows a notification and starts a sound whose handler
 * speaks the message. After boot, SoundReminderOnBootHandler prunes expired saved entries and
 * re-arms the rest; DeleteReminder cancels the alarm and removes the saved copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;

using Xamarin.Forms;

using NorsaVo.Models;
using NorsaVo.Droid.Helpers;
using NorsaVo.Droid.Models;
using NorsaVo.Services;

using Application = Android.App.Application;

[assembly: Dependency(typeof(NorsaVo.Droid.Reminder))]
namespace NorsaVo.Droid
{
  /// <summary>
  /// The reminder and subscriber maps are static, so every instance in the process shares them.
  /// </summary>
  public class Reminder : IReminder
  {
    /// <summary>
    /// These extra names are shared by the alarm intent and both receivers, so renaming one breaks
    /// reading the value back.
    /// </summary>
    public const string TickerKey = "ticker";
    public const string TitleKey = "title";
    public const string MessageKey = "message";
    public const string ChNameKey = "chName";
    public const string TimeKey = "time";
    //
    AlarmManager alarmManager;
    /// <summary>
    /// Each reminder's alarm gets a request code made from its channel and start time, the same in
    /// every process, so a restart or a boot reuses no other reminder's code and DeleteReminder can
    /// find the alarm again. PendingIntents that differ only in extras count as one, so a shared
    /// code would replace an earlier reminder's alarm.
    /// </summary>
    static int PendingIntentId(string chName, DateTime time) =>
      (chName ?? "").Aggregate((int)(time.ToUniversalTime().Ticks / TimeSpan.TicksPerSecond), (id, c) => id * 31 + c);
    //
    static Dictionary<TvReminderItemModel, PendingIntent> tvReminders =
      new Dictionary<TvReminderItemModel, PendingIntent>();
    //
    static Dictionary<Action<TvReminderItemModel>, TvReminderItemModel> tvrSubscribers =
      new Dictionary<Action<TvReminderItemModel>, TvReminderItemModel>();
    //
    public Reminder()
    {
      // Because of the as cast, a service of another type leaves alarmManager null.
      alarmManager = Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
    }
    //
    public void SetReminder(TvReminderItemModel tvReminder)
    {
      string ticker = tvReminder.Name;
      string title = tvReminder.Name;
      string template = Application.Context.GetString(Resource.String.tv_reminder);
      // The resource template receives the name, the channel and the local short time as arguments
      // 0, 1 and 2.
      string message = string.Format(template, tvReminder.Name, tvReminder.ChName, tvReminder.Time.ToLocalTime().ToShortTimeString());
      SimpleTvReminder stvReminder = new SimpleTvReminder() { Ticker=ticker, Title=title, Message=message, ChName=tvReminder.ChName, Time=tvReminder.Time };
      //
      PendingIntent pendingIntent = SetSimpleTvReminder(stvReminder);
      // When no PendingIntent comes back, nothing is recorded or saved.
      if (pendingIntent == null) return;
      //
      tvReminders.Add(tvReminder, pendingIntent);
      // The saved copy is what lets the boot receiver re-arm this alarm after a restart.
      AddSimpleTvReminder(stvReminder);
    }
    //
    internal PendingIntent SetSimpleTvReminder(SimpleTvReminder stvReminder)
    {
      // The intent is explicit to the unexported receiver, and all alarms share this same
      // component.
      Intent intent = new Intent(Application.Context, typeof(SoundReminderOnActuationHandler));
      intent.PutExtra(TickerKey, stvReminder.Ticker);
      intent.PutExtra(TitleKey, stvReminder.Title);
      intent.PutExtra(MessageKey, stvReminder.Message);
      intent.PutExtra(ChNameKey, stvReminder.ChName);
      // The time is sent as ToBinary so that its Kind survives; the receiver treats 0 as missing.
      intent.PutExtra(TimeKey, stvReminder.Time.ToBinary());
      intent.PutExtra("tag", "norsavo_sound_reminder_service");

      // UpdateCurrent swaps in the new extras when a PendingIntent with this code already exists.
      // The code starts from whole seconds since year 1, cast to int, and then folds each
      // character in as id * 31 + c. For example, channel "A" gives seconds * 31 + 65.
      PendingIntent pendingIntent = PendingIntent.GetBroadcast(Application.Context,
        PendingIntentId(stvReminder.ChName, stvReminder.Time), intent,
        PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

      // The alarm fires 15000 ms early, so a programme at 20:00:00 is announced at 19:59:45.
      long triggerAtMillis = Misc.TimeToUtcMillis(stvReminder.Time.AddMilliseconds(-15000));

      // From SDK 23 the alarm fires exactly even while the device idles. On SDK 19–22 SetExact is
      // needed because Set became inexact there, while older Set is already exact.
      if ((int)Build.VERSION.SdkInt >= 23)
        alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, triggerAtMillis, pendingIntent);
      else if ((int)Build.VERSION.SdkInt >= 19)
        alarmManager.SetExact(AlarmType.RtcWakeup, triggerAtMillis, pendingIntent);
      else
        alarmManager.Set(AlarmType.RtcWakeup, triggerAtMillis, pendingIntent);

      return pendingIntent;
    }
    //
    internal void AddSimpleTvReminder(SimpleTvReminder stvReminder)
    {
      SimpleTvReminderJavaArray list = new SimpleTvReminderJavaArray(Application.Context);
      // Expired entries are pruned before adding, so the file does not keep past programmes.
      SoundReminderOnBootHandler.DeleteExpiredSimpleTvReminders(list);
      list.Add(stvReminder);
      list.SerializeToFile();
    }
    //
    internal void DeleteSimpleTvReminder(TvReminderItemModel tvReminder)
    {
      SimpleTvReminderJavaArray list = new SimpleTvReminderJavaArray(Application.Context);
      // The saved entry is found by name, channel and time together.
      SimpleTvReminder stvReminder = list.Search(tvReminder.Name, tvReminder.ChName, tvReminder.Time);
      if (stvReminder != null)
      {
        list.Delete(stvReminder);
        // The file is rewritten only when an entry was actually removed.
        list.SerializeToFile();
      }
    }
    //
    public void DeleteReminder(TvReminderItemModel tvReminder)
    {
      PendingIntent pendingIntent = null;
      // A missing reminder gives a default pair with a null Key, as after a restart. Its alarm is
      // then found by its request code, and the stored copy is still deleted below.
      KeyValuePair<TvReminderItemModel, PendingIntent> pair = tvReminders.FirstOrDefault(e => e.Key == tvReminder);
      // In the fallback, NoCreate yields null instead of creating a PendingIntent when no matching
      // alarm is armed. The match uses the component and the request code, not the extras.
      if (pair.Key != null)
      {
        pendingIntent = pair.Value;
        tvReminders.Remove(pair.Key);
      }
      else
        pendingIntent = PendingIntent.GetBroadcast(Application.Context, PendingIntentId(tvReminder.ChName, tvReminder.Time),
          new Intent(Application.Context, typeof(SoundReminderOnActuationHandler)), PendingIntentFlags.NoCreate | PendingIntentFlags.Immutable);
      //
      if (alarmManager != null && pendingIntent != null)
        alarmManager.Cancel(pendingIntent);
      //
      DeleteSimpleTvReminder(tvReminder);
    }
    //
    public void SubscribeOnActuation(Action<TvReminderItemModel> action, TvReminderItemModel tvReminder)
    {
      // There is one entry per delegate, so an action already subscribed keeps its first reminder
      // and the new one is ignored.
      if (tvrSubscribers.FirstOrDefault(e => e.Key == action).Key == null)
        tvrSubscribers.Add(action, tvReminder);
    }
    //
    public static void NotifyOnActuation(string chName, DateTime time)
    {
      // временный словарь
      Dictionary<Action<TvReminderItemModel>, TvReminderItemModel> tvrSubscriberTmp =
        new Dictionary<Action<TvReminderItemModel>, TvReminderItemModel>();
      //
      foreach (KeyValuePair<Action<TvReminderItemModel>, TvReminderItemModel> pair in tvrSubscribers)
      {
        TvReminderItemModel tvReminder = pair.Value;
        // DateTime equality compares ticks and ignores Kind, so a missing time (MinValue) matches
        // only a subscriber holding MinValue.
        if (tvReminder.ChName == chName && tvReminder.Time == time)
        {
          Action<TvReminderItemModel> action = pair.Key;
          action?.Invoke(tvReminder);
          // Removal waits for the second loop because changing a Dictionary while enumerating it
          // throws.
          tvrSubscriberTmp.Add(action, tvReminder);
        }
      }
      //
      foreach (KeyValuePair<Action<TvReminderItemModel>, TvReminderItemModel> pair in tvrSubscriberTmp)
      {
        // Each subscriber fires once and must subscribe again for a later reminder.
        tvrSubscribers.Remove(pair.Key);
      }
    }
  }
  //
  [BroadcastReceiver(Enabled = true, Label = "On Actuation Sound Reminder Broadcast Receiver", Exported=false)]
  public class SoundReminderOnActuationHandler : BroadcastReceiver
  {
    /// <summary>
    /// This tag labels the error log in SendSoundReminder.
    /// </summary>
    const string TAG = "NorsaVo";
    //
    public override void OnReceive(Context context, Intent intent)
    {
      // извещение о событии оповещения
      string title = intent.GetStringExtra(Reminder.TitleKey);
      string message = intent.GetStringExtra(Reminder.MessageKey);
      string chName = intent.GetStringExtra(Reminder.ChNameKey);
      // A missing time extra reads as 0 and leaves time at MinValue.
      long binaryTime = intent.GetLongExtra(Reminder.TimeKey, 0);
      DateTime time = DateTime.MinValue;
      if (binaryTime != 0)
        time = DateTime.FromBinary(binaryTime);
      // Only subscribers in this process's static map are reached.
      Reminder.NotifyOnActuation(chName, time);
      //
      Services.ReminderNotification notifier = new Services.ReminderNotification();
      notifier.Show(title, message);
      //
      Services.SimpleTextToSpeech speaker = new Services.SimpleTextToSpeech(Application.Context);
      // The stop message is posted only once speaking starts, so speech shuts down 30000 ms after
      // it begins.
      Handler stopHandler = new Handler((Message msg) => { speaker?.Shutdown(); });
      Handler startHandler = new Handler((Message msg) =>
      {
        speaker.Speak(message);
        // через 30000 будет остановка
        stopHandler.SendMessageDelayed(stopHandler.ObtainMessage(), 30000);
      });
      //
      Services.SoundReminder soundReminder = new Services.SoundReminder(startHandler);
      // Speech depends on SoundReminder posting to startHandler, which it is given here.
      soundReminder.Play();
    }
    //
    private void StopSoundReminderService()
    {
      Intent intent = new Intent(Application.Context, typeof(SoundReminderService));
      intent.SetAction("SoundReminderService.Action.STOP");
      Application.Context.StopService(intent);
    }
    //
    private static void SendSoundReminder(Intent intent)
    {
      // An intent without extras is ignored.
      if (intent?.Extras != null)
      {
        string ticker = intent.GetStringExtra(Reminder.TickerKey);
        string title = intent.GetStringExtra(Reminder.TitleKey);
        string message = intent.GetStringExtra(Reminder.MessageKey);
        string chName = intent.GetStringExtra(Reminder.ChNameKey);
        long binaryTime = intent.GetLongExtra(Reminder.TimeKey, 0);
        DateTime time = DateTime.MinValue;
        if (binaryTime != 0)
          time = DateTime.FromBinary(binaryTime);
        //
        Dictionary<string, string> args = new Dictionary<string, string>()
        {
          { Reminder.TickerKey, ticker }, { Reminder.TitleKey, title }, { Reminder.MessageKey, message }
        };
        try
        {
          // The incoming intent's action is passed on as the service's command.
          SendSoundReminderCommand(intent.Action, args);
          // извещение о событии оповещения
          Reminder.NotifyOnActuation(chName, time);
        }
        catch (Exception ex)
        {
          // A failed service start is only logged, and subscribers are not notified in that case.
          Log.Error(TAG, $"SoundReminderOnActuationHandler.OnReceive(), error: '{ex.Message}'");
        }
      }
    }
    //
    public static void SendSoundReminderCommand(string action, Dictionary<string, string> args = null)
    {
      Intent intent = new Intent(Application.Context, typeof(SoundReminderService));
      if (args != null)
        foreach (KeyValuePair<string, string> pair in args)
          intent.PutExtra(pair.Key, pair.Value);
      // From SDK 26 a background start has to go through StartForegroundService.
      intent.SetAction(action);
      //
      if ((int)Build.VERSION.SdkInt >= 26)
        Application.Context.StartForegroundService(intent);
      else
        Application.Context.StartService(intent);
    }
  }
  //
  [BroadcastReceiver(Enabled = true, Label = "On Boot Sound Reminder Broadcast Receiver", Exported = true)]
  [IntentFilter(new[] { Intent.ActionBootCompleted, "android.intent.action.QUICKBOOT_POWERON", "com.htc.intent.action.QUICKBOOT_POWERON" })]
  public class SoundReminderOnBootHandler : BroadcastReceiver
  {
    //
    public override void OnReceive(Context context, Intent intent)
    {
      // The receiver is exported for the system's boot broadcasts, so any other action is ignored.
      if (intent == null || (intent.Action != Intent.ActionBootCompleted &&
        intent.Action != "android.intent.action.QUICKBOOT_POWERON" &&
        intent.Action != "com.htc.intent.action.QUICKBOOT_POWERON"))
        return;
      //
      SimpleTvReminderJavaArray simpleTvReminderArray = new SimpleTvReminderJavaArray(context);
      //
      if (simpleTvReminderArray != null && simpleTvReminderArray.SimpleTvReminders.Size() > 0)
      {
        // Pruning first leaves only entries not yet past when the loop runs.
        DeleteExpiredSimpleTvReminders(simpleTvReminderArray);
        Reminder reminder = new Reminder();
        //
        for (int i = 0; i < simpleTvReminderArray.SimpleTvReminders.Size(); i++)
        {
          SimpleTvReminder stvReminder = simpleTvReminderArray.SimpleTvReminders.Get(i) as SimpleTvReminder;
          // A programme starting within the next 15 seconds gets an alarm time already past, which
          // AlarmManager fires at once.
          if (stvReminder.Time.ToUniversalTime() > DateTime.UtcNow)
          {
            // Re-armed alarms are not added to the static map, so DeleteReminder finds them by
            // their request code.
            reminder.SetSimpleTvReminder(stvReminder);
          }
        }
      }
    }
    //
    internal static void DeleteExpiredSimpleTvReminders(SimpleTvReminderJavaArray simpleTvReminderArray)
    {
      Java.Util.ArrayList list = simpleTvReminderArray.SimpleTvReminders;
      Java.Util.ArrayList listRemove = new Java.Util.ArrayList();
      // Entries are collected first and deleted afterwards, because deleting by index while
      // walking the list would skip the entry after each removal.
      for (int i = 0; i < list.Size(); i++)
      {
        SimpleTvReminder stvReminder = list.Get(i) as SimpleTvReminder;
        // The comparison is made in UTC so Local and Utc times order correctly, and an entry equal
        // to now is kept.
        if (stvReminder.Time.ToUniversalTime() < DateTime.UtcNow)
          listRemove.Add(stvReminder);
      }
      for (int i = 0; i < listRemove.Size(); i++)
      {
        SimpleTvReminder stvReminder = listRemove.Get(i) as SimpleTvReminder;
        simpleTvReminderArray.Delete(stvReminder);
      }
      if (listRemove.Size() > 0)
        simpleTvReminderArray.SerializeToFile();
    }
  }
}
