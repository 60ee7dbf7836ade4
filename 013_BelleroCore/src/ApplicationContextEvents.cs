/*
 * Payloads the application context publishes through the event manager. Only the undo/redo notice
 * carries data; the active-store, current-editor and script-state payloads are empty markers, so
 * subscribers react to their type alone.
 */
using Domain.Core.Common;

namespace Bellero.Core
{
    public class UndoRedoStackChangedEventArgs : IEventPayload
    {
        /// <summary>
        /// True when a store's stacks were created or removed; false for ordinary pushes, undos and
        /// redos.
        /// </summary>
        public bool Reset { get; }

        public UndoRedoStackChangedEventArgs(bool reset)
        {
            Reset = reset;
        }
    }

    public class ActiveStoreChangedEventArgs : IEventPayload
    {
        public ActiveStoreChangedEventArgs()
        {
        }
    }

    public class CurrentEditorChangedEventArgs : IEventPayload
    {
        public CurrentEditorChangedEventArgs()
        {
        }
    }

    public class TextScriptProcessingStateChangedEventArgs : IEventPayload
    {
        public TextScriptProcessingStateChangedEventArgs()
        {
        }
    }
}
