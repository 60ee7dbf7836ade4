/*
 * Exposes a read-only Guid identity, and System supplies the Guid type.
 */
using System;

namespace Domain.Core.Common
{
    public interface IUniqueModel
    {
        Guid UniqueId { get; }
    }
}
