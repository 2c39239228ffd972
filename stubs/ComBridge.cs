// The managed side of the COM bridge of the DirectShow stand-in: it registers the factory that
// libole32.so (stubs/ole32.c) calls from CoCreateInstance, and gives managed objects out
// through the native identity wrapper, so that the player holds real COM objects.
using System;
using System.Runtime.InteropServices;

namespace DirectShow
{
    internal static class ComBridge
    {
        const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-c000-000000000046");

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int Factory(ref Guid clsid, out IntPtr unknown);

        // kept here so that the native side may call it for the life of the program
        static readonly Factory factory = Create;

        [DllImport("ole32.dll")]
        static extern void SetFactory(Factory factory);

        [DllImport("ole32.dll")]
        static extern IntPtr WrapObject(IntPtr inner, ref Guid iid);

        internal static void Register()
        {
            SetFactory(factory);
        }

        static int Create(ref Guid clsid, out IntPtr unknown)
        {
            unknown = clsid == Clsid.DvdGraphBuilder ? Wrap<object>(new DvdNavigator()) : IntPtr.Zero;
            return unknown == IntPtr.Zero ? REGDB_E_CLASSNOTREG : 0;
        }

        /// <summary>A new wrapper around the object, handed out as the interface T.</summary>
        internal static IntPtr Wrap<T>(object o)
        {
            Guid iid = typeof(T) == typeof(object) ? IID_IUnknown : typeof(T).GUID;
            return WrapObject(Marshal.GetIUnknownForObject(o), ref iid);
        }

        /// <summary>The COM object (RCW) of a new wrapper around the object.</summary>
        internal static T ComObject<T>(object o)
        {
            IntPtr p = Wrap<T>(o);
            T rcw = (T)Marshal.GetObjectForIUnknown(p);
            Marshal.Release(p);
            return rcw;
        }
    }
}
