/*
 * Owns one unmanaged block and frees it once, with FreeHGlobal or FreeCoTaskMem according to the
 * method given, on Dispose or in the finalizer. Zeroing the pointer after freeing makes a second
 * Dispose do nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace JaldeMex.SymbolSharing.Utility
{
    internal sealed class UnmanagedPointer : IDisposable
    {
        private IntPtr m_ptr;
        private AllocMethod m_meth;

        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }

        ~UnmanagedPointer()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                // Any other AllocMethod value frees nothing, but the pointer is still cleared.
                if (m_meth == AllocMethod.HGlobal)
                {
                    Marshal.FreeHGlobal(m_ptr);
                }
                else if (m_meth == AllocMethod.CoTaskMem)
                {
                    Marshal.FreeCoTaskMem(m_ptr);
                }
                m_ptr = IntPtr.Zero;
            }

            if (disposing)
            {
                // After an explicit Dispose the finalizer is skipped, since nothing is left to
                // free.
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            return ptr.m_ptr;
        }
    }
}
