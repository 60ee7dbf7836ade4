/*
 * Wraps a TaskCompletionSource behind a non-generic base so that items with different result types
 * can share one collection. A receiver asks an item for its result type, deserializes to that type
 * and calls SetResult, which completes the task returned by GetResultAsync.
 */
using System;
using System.Threading.Tasks;

namespace Bellero.TextScriptAgent.Control
{
    internal class InvokeWorkItem<T> : InvokeWorkItem where T : class
    {
        private readonly TaskCompletionSource<T> _taskCompletionSource;

        public InvokeWorkItem()
        {
            _taskCompletionSource = new TaskCompletionSource<T>();
        }

        public Task<T> GetResultAsync()
        {
            return _taskCompletionSource.Task;
        }

        public override void SetResult(object item)
        {
            _taskCompletionSource.SetResult((T)item);
        }

        public override Type GetInvokeWorkItemType()
        {
            return typeof(T);
        }
    }

    internal abstract class InvokeWorkItem
    {
        public abstract Type GetInvokeWorkItemType();

        public abstract void SetResult(object item);
    }
}
