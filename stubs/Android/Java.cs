// Stand-in for the Java side of Xamarin.Android (Java.Lang, Java.IO, Java.Util, Java.Interop,
// Android.Runtime): plain .NET objects with a handle table, so that handles and casts work.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Java.Interop
{
    public interface IJavaPeerable { }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2, DoNotRegister = 16 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { }
        public RegisterAttribute(string name, string signature, string connector) { }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject
        {
            // A plain .NET cast, so it throws InvalidCastException where Xamarin's JavaCast would
            // wrap the Java object in the requested type.
            return (T)instance;
        }
    }
}

namespace Java.Lang
{
    using Android.Runtime;

    public class Object : IJavaObject, Java.Interop.IJavaPeerable
    {
        static long _next;
        static readonly Dictionary<IntPtr, Object> _peers = new Dictionary<IntPtr, Object>();

        public Object()
        {
            Handle = new IntPtr(Interlocked.Increment(ref _next));
            lock (_peers) _peers[Handle] = this;
        }

        /// <summary>
        /// The given handle is ignored and a new one is numbered, unlike Xamarin, which wraps the
        /// handle passed in.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) : this() { }

        public IntPtr Handle { get; }

        public Class Class => new Class(GetType());

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class
        {
            lock (_peers) return _peers.TryGetValue(handle, out var peer) ? peer as T : null;
        }

        /// <summary>
        /// Does nothing here: the handle stays set and the object stays in the table, where Xamarin
        /// clears the handle on disposal.
        /// </summary>
        public void Dispose() { }

        public static implicit operator Object(Object[] value) => value == null ? null : new JavaArray(value);
    }

    /// <summary>A Java array handed to Java as one object.</summary>
    public class JavaArray : Object
    {
        public Object[] Items { get; }
        public JavaArray(Object[] items) { Items = items; }
        public override string ToString() => "[" + string.Join(", ", (IEnumerable<Object>)Items) + "]";
    }

    public class String : Object
    {
        readonly string _value;
        public String(string value) { _value = value; }
        public override string ToString() => _value;
    }

    public class Integer : Object
    {
        public static Class Type => new Class(typeof(int));
    }

    public class ClassNotFoundException : System.Exception
    {
        public ClassNotFoundException(string name) : base(name) { }
    }

    public class NoSuchFieldException : System.Exception
    {
        public NoSuchFieldException(string name) : base(name) { }
    }

    public class NoSuchMethodException : System.Exception
    {
        public NoSuchMethodException(string name) : base(name) { }
    }

    public class Class : Object
    {
        internal System.Type Type { get; }
        internal Class(System.Type type) { Type = type; }

        public static Class FromType(System.Type type) => new Class(type);

        // Only the app's own classes are loaded here: no vendor class is on this device.
        public static Class ForName(string name) => throw new ClassNotFoundException(name);

        /// <summary>
        /// Every field and method lookup throws here, and the Field and Method below return 0 or
        /// null and ignore writes instead of reaching a real member.
        /// </summary>
        public Reflect.Field GetField(string name) => throw new NoSuchFieldException(name);
        public Reflect.Field GetDeclaredField(string name) => throw new NoSuchFieldException(name);
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes) => throw new NoSuchMethodException(name);
    }
}

namespace Java.Lang.Reflect
{
    public class Field : Java.Lang.Object
    {
        public bool Accessible { get; set; }
        public int GetInt(Java.Lang.Object obj) => 0;
        public void SetInt(Java.Lang.Object obj, int value) { }
    }

    public class Method : Java.Lang.Object
    {
        public Java.Lang.Object Invoke(Java.Lang.Object obj, params object[] args) => null;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = System.IO.Path.GetFullPath(path); }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }

        public string Path { get; }
        public string AbsolutePath => Path;
        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        readonly Guid _value;
        UUID(Guid value) { _value = value; }
        public static UUID RandomUUID() => new UUID(Guid.NewGuid());
        public override string ToString() => _value.ToString();
    }
}

namespace Org.Json
{
    /// <summary>Only named by a using directive of the app.</summary>
    internal class JSONObject { }
}
