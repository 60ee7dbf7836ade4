/*
 * Lays out the file-info structure WinVerifyTrust reads: its size, the file path marshalled as a
 * platform string, an optional file handle and an optional subject GUID. The constructor copies a
 * non-empty subject GUID into an HGlobal block and leaves the pointer zero otherwise, and Dispose
 * frees that block only when one was made.
 */
using System;
using System.Runtime.InteropServices;

namespace JaldeMex.SymbolSharing.Utility
{
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public UInt32 cbStruct;  /* required */
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;
        public IntPtr hFile;/* optional */
        /* struct cannot be used since advapi32 not linked */
        /* pass null if not defined */
        public IntPtr pgKnownSubject;/* optional */


        // various memory allocations or unmanage thing
        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;
            // Guid.Empty, which AuthenticodeTools passes, leaves pgKnownSubject zero, so nothing
            // is allocated.
            if (subject != Guid.Empty)
            {
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            hFile = IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(pgKnownSubject);
            }
        }
    }
}
