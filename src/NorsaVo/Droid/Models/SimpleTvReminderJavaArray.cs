/*
 * Keeps the TV reminders as one Java ArrayList of SimpleTvReminder objects, loaded from its file
 * in the constructor. Add and Delete change only that list, Search walks it in order, and
 * SerializeToFile writes the entire list back. A caller must call SerializeToFile after changes
 * for them to survive the next construction.
 */
using System;

using Android.Content;

using Java.IO;
using Java.Util;

namespace NorsaVo.Droid.Models
{
    /// <summary>
    /// The reminders file in the app's files folder, read through Java object serialization when
    /// this is made. Changes stay in memory until SerializeToFile.
    /// </summary>
    internal class SimpleTvReminderJavaArray
    {
        const string FileName = "simple_tv_reminders.ser";
        readonly string path;

        public ArrayList SimpleTvReminders { get; private set; } = new ArrayList();

        public SimpleTvReminderJavaArray(Context context)
        {
            path = new File(context.FilesDir, FileName).Path;
            if (System.IO.File.Exists(path))
            {
                using (var stream = System.IO.File.OpenRead(path))
                {
                    ObjectInputStream input = new ObjectInputStream(stream);
                    // A file whose object is not an ArrayList leaves the empty list in place.
                    SimpleTvReminders = input.ReadObject() as ArrayList ?? SimpleTvReminders;
                    input.Close();
                }
            }
        }

        public void Add(SimpleTvReminder stvReminder)
        {
            SimpleTvReminders.Add(stvReminder);
        }

        public void Delete(SimpleTvReminder stvReminder)
        {
            SimpleTvReminders.Remove(stvReminder);
        }

        /// <summary>
        /// The reminder of that programme name, channel and start time, or null.
        /// </summary>
        public SimpleTvReminder Search(string name, string chName, DateTime time)
        {
            for (int i = 0; i < SimpleTvReminders.Size(); i++)
            {
                SimpleTvReminder stvReminder = SimpleTvReminders.Get(i) as SimpleTvReminder;
                // Title is matched against name. DateTime equality compares ticks only, so times
                // with the same ticks but a different Kind still match.
                if (stvReminder.Title == name && stvReminder.ChName == chName && stvReminder.Time == time)
                    return stvReminder;
            }
            return null;
        }

        public void SerializeToFile()
        {
            // Create truncates an existing file, so the list is rewritten whole and removed
            // reminders disappear from disk.
            using (var stream = System.IO.File.Create(path))
            {
                ObjectOutputStream output = new ObjectOutputStream(stream);
                output.WriteObject(SimpleTvReminders);
                output.Close();
            }
        }
    }
}
