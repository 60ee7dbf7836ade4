using Domain.Core.Common;

namespace Domain.Core.ConverterManagement
{
    /// <summary>
    /// Converters of one store; handed out by the converter service factory for a store.
    /// </summary>
    public interface IConverterService : IServiceBase
    {
    }
}
