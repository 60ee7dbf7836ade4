/*
 * Checks a file's Authenticode signature with WinVerifyTrust from Wintrust.dll: it builds the
 * file-info and trust-data structures, copies the action GUID and the trust data into unmanaged
 * buffers and calls the API with no window. IsTrusted is true only when that call returns 0.
 */
using System;
using System.Runtime.InteropServices;

namespace JaldeMex.SymbolSharing.Utility
{
    internal static class AuthenticodeTools
    {
        /// <summary>
        /// SetLastError is off; the returned value is itself the status that IsTrusted tests.
        /// </summary>
        [DllImport("Wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern uint WinVerifyTrust
        (
             IntPtr hWnd,
             IntPtr pgActionID,
             IntPtr pWinTrustData
        );


        private static uint WinVerifyTrust(string fileName)
        {
            Guid wintrust_action_generic_verify_v2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result = 0;

            using (WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
              
            using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))),
                AllocMethod.HGlobal))
            using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))),
                AllocMethod.HGlobal))
            {
                WINTRUST_DATA data = new WINTRUST_DATA(fileInfo);
                // The implicit conversion hands over the raw address, while the UnmanagedPointer
                // objects still own the buffers and free them when the using block ends.
                IntPtr pGuid = (IntPtr)guidPtr;
                IntPtr pData = (IntPtr) wvtDataPtr;
                Marshal.StructureToPtr(wintrust_action_generic_verify_v2, pGuid, true);
                Marshal.StructureToPtr(data, pData, true);
                result = WinVerifyTrust(IntPtr.Zero, pGuid, pData);
            }
            return result;
        }

        public static bool IsTrusted(string fileName)
        {
            return WinVerifyTrust(fileName) == 0;
        }

    }
}
