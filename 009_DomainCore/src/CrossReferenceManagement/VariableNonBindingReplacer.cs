/*
 * Replacer for non-binding references held by variables. It supplies the Variable object type and
 * the variable service, and leaves the replace work to the generic base class.
 */
using Domain.Core.Common;
using Domain.Core.VariableManagement;

namespace Domain.Core.CrossReferenceManagement
{
    internal class VariableNonBindingReplacer : NonBindingReplacerBase<Variable>
    {
        public VariableNonBindingReplacer(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory) : base(storeInfo, sourceInfoProviderFactory, serviceFactory)
        { }

        protected override ObjectType ObjectType => ObjectType.Variable;

        protected override IServiceBase GetService()
        {
            return ServiceFactory.GetService<IVariableService>();
        }
    }
}
