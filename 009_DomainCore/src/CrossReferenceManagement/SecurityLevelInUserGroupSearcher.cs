/*
 * Finds user groups whose security level satisfies the search's comparison and streams a reference
 * item for each match. On each search, the groups come from the user management service, which is
 * resolved through the injected service factory. Each group's level is compared with the search
 * value, and each match becomes an item that points at that group's Level property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Domain.Core.Common;
using Domain.Core.UserManagement;
using Domain.Core.ValidationSystem;


namespace Domain.Core.CrossReferenceManagement
{
    class SecurityLevelInUserGroupSearcher : NonBindingSearcherBase
    {

        private readonly IServiceFactory _serviceFactory;
        public SecurityLevelInUserGroupSearcher(StoreInfo storeInfo,
            ISourceInfoProviderFactory sourceInfoProviderFactory, IAppEnvService appEnvService, IServiceFactory serviceFactory, IConditionChecker conditionChecker)
            : base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.UserGroup)
        {
            _serviceFactory = serviceFactory;

        }



        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo,
           [EnumeratorCancellationAttribute] CancellationToken cancellationToken = default)
        {
            // Both filter arguments are null, and the token goes to the service as well as being
            // checked for each group below.
            await foreach (var item in _serviceFactory.GetService<IUserManagementService>().GetByFilterAsync<UserGroup>(null, null, cancellationToken).ConfigureAwait(false))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                if (!OperatorExtension.Operator(searchInfo.SecurityLevelData.Operator, item.Level,
                    searchInfo.SecurityLevelData.Value))
                    continue;
                // TargetPath joins the group name with ".Level", so a group named Operators gives
                // "Operators.Level"; SourcePath holds the level as text.
                yield return new NonBindingReferenceItem()
                {
                    TargetPath = $"{item.Name}.Level",
                    TargetType = nameof(UserGroup),
                    SourcePath = item.Level.ToString(),
                    TargetId = item.UniqueId,
                    TargetPropertyName = nameof(UserGroup.Level)
                };
            }
        }



    }
}
