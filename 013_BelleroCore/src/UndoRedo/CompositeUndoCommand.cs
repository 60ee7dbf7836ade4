/*
 * Wraps a list of child undo commands so they act as one entry, forwarding each undo or redo to
 * the children's public UndoAsync and RedoAsync. The children's results are ignored, and both
 * directions report true once the loop ends. An exception from a child stops the loop, leaving the
 * earlier children already processed.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Core.UndoRedo
{
    /// <summary>
    /// Groups several steps into one; redo runs the children in list order and undo in reverse order,
    /// waiting for each before starting the next.
    /// </summary>
    public abstract class CompositeUndoCommand : UndoCommand
    {
        private IList<UndoCommand> _undoableCommands;

        protected CompositeUndoCommand(IServiceBase serviceBase, IList<UndoCommand> undoableCommands, UndoableAction actionType) : base(serviceBase, actionType)
        {
            // The list is kept by reference without a null check, and CleanUp later clears this
            // same list.
            _undoableCommands = undoableCommands;
        }

        public IEnumerable<UndoCommand> UndoableCommands
        {
            get { return _undoableCommands; }
        }

        protected override Task<bool> UndoOverrideAsync(CancellationToken cancellationToken = default) => ConcreteUndo(cancellationToken);

        protected override Task<bool> RedoOverrideAsync(CancellationToken cancellationToken = default) => ConcreteRedo(cancellationToken);

        public override void CleanUp()
        {
            // Each child is cleaned before the list is emptied and released. After that,
            // ConcreteUndo and ConcreteRedo would throw because the field is null.
            _undoableCommands?.ForEach(undoableCommand => undoableCommand.CleanUp());
            _undoableCommands?.Clear();
            _undoableCommands = null;
        }

        protected virtual async Task<bool> ConcreteUndo(CancellationToken cancellationToken = default)
        {
            for (var i = _undoableCommands.Count - 1; i >= 0; i--)
            {
                await _undoableCommands[i].UndoAsync(cancellationToken).ConfigureAwait(true);
            }

            return true;
        }

        protected virtual async Task<bool> ConcreteRedo(CancellationToken cancellationToken = default)
        {
            foreach (var command in _undoableCommands)
            {
                await command.RedoAsync(cancellationToken).ConfigureAwait(true);
            }

            return true;
        }
    }

}
