using Bellero.Core;
using Bellero.Shared.Extensions;
using Bellero.TextScriptAgent.MessageHandlers;
using Domain.Core.Common;
using Domain.Core.Scripting;
using Domain.Core.TextScripting;
using Domain.Core.ValidationSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Bellero.TextScriptAgent.Common
{
    /// <summary>
    /// Validates the text scripts and blocks of screens against one shared validation context per
    /// store, so each call reuses a single cache across all screens.
    /// </summary>
    internal class ScriptValidationHelper
    {
        private readonly IServiceClientFactory _serviceClientFactory;
        private readonly IValidationServiceFactory _validationServiceFactory;
        private readonly IValidationContextFactory _validationContextFactory;
        private readonly ICommunicationManager _communicationManager;

        public ScriptValidationHelper(
            IServiceClientFactory serviceClientFactory,
            IValidationServiceFactory validationServiceFactory,
            IValidationContextFactory validationContextFactory,
            ICommunicationManager communicationManager)
        {
            _serviceClientFactory = serviceClientFactory;
            _validationServiceFactory = validationServiceFactory;
            _validationContextFactory = validationContextFactory;
            _communicationManager = communicationManager;
        }

        internal async Task ValidateAllScreenBlocksAsync(IList<ScriptMessageManager.ScriptInfo> scriptInfos, StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            // The shared context lives only for this block; everything that reads its cache must
            // finish before the using ends, which is why the loop is awaited inside it.
            using (var sharedContext = _validationContextFactory.CreateShared(storeInfo))
            {
                InitializeCache(sharedContext.Current);

                var validationService = _validationServiceFactory.CreateValidationService(storeInfo);

                // Screens are validated one after another, not in parallel, so they all share one
                // cache and one validation service in order.
                foreach (var screenId in scriptInfos.Select(s => s.UniqueId))
                {
                    var scriptService = _serviceClientFactory.GetInstance<IScriptService>(storeInfo, screenId);

                    var sections = await scriptService.GetSectionsAsync(cancellationToken).ConfigureAwait(false);

                    var changes = new ChangeInfoCollection(storeInfo, screenId);
                    foreach (var section in sections)
                    {
                        // Every block of a section is reported as created, then the section
                        // itself, so validation sees each block before its section.
                        section.ForEach(x => changes.Add(ChangeType.Add, new ChangeInfo(x.Type, x.SubType, x.UniqueId, x.GetDisplayName(), screenId)));
                        changes.Add(ChangeType.Add, new ChangeInfo(ObjectType.ScriptSection, null, section.UniqueId, string.Empty, screenId));
                    }

                    // A screen with no sections gives no changes, and the service is not called
                    // for it.
                    if (changes.Any())
                    {
                        await validationService.ValidateAsync(changes).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Only asks for these object types to be cached; the listed types are fixed here.
        /// </summary>
        private static void InitializeCache(IValidationContext validationContext)
        {
            // should not cover ConfigurationProperty and BusinessDataTags
#if UNRESOLVED_API
            // Object types that this project's ObjectType and source info providers don't have.
            validationContext.Cache.RequestToCache(ObjectType.DeviceType);
            validationContext.Cache.RequestToCache(ObjectType.PLCSystem);
#endif
            validationContext.Cache.RequestToCache(ObjectType.AlarmGroup);
            validationContext.Cache.RequestToCache(ObjectType.Alarm);
#if UNRESOLVED_API
            validationContext.Cache.RequestToCache(ObjectType.ProcessValue);
            validationContext.Cache.RequestToCache(ObjectType.OpcUaAlarm);
            validationContext.Cache.RequestToCache(ObjectType.OpcUaAlarmGroup);
            validationContext.Cache.RequestToCache(ObjectType.OpcUaProcessValue);
            validationContext.Cache.RequestToCache(ObjectType.OpcDaAlarm);
            validationContext.Cache.RequestToCache(ObjectType.OpcDaAlarmGroup);
            validationContext.Cache.RequestToCache(ObjectType.OpcDaProcessValue);
#endif
        }

        internal async Task ValidateAllTextScriptsAsync(IList<ScriptMessageManager.ScriptInfo> scriptInfos, StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            // The tasks are awaited inside the using, so the context is disposed only when they
            // finish.
            using (_validationContextFactory.CreateShared(storeInfo))
            {
                await Task.WhenAll(scriptInfos.Select(s => ValidateScreenAsync(s.UniqueId, null, storeInfo, cancellationToken))).ConfigureAwait(false);
            }
        }

        internal async Task ValidateSectionsAsync(SectionIndices sectionIndices, StoreInfo storeInfo, CancellationToken cancellationToken = default)
        {
            using (_validationContextFactory.CreateShared(storeInfo))
            {
                await Task.WhenAll(sectionIndices.Select(s => ValidateScreenAsync(s.screenId, s.sectionIndices, storeInfo, cancellationToken))).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends one screen's script to its editor view for validation and waits for the reply.
        /// </summary>
        internal async Task ValidateScreenAsync(Guid screenId, ICollection<int> indices, StoreInfo storeInfo, CancellationToken cancellationToken)
        {
            var scriptService = _serviceClientFactory.GetInstance<IScriptService>(storeInfo, screenId);

            // A null or empty index list sends null, which serializes all sections; a non-empty
            // one limits it to those indices.
            var scriptSectionAdditionalData = new ScriptSectionAdditionalData { SectionsToInclude = indices?.Any() == true ? indices : null };

            var sectionCollectionRequest = await scriptService.GetSerializeAsStringAsync(scriptSectionAdditionalData).ConfigureAwait(false);

            var textScriptMessage = new TextScriptMessage
            {
                MessageType = "Validate",
                Id = Guid.NewGuid(),
                Context = new Context { StoreInfo = storeInfo, ScreenId = screenId },
                Payload = sectionCollectionRequest
            };

            await _communicationManager.InvokeAsync<SaveDataInfo>(textScriptMessage).ConfigureAwait(false);
        }
    }
}
