/*
 * Common shape of a shared entry: its content, identity and last-modified time.
 */
using System;

namespace MELSALIO.Swf.GenericDataSharing
{
    public interface IEntityData<T>
    {
        T SharedContent { get; }
        Id UniqIdentification { get; }
        DateTime LastModification { get; }

    }
}
