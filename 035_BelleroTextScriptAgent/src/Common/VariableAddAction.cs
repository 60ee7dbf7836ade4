using System;
using System.Threading.Tasks;
using Bellero.Core;
using Bellero.Core.Annotations;
using Bellero.Shared;
using Bellero.UI.Shared.Interfaces;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.VariableManagement;

namespace Bellero.TextScriptAgent.Common
{
    /// <summary>
    /// Adds the variable that the editor page asks for (VariableCreation, not local) to the store: a variable of the
    /// given name and data type at the top of the variable tree, through the store's variable service.
    /// </summary>
    public class VariableAddAction : IVariableAddAction
    {
        private readonly IServiceClientFactory _serviceClientFactory;

        public VariableAddAction([NotNull] IServiceClientFactory serviceClientFactory)
        {
            _serviceClientFactory = serviceClientFactory ?? throw Exceptions.ArgumentNull(nameof(serviceClientFactory));
        }

        public async Task AddVariableAsync([NotNull] StoreInfo storeInfo, string variableName, string variableType)
        {
            if (storeInfo == null)
            {
                throw Exceptions.ArgumentNull(nameof(storeInfo));
            }

            var variable = _serviceClientFactory.GetInstance<IPropertyObjectFactory>()
                .CreatePropertyObject<Variable>(ObjectType.Variable, null, variableName);
            variable.DataType = variableType;
            await _serviceClientFactory.GetInstance<IVariableService>(storeInfo).AddAsync(variable).ConfigureAwait(false);
        }
    }
}
