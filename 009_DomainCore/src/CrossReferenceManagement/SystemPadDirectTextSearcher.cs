/*
 * Searches the system keypad of one object type for a text and streams the matching reference
 * items. SearchAsync passes the search text, the case flag and a one-element sequence built by
 * GetPropertyObject to the base class's SearchInMatchedPropertyObjectsAsync, then relays each
 * result until cancellation is requested. The keypad is fetched from the screen design service
 * lazily, when that sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.ValidationSystem;

namespace Domain.Core.CrossReferenceManagement
{
    internal class SystemPadDirectTextSearcher : NonBindingSearcherBase
    {
        #region fields
        private readonly ObjectType _objectType;
        private readonly IServiceFactory _serviceFactory;
        #endregion

        #region constructors
        public SystemPadDirectTextSearcher(StoreInfo storeInfo,
                                           ISourceInfoProviderFactory sourceInfoProviderFactory,
                                           IAppEnvService appEnvService,
                                           IServiceFactory serviceFactory,
                                           IConditionChecker conditionChecker,
                                           ObjectType objectType)
            :base(storeInfo, sourceInfoProviderFactory, appEnvService, conditionChecker, objectType) 
        {
            // Checked at construction because every search resolves the screen design service
            // through this factory.
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            // The base class also receives objectType; this copy chooses which keypad
            // GetPropertyObject asks for.
            _objectType = objectType;
        }
        #endregion

        #region methods
        public override async IAsyncEnumerable<IReferenceItem> SearchAsync(NonBindingSearchInfo searchInfo, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var list = SearchInMatchedPropertyObjectsAsync(GetPropertyObject(),
                                                   searchInfo.SearchText,
                                                   searchInfo.IsCaseSensitive,
                                                   cancellationToken).ConfigureAwait(false);

            await foreach (var item in list)
            {
                // Stops relaying as soon as cancellation is seen; leaving the loop disposes the
                // inner enumerator.
                if (cancellationToken.IsCancellationRequested)
                    break;
                yield return item;
            }
        }

        private async IAsyncEnumerable<PropertyObject> GetPropertyObject()
        {
            // Yields exactly one object, the keypad returned for _objectType, so the base search
            // scans only that object.
            yield return await _serviceFactory.GetService<IScreenDesignService>()
                                              .GetSystemKeypadAsync(_objectType).ConfigureAwait(false);
        }

        #endregion
    }
}
