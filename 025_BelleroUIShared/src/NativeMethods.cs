namespace Bellero.UI.Shared
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Win32 calls of this assembly.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The input locale of the given thread (0: the calling thread); its low word is the language id.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetKeyboardLayout(uint idThread);
    }
}
