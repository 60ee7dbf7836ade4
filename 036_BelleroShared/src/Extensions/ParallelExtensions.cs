/*
 * Runs an asynchronous body for each element with bounded concurrency. The source is split into
 * dynamic partitions, one per allowed worker, and each worker awaits the body for its elements one
 * after another. Body failures are collected rather than stopping the run; once every worker ends,
 * one collected exception is thrown as it is and several are wrapped in an AggregateException.
 * Without options, GetOptimalOptions limits the run to two workers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bellero.Shared.Extensions
{
    public static class ParallelExtensions
    {
        public static Task ParallelForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> body, ParallelOptions? parallelOptions = null)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            if (body == null)
                throw new ArgumentNullException(nameof(body));

            return ParallelForEachCoreAsync(source, body, parallelOptions);
        }

        /// <summary>
        /// Returns a new instance on each call, so callers can change it without affecting others.
        /// </summary>
        public static ParallelOptions GetOptimalOptions()
        {
            return new ParallelOptions { MaxDegreeOfParallelism = 2 };
        }

        public static ParallelOptions GetMaxPerformanceOptions()
        {
            return new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount };
        }

        private static Task ParallelForEachCoreAsync<T>(IEnumerable<T> source, Func<T, Task> body, ParallelOptions? parallelOptions = null)
        {
            if(parallelOptions == null)
                parallelOptions = GetOptimalOptions();

            var exceptions = new ConcurrentBag<Exception>();
            // A token already cancelled throws straight from the call, before any worker is
            // created.
            parallelOptions.CancellationToken.ThrowIfCancellationRequested();
            var maximumConcurrencyLevel = GetEffectiveMaxConcurrencyLevel(parallelOptions.MaxDegreeOfParallelism, parallelOptions.TaskScheduler);

            // After WhenAll, a worker fault is recorded, or, when only cancellation happened, an
            // OperationCanceledException carrying the token; the last continuation throws what was
            // collected, so the returned task fails only there.
            return Task.WhenAll(Partitioner.Create(source).GetPartitions(maximumConcurrencyLevel).Select(partition => Task.Run(
                                            async () =>
                                            {
                                                parallelOptions.CancellationToken.ThrowIfCancellationRequested();

                                                using (partition)
                                                    while (partition.MoveNext())
                                                    {
                                                        parallelOptions.CancellationToken.ThrowIfCancellationRequested();
                                                        // The continuation stores a failed body's
                                                        // task.Exception, an AggregateException, and
                                                        // completes normally, so this await does not throw
                                                        // and the worker moves on to its next element.
                                                        await body(partition.Current)
                                                                .ContinueWith(task => 
                                                                              {
                                                                                  if(task.Exception != null)
                                                                                    exceptions.Add(task.Exception);
                                                                              }).ConfigureAwait(false);
                                                    }
                                            }, parallelOptions.CancellationToken)))
                       .ContinueWith(task => { if(task.Exception != null)
                                                    exceptions.Add(task.Exception);
                                               else if(task.IsCanceled)
                                                    exceptions.Add(new OperationCanceledException(parallelOptions.CancellationToken));})
                       .ContinueWith(_ => { if(exceptions.Count > 0)
                                                throw exceptions.Count == 1
                                                          ? exceptions.First()
                                                          : new AggregateException(exceptions); });
        }

        /// <summary>
        /// A scheduler limit above 0 and below int.MaxValue caps the workers, otherwise the
        /// processor count does; -1 means no limit from options. Example: 2 requested, an unlimited
        /// scheduler and 8 processors give 2; -1 gives 8; a scheduler capped at 4 with 6 requested
        /// gives 4.
        /// </summary>
        private static int GetEffectiveMaxConcurrencyLevel(int maximumConcurrencyLevel, TaskScheduler taskScheduler)
        {
            var tsLevel = taskScheduler.MaximumConcurrencyLevel;
            return tsLevel > 0 && tsLevel < int.MaxValue
                       ? maximumConcurrencyLevel != -1 ?
                          Math.Min(tsLevel, maximumConcurrencyLevel) : tsLevel
                       : maximumConcurrencyLevel != -1 ? Math.Min(Environment.ProcessorCount, maximumConcurrencyLevel)
                          : Environment.ProcessorCount;
        }
    }
}
