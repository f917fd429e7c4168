/*
 * Declares setting and deleting TV reminders, and subscribing an action that receives a given
 * reminder.
 */
using System;

using NorsaVo.Models;

namespace NorsaVo.Services
{
    public interface IReminder
    {
        void SetReminder(TvReminderItemModel tvReminder);
        void DeleteReminder(TvReminderItemModel tvReminder);
        void SubscribeOnActuation(Action<TvReminderItemModel> action, TvReminderItemModel tvReminder);
    }
}
