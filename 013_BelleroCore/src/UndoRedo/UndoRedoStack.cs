/*
 * Bounded undo or redo history kept newest-first in an observable list. Every change runs on the
 * WPF application dispatcher, so bound UI sees it on its own thread. Push inserts at index 0 and
 * Pop takes index 0, which makes the list a stack. Once it holds StackItemsLimit commands, a push
 * drops the oldest command from the end and calls its CleanUp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Action = System.Action;

namespace Bellero.Core.UndoRedo
{
    
    public class UndoRedoStack : BindableBase, IUndoRedoStack
    {
        private readonly IList<UndoCommand> _items;
        private static readonly int StackItemsLimit = 200;

        public UndoRedoStack()
        {
            _items = new System.Collections.ObjectModel.ObservableCollection<UndoCommand>();
        }
        
        public IEnumerable<UndoCommand> Items => _items;

        public void Push(UndoCommand undoableCommand)
        {
            // Dispatcher.Invoke waits for the work, so the push is done when Push returns. It
            // needs Application.Current to be non-null.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Example: with 200 commands, the one at index 199 is removed and cleaned up, and
                // the new command goes to index 0, so the count stays at 200.
                if (_items.Count > 0 && _items.Count == StackItemsLimit)
                {
                    var lastIndex = _items.Count - 1;

                    var itemToBeRemoved = _items[lastIndex];

                    _items.RemoveAt(lastIndex);

                    itemToBeRemoved.CleanUp();
                }

                _items.Insert(0, undoableCommand);

            }), DispatcherPriority.Render);
        }
        
        public UndoCommand Pop()
        {
            return Application.Current.Dispatcher.Invoke(new Func<UndoCommand>(() =>
            {
                // On an empty stack this returns null. A popped command is handed to the caller
                // without CleanUp, unlike an evicted or removed one.
                if (_items.Count == 0)
                    return null;

                var item = _items[0];
                _items.RemoveAt(0);
                return item;
            }), DispatcherPriority.Render);
        }

        public void RemoveAll(Predicate<UndoCommand> predicate)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Matches are copied to a list first, so removing them doesn't change the
                // collection being enumerated.
                var itemList = Items.Where(item => predicate(item)).ToList();

                itemList.ForEach(itemToBeRemoved =>
                {
                    itemToBeRemoved.CleanUp();
                    _items.Remove(itemToBeRemoved);
                });

            }), DispatcherPriority.Render);
        }

        public void Clear()
        {
            RemoveAll(_ => true);
        }
    }
}
