/*
 * Reports whether eviction is in controlled mode, and pauses eviction, returning an
 * IAsyncDisposable handle.
 */
using System;

namespace Domain.Core.Common;

public interface IInMemoryCacheStateManager
{
    bool IsControlledEvictionMode { get; }
    IAsyncDisposable PauseEvictionAsync();
}
