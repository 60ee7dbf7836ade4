using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace InteropHelper
{
    /// <summary>
    /// Calls a method of an object reached through IDispatch, such as a script function the editor page hands to the
    /// "dotnet" host object as its callback.
    /// </summary>
    public static class InvokeMemberHelper
    {
        private const int DispIdValue = 0;
        private const int DispIdUnknown = -1;
        private const int LocaleUserDefault = 0x0400;
        private const ushort DispatchMethod = 1;
        // A VARIANT is 16 bytes in a 32-bit process, 24 in a 64-bit one.
        private static readonly int VariantSize = IntPtr.Size == 8 ? 24 : 16;

        /// <summary>
        /// Calls the method of the given name on the target, or its default member (DISPID 0: the function itself for
        /// a script function) when the name is null, with the arguments in their order; returns the method's result.
        /// A COM object is called through its IDispatch, any other object through its type's members.
        /// </summary>
        public static object InvokeDispMethod(object target, string methodName, object[] args)
        {
            if (target is null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            args ??= Array.Empty<object>();
            if (Marshal.IsComObject(target) && OperatingSystem.IsWindows())
            {
                return InvokeDispatch((IDispatch)target, methodName, args);
            }

            return target.GetType().InvokeMember(methodName ?? string.Empty, BindingFlags.InvokeMethod, null, target, args, CultureInfo.InvariantCulture);
        }

        private static object InvokeDispatch(IDispatch dispatch, string methodName, object[] args)
        {
            var dispId = DispIdValue;
            if (methodName != null)
            {
                var iidNull = Guid.Empty;
                var dispIds = new int[1];
                Marshal.ThrowExceptionForHR(dispatch.GetIDsOfNames(ref iidNull, new[] { methodName }, 1, LocaleUserDefault, dispIds));
                dispId = dispIds[0];
                if (dispId == DispIdUnknown)
                {
                    throw new MissingMethodException(methodName);
                }
            }

            // IDispatch takes the arguments last to first.
            var variants = Marshal.AllocCoTaskMem(VariantSize * Math.Max(args.Length, 1));
            try
            {
                for (var i = 0; i < args.Length; i++)
                {
                    Marshal.GetNativeVariantForObject(args[args.Length - 1 - i], variants + (i * VariantSize));
                }

                var parameters = new DISPPARAMS { rgvarg = variants, cArgs = args.Length };
                var iid = Guid.Empty;
                var result = Marshal.AllocCoTaskMem(VariantSize);
                try
                {
                    VariantInit(result);
                    Marshal.ThrowExceptionForHR(dispatch.Invoke(dispId, ref iid, LocaleUserDefault, DispatchMethod, ref parameters, result, IntPtr.Zero, IntPtr.Zero));
                    return Marshal.GetObjectForNativeVariant(result);
                }
                finally
                {
                    VariantClear(result);
                    Marshal.FreeCoTaskMem(result);
                }
            }
            finally
            {
                for (var i = 0; i < args.Length; i++)
                {
                    VariantClear(variants + (i * VariantSize));
                }

                Marshal.FreeCoTaskMem(variants);
            }
        }

        [DllImport("oleaut32.dll")]
        private static extern void VariantInit(IntPtr variant);

        [DllImport("oleaut32.dll")]
        private static extern int VariantClear(IntPtr variant);

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPPARAMS
        {
            public IntPtr rgvarg;
            public IntPtr rgdispidNamedArgs;
            public int cArgs;
            public int cNamedArgs;
        }

        [ComImport]
        [Guid("00020400-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDispatch
        {
            [PreserveSig]
            int GetTypeInfoCount(out uint count);

            [PreserveSig]
            int GetTypeInfo(uint index, int lcid, out IntPtr typeInfo);

            [PreserveSig]
            int GetIDsOfNames(ref Guid riid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] names, int count, int lcid, [Out] int[] dispIds);

            [PreserveSig]
            int Invoke(int dispIdMember, ref Guid riid, int lcid, ushort flags, ref DISPPARAMS dispParams, IntPtr result, IntPtr exceptionInfo, IntPtr argumentError);
        }
    }
}
