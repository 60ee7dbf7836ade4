/*
 * Asynchronous callback that receives an ICacheEntry<T>; T must be a reference type.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Domain.Core.Common
{
    public delegate Task PostEvictionCallback<in T>(ICacheEntry<T> args) where T : class;
}
