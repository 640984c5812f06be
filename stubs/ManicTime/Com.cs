// Stand-in for ManicTime's COM helpers: active objects and member access by reflection.
using System.Dynamic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Finkit.ManicTime.Common.Win32.COM
{
    public static class MarshalEx
    {
        private const int MK_E_UNAVAILABLE = unchecked((int)0x800401E3);

        /// <summary>The running instance of a COM application; throws the COMException of Windows when it is not running.</summary>
        public static object GetActiveObject(string progId)
        {
            if (!OperatingSystem.IsWindows())
                throw new COMException("Operation unavailable (" + progId + " is not running)", MK_E_UNAVAILABLE);
            Marshal.ThrowExceptionForHR(CLSIDFromProgID(progId, out var clsid));
            Marshal.ThrowExceptionForHR(GetActiveObject(ref clsid, IntPtr.Zero, out var instance));
            return instance;
        }

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int CLSIDFromProgID(string progId, out Guid clsid);

        [DllImport("oleaut32.dll")]
        private static extern int GetActiveObject(ref Guid clsid, IntPtr reserved, [MarshalAs(UnmanagedType.IUnknown)] out object instance);
    }

    /// <summary>Gives member access to an object by reflection (IDispatch on COM objects).</summary>
    public class ReflectionDynamicWrapper : DynamicObject
    {
        private readonly object _instance;

        public ReflectionDynamicWrapper(object instance)
        {
            _instance = instance;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = _instance.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty, null, _instance, null);
            return true;
        }
    }

    public static class ReflectionDynamicWrapperExtension
    {
        public static dynamic AsDynamic(this object instance) => new ReflectionDynamicWrapper(instance);
    }
}
