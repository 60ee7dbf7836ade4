/*
 * Event data that carries one string message, set at construction and read-only after that.
 */
using System;

namespace Bellero.TextScriptAgent.Control
{
    public class EditorEventArgs : EventArgs
    {
        public EditorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
