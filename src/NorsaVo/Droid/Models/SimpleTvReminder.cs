using System;

using Android.Runtime;

using Java.IO;

using NorsaVo.Droid.Helpers;

namespace NorsaVo.Droid.Models
{
    /// <summary>
    /// A TV reminder as the reminders file keeps it. Fields are written and read in the same order.
    /// </summary>
    internal class SimpleTvReminder : JavaSerializableObjectBase
    {
        public string Ticker { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string ChName { get; set; }
        public DateTime Time { get; set; }

        public SimpleTvReminder()
        {
        }

        SimpleTvReminder(IntPtr ptr, JniHandleOwnership jni) : base(ptr, jni)
        {
        }

        protected override void Write(ObjectOutputStream stream)
        {
            stream.WriteUTF(Ticker);
            stream.WriteUTF(Title);
            stream.WriteUTF(Message);
            stream.WriteUTF(ChName);
            // ToBinary keeps the DateTime Kind.
            stream.WriteLong(Time.ToBinary());
        }

        protected override void Read(ObjectInputStream stream)
        {
            Ticker = stream.ReadUTF();
            Title = stream.ReadUTF();
            Message = stream.ReadUTF();
            ChName = stream.ReadUTF();
            Time = DateTime.FromBinary(stream.ReadLong());
        }
    }
}
