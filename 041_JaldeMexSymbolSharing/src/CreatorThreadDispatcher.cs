using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// The WindowsBase Dispatcher of the thread that created a link or a file watcher, held as an object.
    /// WindowsBase is there only in the WPF program, and a method that touches the Dispatcher type can't be
    /// compiled where it is missing, so only the methods of this class touch it. Links and file watchers then
    /// also run where there is no Dispatcher (their work stays on the calling thread); the Dispatcher paths
    /// run in the WPF program.
    /// </summary>
    internal static class CreatorThreadDispatcher
    {
        /// <summary>
        /// Dispatcher of the calling thread (created if the thread has none), or null where WindowsBase is missing.
        /// </summary>
        internal static object Current()
        {
            try
            {
                return CurrentDispatcher();
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BeginInvoke(object TheDispatcher, Delegate Method)
        {
            ((Dispatcher)TheDispatcher).BeginInvoke(Method);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object Invoke(object TheDispatcher, Delegate Method, object[] Arguments)
        {
            return ((Dispatcher)TheDispatcher).Invoke(Method, Arguments);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static object CurrentDispatcher()
        {
            return Dispatcher.CurrentDispatcher;
        }
    }
}
