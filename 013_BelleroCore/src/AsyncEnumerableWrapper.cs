/*
 * Exposes a boxed async sequence as a typed IAsyncEnumerable<T> that holds the shared
 * ServiceClientFactory semaphore for the whole enumeration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.Core
{
  internal sealed class AsyncEnumerableWrapper<T> : IAsyncEnumerableWrapper
  {
    public object GetBoxedEnumerator(object result) => Enumerate(result);

    private static async IAsyncEnumerable<T> Enumerate(object result)
    {
      // The iterator is lazy, so the wait starts at the first MoveNextAsync. The finally releases
      // the semaphore after the last item, or when the consumer disposes the iterator early.
      await ServiceClientFactory.Semaphore.WaitAsync().ConfigureAwait(false);
      try
      {
        var enumerable = (IAsyncEnumerable<T>) result;
        var enumerator = enumerable.GetAsyncEnumerator();
        await using (enumerator)
        {
          while (await enumerator.MoveNextAsync())
          {
            yield return enumerator.Current;
          }
        }
      }
      finally
      {
        ServiceClientFactory.Semaphore.Release();
      }
    }

  }
}
