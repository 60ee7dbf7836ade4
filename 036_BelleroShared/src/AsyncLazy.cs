using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Bellero.Shared
{
    /// <summary>
    /// Lazy Task, get the result via keyword 'await' of its
    /// </summary>
    public class AsyncLazy<T> : Lazy<Task<T>>
    {
        /// <summary>
        /// for executing a single task once
        /// </summary>
        public AsyncLazy(Func<T> valueFactory) : base(() => Task.Factory.StartNew(valueFactory)) {}

        /// <summary>
        /// for executing a list of task recursively and once. example: waiting for all task to complete
        /// </summary>
        public AsyncLazy(Func<Task<T>> taskFactory) : base(() => Task.Factory.StartNew(taskFactory).Unwrap()) { }

        /// <summary>
        /// Awaiting the instance starts the task on first use; every later await shares that same
        /// task and its result or fault.
        /// </summary>
        public TaskAwaiter<T> GetAwaiter()
        {
            return Value.GetAwaiter();
        }
    }
}
