using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Checks data that the changed objects share with other objects.
    /// </summary>
    internal interface ICrossDataValidator
    {
        Task<ICollection<ErrorInfo>> ValidateAsync(IEnumerable<ChangeInfo> changes);
    }
}
