/*
 * Intercepts every call on a service interface, finds the implementation's matching public method
 * by name and parameter types, and invokes it on the wrapped service. On the dispatcher thread,
 * methods returning Task or Task<T> run on the thread pool behind the one-slot
 * ServiceClientFactory.Semaphore and stay registered with the TaskMonitor while running.
 * IAsyncEnumerable results are passed to AsyncEnumerableWrapper. All other calls, and every call
 * from another thread, run directly on the calling thread.
 */
using System.Linq;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Bellero.Core
{
    /// <summary>
    /// A DispatchProxy (RealProxy is gone on .NET): the instance made with the service and task
    /// monitor hands out, through GetTransparentProxy, a generated proxy of the interface T whose
    /// calls come to Invoke.
    /// </summary>
    public class ServiceProxy<T> : DispatchProxy
    {
        private T _service;
        private TaskMonitor _taskMonitor;
        /// <summary>
        /// Runtime type of the wrapped service rather than T, so methods are looked up on the
        /// implementation.
        /// </summary>
        private Type _type;

        /// <summary>
        /// Used by DispatchProxy.Create for the generated proxy; GetTransparentProxy initializes it.
        /// </summary>
        public ServiceProxy()
        {
        }

        public ServiceProxy(T service, TaskMonitor taskMonitor)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            _service = service;
            _taskMonitor = taskMonitor ?? throw new ArgumentNullException(nameof(taskMonitor));
            _type = service.GetType();
        }

        /// <summary>
        /// The proxy implementing T over this instance's service; T must be an interface.
        /// </summary>
        public T GetTransparentProxy()
        {
            // Create builds a new instance through the parameterless constructor, so the fields
            // are copied into it; each call gives a new proxy over the same service and monitor.
            var proxy = Create<T, ServiceProxy<T>>();
            var target = (ServiceProxy<T>)(object)proxy;
            target._service = _service;
            target._taskMonitor = _taskMonitor;
            target._type = _type;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method == null)
            {
                throw new NotSupportedException("Unsupported service api.");
            }

            // A method with no public match on the implementation, such as one implemented only
            // explicitly, ends in NotSupportedException.
            var realMethod = GetRealMethod(method) ?? throw new NotSupportedException("Unsupported service api.");

            // Calls from other threads, and methods returning neither kind of task, skip the
            // semaphore and the monitor entirely.
            if (IsCalledFromDispatcherThread())
            {
                if ((realMethod.ReturnType.IsGenericType && realMethod.ReturnType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IAsyncEnumerable<>)))
                {
                    return WrapToAsyncEnumerable(realMethod, args);
                }
                else if (typeof(Task).IsAssignableFrom(realMethod.ReturnType))
                {
                    return WrapToTaskIfRequired(realMethod, args);
                }
            }

            return realMethod.Invoke(_service, args);
        }

        private MethodInfo GetRealMethod(MethodInfo method)
        {
            var parameters = method.GetParameters();

            MethodInfo fetchedMethod;

            if (parameters.Length == 0)
            {
                // Looked up by name and an empty parameter list, so overloads with parameters do
                // not make the match ambiguous.
                fetchedMethod = _type.GetMethod(method.Name, Type.EmptyTypes);
                if (fetchedMethod != null && fetchedMethod.IsGenericMethod)
                {
                    // The interface call's generic arguments close the implementation's generic
                    // method.
                    fetchedMethod = fetchedMethod.MakeGenericMethod(method.GetGenericArguments());
                }
            }
            else
            {
                // Example: Foo(string, int) gives [string, int]; every public instance Foo is
                // collected, generic ones closed with the call's type arguments or dropped when
                // their arity differs, and the default binder picks the best fit.
                var types = parameters.Select(p => p.ParameterType).ToArray();

                var methods = _type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(m => m.Name == method.Name)
                    .Select(m =>
                    {
                        if (!m.IsGenericMethod)
                        {
                            return m;
                        }

                        var genericTypes = method.GetGenericArguments();
                        if (m.GetGenericArguments().Length == genericTypes.Length)
                        {
                            return m.MakeGenericMethod(genericTypes);
                        }

                        return null;
                    })
                    .Where(m => m != null)
                    .ToArray();

                // SelectMethod yields null when no candidate fits, which Invoke turns into
                // NotSupportedException.
                fetchedMethod = Type.DefaultBinder.SelectMethod(BindingFlags.Instance | BindingFlags.Public, methods, types, null) as MethodInfo;
            }

            return fetchedMethod;
        }

        private static bool IsCalledFromDispatcherThread()
        {
            // Without a WPF Application, Current is null, the comparison is false and every call
            // takes the direct path.
            return Application.Current?.Dispatcher.Thread == System.Threading.Thread.CurrentThread;
        }

        private object WrapToAsyncEnumerable(MethodInfo realMethod, object[] args)
        {
            var realResult = realMethod.Invoke(_service, args);

            // Example: a method returning IAsyncEnumerable<int> makes an
            // AsyncEnumerableWrapper<int> and returns what its GetBoxedEnumerator gives for the
            // real result.
            var genericTypeArgument = realMethod.ReturnType.GetGenericArguments()[0];
            var enumerableWrapper = (IAsyncEnumerableWrapper)Activator.CreateInstance(typeof(AsyncEnumerableWrapper<>).MakeGenericType(genericTypeArgument));

            return enumerableWrapper.GetBoxedEnumerator(realResult);
        }

        /// <summary>
        /// Allow Task and Task&lt;T&gt;.
        /// </summary>
        private object WrapToTaskIfRequired(MethodInfo realMethod, object[] args)
        {
            var returnType = realMethod.ReturnType;

            if (!returnType.IsGenericType)
            {
                // Example: a Task-returning call waits for the shared semaphore, then awaits the
                // service task; with one slot, a second such call starts only after the first
                // finishes.
                var realTask = Task.Run(async () =>
                {
                    try
                    {
                        await ServiceClientFactory.Semaphore.WaitAsync().ConfigureAwait(false);
                        if (realMethod.Invoke(_service, args) is Task task)
                        {
                            await task.ConfigureAwait(false);
                        }
                    }
                    finally
                    {
                        ServiceClientFactory.Semaphore.Release();
                    }
                });

                // The monitored task is realTask itself, so a failed call also makes
                // WaitForAllTasks fault.
                _taskMonitor.AddTask(realTask);

                // The returned continuation rethrows the base exception so callers see the
                // original error rather than an AggregateException, and a cancelled call as a
                // TaskCanceledException.
                return realTask.ContinueWith(t =>
                {
                    _taskMonitor.Remove(realTask);
                    if (t.Exception != null)
                    {
                        throw t.Exception.GetBaseException();
                    }

                    if (t.IsCanceled)
                    {
                        throw new TaskCanceledException(t);
                    }
                });
            }
            else
            {
                // Example: for Task<int>, resultType is int and a TaskCompletionSource<int> is
                // built, whose Task is returned as the Task<int> the interface expects.
                var resultType = returnType.GetGenericArguments()[0];
                var genericTaskType = typeof(TaskCompletionSource<>).MakeGenericType(resultType);
                var completionSource = Activator.CreateInstance(genericTaskType);
                Task task = null;
                task = Task.Run(async () =>
                {
                    Task realTask = null;
                    try
                    {
                        await ServiceClientFactory.Semaphore.WaitAsync().ConfigureAwait(false);
                        // A null returned task makes the await throw NullReferenceException, which
                        // the general catch puts on the completion source.
                        realTask = (Task)realMethod.Invoke(_service, args);
                        await realTask.ConfigureAwait(false);
                        // Result is read by reflection because the task's type is only known at
                        // run time; the parameter type array picks the exact SetResult overload.
                        InvokeMethod(completionSource, "SetResult", new[] { resultType }, GetResult(realTask));
                    }
                    catch (TaskCanceledException)
                    {
                        // Task was canceled.
                    }
                    catch (AggregateException ex)
                    {
                        // SetException has two overloads, so the parameter types choose the one
                        // taking all inner exceptions or the one taking a single exception.
                        InvokeMethod(completionSource, "SetException", new[] { typeof(System.Collections.Generic.IEnumerable<Exception>) }, ex.InnerExceptions);
                    }
                    catch (Exception ex)
                    {
                        InvokeMethod(completionSource, "SetException", new[] { typeof(Exception) }, ex);
                    }
                    finally
                    {
                        ServiceClientFactory.Semaphore.Release();
                    }

                    // A canceled service task is swallowed by the catch above and marked canceled
                    // only here, after the semaphore has been released.
                    if (realTask?.IsCanceled == true)
                    {
                        InvokeMethod(completionSource, "SetCanceled", Array.Empty<Type>(), null);
                    }
                }).ContinueWith(_ =>
                {
                    // Failures go to the completion source, so they appear on the returned task,
                    // not on this monitored continuation.
                    _taskMonitor.Remove(task);
                });

                _taskMonitor.AddTask(task);

                return GetValue(completionSource, "Task");
            }
        }

        private static object GetResult(Task realTask)
        {
            return GetValue(realTask, "Result");
        }

        private static object GetValue(object target, string propertyName)
        {
            // A null target or a missing property throws InvalidOperationException naming both.
            var property = target?.GetType().GetProperty(propertyName);
            if (property == null)
            {
                throw new InvalidOperationException($"Unable to find Property: {propertyName} on {target}");
            }

            return property.GetValue(target);
        }

        private static void InvokeMethod(object target, string methodName, Type[] paramTypes, params object[] args)
        {
            var method = target?.GetType().GetMethod(methodName, paramTypes);
            if (method == null)
            {
                throw new InvalidOperationException($"Unable to find Method: {methodName} on {target}");
            }

            method.Invoke(target, args);
        }
    }
}
