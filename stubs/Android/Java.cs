// Stands in for the Android host: the Java types MainActivity and Resource.Designer.cs use (Java.Lang,
// Java.IO), the Xamarin runtime bits (Android.Runtime) and the resource designer's base class.
using System;
using System.Runtime.InteropServices;

namespace Java.Lang
{
    /// <summary>Base of every Java-side object; Handle plays the JNI reference (a weak GC handle here).</summary>
    public class Object
    {
        private IntPtr _handle;

        public IntPtr Handle =>
            _handle != IntPtr.Zero ? _handle : (_handle = GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak)));
    }

    public class UnsatisfiedLinkError : Exception
    {
        public UnsatisfiedLinkError(string message) : base(message) { }
    }

    public static class JavaSystem
    {
        /// <summary>Loads lib{name}.so from where this app's native libraries are found.</summary>
        public static void LoadLibrary(string libname)
        {
            if (!NativeLibrary.TryLoad("lib" + libname + ".so", typeof(JavaSystem).Assembly, null, out _))
                throw new UnsatisfiedLinkError("couldn't find \"lib" + libname + ".so\"");
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(string path) => _path = path;

        public string AbsolutePath => System.IO.Path.GetFullPath(_path);
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) => Exception = exception;

        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for Java exceptions left unhandled in managed code; there is no Java here, so never.</summary>
#pragma warning disable CS0067
        public static event EventHandler<RaiseThrowableEventArgs>? UnhandledExceptionRaiser;
#pragma warning restore CS0067
    }

    public static class JNIEnv
    {
        /// <summary>The JNI environment pointer: there is no Java VM here.</summary>
        public static IntPtr Handle => IntPtr.Zero;
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>Base of the generated Resource class; this app has no resource ids to declare.</summary>
    public class ResourceConstant { }
}
