using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Checks the number of objects of one type against its limit.
    /// </summary>
    internal interface IObjectCountValidator
    {
        Task<ICollection<ErrorInfo>> ValidateCountAsync(ICollection<Guid> parentIds);
    }
}
