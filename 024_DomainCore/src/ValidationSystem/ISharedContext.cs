using System;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// One use of a shared validation context; Dispose gives the use back.
    /// </summary>
    internal interface ISharedContext : IDisposable
    {
        IValidationContext Current { get; }
    }
}
