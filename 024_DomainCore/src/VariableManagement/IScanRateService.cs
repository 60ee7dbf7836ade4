using Domain.Core.Common;

namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Scan rates of a project.
    /// </summary>
    public interface IScanRateService : IServiceBase, IPagedDataProviderService
    {
    }
}
