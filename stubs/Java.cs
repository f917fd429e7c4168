// Stand-in for the Java runtime that Xamarin.Android binds (Java.Lang, Java.IO, Java.Util,
// Java.Interop): plain managed objects, and an object serialization that, as the JVM does, calls
// the writeObject/readObject methods that a class exports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        /// <summary>
        /// The handle and ownership are ignored because no Java peer exists. Dispose does nothing
        /// unless a subclass overrides Dispose(bool).
        /// </summary>
        protected Object(IntPtr handle, JniHandleOwnership transfer) { }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
        public string LocalizedMessage => Message;
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class ClassNotFoundException : Exception
    {
        public ClassNotFoundException(string message) : base(message) { }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
        public Type[] Throws { get; set; }
    }
}

namespace Java.IO
{
    public interface ISerializable { }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string name) { Path = System.IO.Path.Combine(parent.Path, name); }
        public string Path { get; }
    }

    /// <summary>
    /// Writes null, an ArrayList or an object whose class exports writeObject; the format is the
    /// stand-in's own, read back by ObjectInputStream.
    /// </summary>
    public class ObjectOutputStream : Java.Lang.Object
    {
        readonly System.IO.BinaryWriter writer;
        public ObjectOutputStream(System.IO.Stream stream) { writer = new System.IO.BinaryWriter(stream); }

        public void WriteObject(Java.Lang.Object obj)
        {
            if (obj is Java.Util.ArrayList list)
            {
                writer.Write((byte)1);
                writer.Write(list.Size());
                for (int i = 0; i < list.Size(); i++)
                    WriteObject(list.Get(i));
            }
            else if (obj != null)
            {
                writer.Write((byte)2);
                writer.Write(obj.GetType().AssemblyQualifiedName);
                // Only classes that export writeObject can be written. Java.Lang.String and any
                // other class without it throws NotSerializableException, unlike Java, where
                // String is serializable.
                Exported(obj.GetType(), "writeObject").Invoke(obj, new object[] { this });
            }
            else
                writer.Write((byte)0);
        }

        public void WriteUTF(string value) => writer.Write(value);
        public void WriteLong(long value) => writer.Write(value);
        public void Close() => writer.Dispose();

        internal static MethodInfo Exported(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == name);
                if (method != null) return method;
            }
            throw new NotSerializableException(type.FullName);
        }
    }

    public class NotSerializableException : IOException
    {
        public NotSerializableException(string message) : base(message) { }
    }

    public class ObjectInputStream : Java.Lang.Object
    {
        readonly System.IO.BinaryReader reader;
        public ObjectInputStream(System.IO.Stream stream) { reader = new System.IO.BinaryReader(stream); }

        public Java.Lang.Object ReadObject()
        {
            switch (reader.ReadByte())
            {
                case 1:
                    var list = new Java.Util.ArrayList();
                    for (int n = reader.ReadInt32(); n > 0; n--)
                        list.Add(ReadObject());
                    return list;
                case 2:
                    var type = Type.GetType(reader.ReadString()) ?? throw new Java.Lang.ClassNotFoundException("class not found");
                    // As on Android, the object is made through its (handle, ownership) constructor
                    // and then fills itself from the stream.
                    var obj = (Java.Lang.Object)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                    ObjectOutputStream.Exported(type, "readObject").Invoke(obj, new object[] { this });
                    return obj;
                // An unknown leading byte gives null here; Java's ObjectInputStream throws
                // StreamCorruptedException on an invalid type code.
                default:
                    return null;
            }
        }

        public string ReadUTF() => reader.ReadString();
        public long ReadLong() => reader.ReadInt64();
        public void Close() => reader.Dispose();
    }
}

namespace Java.Util
{
    public class ArrayList : Java.Lang.Object
    {
        readonly List<Java.Lang.Object> items = new List<Java.Lang.Object>();
        public int Size() => items.Count;
        public Java.Lang.Object Get(int index) => items[index];
        public bool Add(Java.Lang.Object item) { items.Add(item); return true; }
        public bool Remove(Java.Lang.Object item) => items.Remove(item);
    }

    public class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo culture;
        Locale(System.Globalization.CultureInfo culture) { this.culture = culture; }
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);
        public override string ToString() => culture.Name.Replace('-', '_');
    }
}
