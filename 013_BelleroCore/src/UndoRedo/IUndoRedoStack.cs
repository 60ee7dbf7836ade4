using System;
using System.Collections.Generic;

namespace Bellero.Core.UndoRedo
{
    /// <summary>
    /// A stack of undo commands, most recent first.
    /// </summary>
    public interface IUndoRedoStack
    {
        IEnumerable<UndoCommand> Items { get; }

        void Push(UndoCommand undoableCommand);

        UndoCommand Pop();

        void RemoveAll(Predicate<UndoCommand> predicate);

        void Clear();
    }
}
