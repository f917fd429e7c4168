using System;

namespace NorsaVo.Models
{
    /// <summary>
    /// A programme the user wants to be reminded of: its name, its channel and its start time.
    /// </summary>
    public class TvReminderItemModel
    {
        public string Name { get; set; }
        public string ChName { get; set; }
        public DateTime Time { get; set; }
    }
}
