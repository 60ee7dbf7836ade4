/*
 * Supplies metadata and property values for the script sections of one screen. Sections are
 * fetched anew on each call from the section service that the factory returns for that screen and
 * store. Sections are described by id only: names are empty and querying by name is not supported.
 * The properties reported are the id, an operation count and the section index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
namespace Domain.Core.Scripting
{
    internal class ScriptSectionSourceInfoProvider : ISourceInfoProvider
    {
        private readonly StoreInfo _storeInfo;
        private readonly Guid _screenId;
        private readonly IScriptBlockServiceFactory _serviceFactory;

        public ScriptSectionSourceInfoProvider(Guid screenId, StoreInfo storeInfo, IScriptBlockServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            _storeInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            _screenId = screenId;
        }

        public Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(ICollection<Guid> objectIds)
        {
            // The argument is checked before the async part starts, so a null list throws at once
            // instead of inside the returned task.
            if (objectIds == null)
            {
                throw new ArgumentNullException(nameof(objectIds));
            }

            return GetSourceMetadataCoreAsync(objectIds);
        }

        private async Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataCoreAsync(ICollection<Guid> objectIds)
        {
            var searchableObjectIds = objectIds.ToSearchableCollection();

            // ToDictionary throws if two returned sections share a UniqueId.
            return (await GetScriptSectionsAsync().ConfigureAwait(false))
                .Where((section) => searchableObjectIds.Contains(section.UniqueId))
                .Select(CreateMetadata).ToDictionary((m) => m.UniqueId);
        }

        private ObjectMetadata CreateMetadata(IScriptSection section)
        {
            return new ObjectMetadata(ObjectType.ScriptSection,
                null, section.UniqueId
                , string.Empty,
                null,
                _screenId);
        }

        private async Task<IScriptSectionCollection> GetScriptSectionsAsync()
        {
            // The service is requested on every call, and no sections are cached here.
            return await _serviceFactory.GetService(_screenId, _storeInfo).GetSectionsAsync().ConfigureAwait(false);
        }

        private async Task<IList<PropertyInfoCollection>> GetPropertyValuesCoreAsync(ICollection<Guid> objectUniqueIds)
        {
            objectUniqueIds = objectUniqueIds?.ToSearchableCollection();
            // A null id list returns a property collection for every section.
            return (await GetScriptSectionsAsync().ConfigureAwait(false)).Where((section) => objectUniqueIds == null
            || objectUniqueIds.Contains(section.UniqueId)).Select(CreatePropertyCollection).ToList();
        }

        private static PropertyInfoCollection CreatePropertyCollection(IScriptSection model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var operationCount = 0;
            // A section without a trigger reports zero operations. Otherwise Operation blocks
            // count, and so do Logic blocks whose SubType is If or IfElse. Example: a trigger, two
            // operations, an If and a Value block give 3.
            if (model.Trigger != null)
            {
                operationCount = model.Count(x => x.ScriptObjectType == ScriptBlockType.Operation
                   || (x is not null && x.ScriptObjectType == ScriptBlockType.Logic && x.SubType is "If" or "IfElse"));
            }
            var metadata = new ObjectMetadata(ObjectType.ScriptSection, null, model.UniqueId, string.Empty);
            return new PropertyInfoCollection
            {
                new PropertyInfo("UniqueId", model.UniqueId,PrimitiveType.Guid),
                new PropertyInfo("@IgnoreNameValidation", true,PrimitiveType.Boolean),
                new PropertyInfo("@ObjectMetadata", metadata,PrimitiveType.ObjectMetadata),
                new PropertyInfo("OperationCount", operationCount,PrimitiveType.Int32),
                new PropertyInfo("SectionIndex", model.Index,PrimitiveType.Int32)
            };
        }

        public Task<IList<PropertyInfoCollection>> GetPropertyValuesAsync(ICollection<Guid> objectUniqueIds)
        {
            return GetPropertyValuesCoreAsync(objectUniqueIds);
        }

        public Task<IList<PropertyInfoCollection>> GetPropertyValuesByNameAsync(ICollection<string> objectFullNames)
        {
            throw new NotSupportedException("Querying by name not supported.");
        }

        public async Task<int> GetAllCountAsync()
        {
            // Counts sections, not blocks.
            return (await GetScriptSectionsAsync().ConfigureAwait(false)).Count;
        }
    }
}
