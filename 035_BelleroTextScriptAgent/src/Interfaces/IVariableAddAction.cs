using System.Threading.Tasks;
using Domain.Core.Common;

namespace Bellero.UI.Shared.Interfaces
{
    /// <summary>
    /// Adds a variable that the script editor names to the store.
    /// </summary>
    public interface IVariableAddAction
    {
        Task AddVariableAsync(StoreInfo storeInfo, string variableName, string variableType);
    }
}
