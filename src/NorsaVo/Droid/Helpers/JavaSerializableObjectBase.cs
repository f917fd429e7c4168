using Java.Lang;
using Java.IO;

namespace NorsaVo.Droid.Helpers
{
	/// <summary>
	/// Lets a managed subclass take part in Java object serialization by supplying field-level
	/// Write and Read.
	/// </summary>
	internal abstract class JavaSerializableObjectBase : Java.Lang.Object, ISerializable
	{
		/// <summary>
		/// Specialized variant of writeObject when used in Serialization.
		/// </summary>
		/// <param name="stream"></param>
		/// 
		[global::Java.Interop.Export ("writeObject", Throws = new global::System.Type [] {
			typeof (global::Java.IO.IOException),
			typeof (global::Java.Lang.ClassNotFoundException)
		})]
		void WriteObject (global::Java.IO.ObjectOutputStream stream)
		{
			Write (stream);
		}
		/// <summary>
		/// Specialized variant of readObject when used in Serialization.
		/// </summary>
		/// <param name="stream"></param>
		/// 
		[global::Java.Interop.Export ("readObject", Throws = new global::System.Type [] {
			typeof (global::Java.IO.IOException),
			typeof (global::Java.Lang.ClassNotFoundException)
		})]
		void ReadObject (global::Java.IO.ObjectInputStream stream)
		{
			Read (stream);
		}

		/// <summary>
		/// Subclasses must read fields in the same order and types they were written.
		/// </summary>
		protected abstract void Write (ObjectOutputStream stream);
		protected abstract void Read (ObjectInputStream stream);

		protected JavaSerializableObjectBase ()
		{
		}
		/// <summary>
		/// Used by the runtime to wrap an existing Java instance, such as one created during
		/// deserialization.
		/// </summary>
		protected JavaSerializableObjectBase (
			global::System.IntPtr ptr,
			global::Android.Runtime.JniHandleOwnership jni)
				: base (ptr, jni)
		{
		}
	}
}
