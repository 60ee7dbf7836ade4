/*
 * Finds security-level properties on the current target whose value satisfies the search's
 * comparison, and streams a reference item for each visible match. The target service supplies the
 * current target, and the source info provider for targets supplies that target's property values.
 * A helper supplies the property names allowed for searching under BelleRoDataPath. Each property
 * that holds an int, is in that list and passes the comparison is then checked with
 * IsPropertyHidden, and only properties that are not hidden are yielded.
 */
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using Domain.Core.TargetManagement;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CrossReferenceManagement
{
    class TargetSecurityLevelSearcher : NonBindingSearcherBase
    {
        private readonly ISourceInfoProviderFactory _sourceInfoProviderFactory;
        private readonly StoreInfo _storeInfo;
        private readonly IServiceFactory _serviceFactory;



        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var target = await _serviceFactory.GetService<ITargetService>().GetCurrentTargetAsync().ConfigureAwait(false);
            var sourceInfoProvider = _sourceInfoProviderFactory.GetSourceInfoProvider(ObjectType.Target, _storeInfo);
            var supportedPropertyList= NonBindingSearchHelper.GetPropertiesToSearch(BelleRoDataPath,nameof(ObjectType.Target));
            // Only one id is requested, so only the first result set is read; First throws if the
            // provider returns no sets.
            var propertyValues = (await sourceInfoProvider.GetPropertyValuesAsync(new[] { target.UniqueId }).ConfigureAwait(false)).First();
            var sourceInfo = new ObjectInfo(ObjectType.Target, target.UniqueId);
            foreach (var item in propertyValues)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Properties whose value is not a boxed int, null ones included, are skipped, so
                // only integer levels are compared.
                if (!(item.Value is int sourceSecurityLevel))
                {
                    continue;
                }
                // A property must be in the bellero supported list and pass the comparison. The
                // source level is the left operand and the search value the right one, so with
                // "greater than" and value 2, a level of 3 matches.
                if (!supportedPropertyList.Contains(item.PropertyFullName) || !OperatorExtension.Operator(searchInfo.SecurityLevelData.Operator, sourceSecurityLevel, searchInfo.SecurityLevelData.Value)) continue;

                // The hidden check runs once for each matching property, one at a time, against
                // the same ObjectInfo built for the target.
                var isHidden = await IsPropertyHidden(sourceInfo, item.PropertyFullName).ConfigureAwait(false);

                if (!isHidden)
                {
                    yield return new NonBindingReferenceItem
                    {
                        TargetPath = item.PropertyFullName,
                        TargetType = ObjectType.Target.ToString(),
                        SourcePath = item.Value.ToString(),
                        TargetId = target.UniqueId,
                        TargetPropertyName = item.PropertyFullName
                    };
                }
            }
        }

        /// <summary>
        /// The provider factory, store info and service factory are kept because SearchAsync
        /// resolves the target and its provider anew on each call.
        /// </summary>
        public TargetSecurityLevelSearcher(StoreInfo storeInfo, ISourceInfoProviderFactory sourceInfoProviderFactory,
            IServiceFactory serviceFactory, IAppEnvService appEnvService, IConditionChecker conditionChecker)
            : base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, ObjectType.Target)

        {
            _sourceInfoProviderFactory = sourceInfoProviderFactory;
            _storeInfo = storeInfo;
            _serviceFactory = serviceFactory;


        }
    }
}
