/*
 * Internal async source of the full variable type collection, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.ValidationSystem
{
	internal interface IVariableTypeCache
    {
        Task<IVariableTypeCollection> GetAllVariableTypesAsync(CancellationToken cancellationToken = default);
    }
}
