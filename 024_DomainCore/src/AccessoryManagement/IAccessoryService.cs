using Domain.Core.Common;

namespace Domain.Core.AccessoryManagement
{
    /// <summary>
    /// Accessories of a project (such as USB bar-code readers).
    /// </summary>
    public interface IAccessoryService : IServiceBase
    {
    }
}
