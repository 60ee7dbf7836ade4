/*
 * Exposes a screen's script blocks to generic object queries: metadata by id, property collections
 * and a total count. Every query gets a fresh script service for the screen from the factory and
 * loads its sections before reading them. Property collections wrap each block and add derived
 * values such as type, root flag, screen id and section index. Properties that hold the id of
 * another block are returned as that block. Querying by name is not supported and throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.Scripting
{
    public class ScriptBlockSourceInfoProvider : ISourceInfoProvider
    {
        private readonly StoreInfo _storeInfo;
        private readonly Guid _screenId;
        private readonly IScriptBlockServiceFactory _serviceFactory;

        public ScriptBlockSourceInfoProvider(Guid screenId, StoreInfo storeInfo, IScriptBlockServiceFactory serviceFactory)
        {
            _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
            _storeInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            _screenId = screenId;
        }

        public Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataAsync(ICollection<Guid> objectIds)
        {
            if (objectIds == null)
            {
                throw new ArgumentNullException(nameof(objectIds));
            }

            return GetSourceMetadataCoreAsync(objectIds);
        }

        private async Task<IDictionary<Guid, ObjectMetadata>> GetSourceMetadataCoreAsync(ICollection<Guid> objectIds)
        {
            var sections = await GetScriptSectionsAsync().ConfigureAwait(false);
            // Ids that resolve to no block are dropped from the result. The ids must be distinct,
            // because ToDictionary throws on a repeated key.
            return objectIds
                .Select(sections.TryGetObject)
                .Where(block => block != null)
                .Select(CreateMetadata)
                .ToDictionary(m => m.UniqueId);
        }

        public Task<IList<PropertyInfoCollection>> GetPropertyValuesAsync(ICollection<Guid> objectUniqueIds)
        {
            return GetPropertyValuesCoreAsync(objectUniqueIds);
        }

        public Task<IList<PropertyInfoCollection>> GetPropertyValuesByNameAsync(ICollection<string> objectFullNames)
        {
            throw new NotSupportedException("Querying by name not supported.");
        }

        private async Task<IList<PropertyInfoCollection>> GetPropertyValuesCoreAsync(ICollection<Guid> objectUniqueIds)
        {
            var sections = await GetScriptSectionsAsync().ConfigureAwait(false);

            // A null id list returns every block in the sections. Otherwise each id is looked up
            // and unknown ids are skipped, so the result can be shorter than the input.
            return (objectUniqueIds == null
                    ? sections.EnumerateBlocks()
                    : objectUniqueIds.Select(sections.TryGetObject))
                .Where(block => block != null)
                .Select(block => CreatePropertyCollection(block, sections, _screenId))
                .ToList();
        }

        public async Task<int> GetAllCountAsync()
        {
            var sections = await GetScriptSectionsAsync().ConfigureAwait(false);
            // Adds up the Count of each section, so an empty set of sections gives 0.
            return sections.Sum(section => section.Count);
        }

        private async Task<IScriptSectionCollection> GetScriptSectionsAsync()
        {
            // A new service is requested on every call, so each query reads the sections as that
            // service currently provides them.
            var service = _serviceFactory.GetService(_screenId, _storeInfo);
            return await service.GetSectionsAsync().ConfigureAwait(false);
        }

        private ObjectMetadata CreateMetadata(ScriptBlock block)
        {
            return new ObjectMetadata(ObjectType.Block,
                block.SubType,
                block.UniqueId,
                block.GetDisplayName(),
                parentIds: null,
                screenId: _screenId);
        }

        /// <summary>
        /// Public and static, so callers holding a block and its sections can build the same
        /// wrapper without going through this provider.
        /// </summary>
        public static PropertyInfoCollection CreatePropertyCollection(ScriptBlock block, IScriptSectionCollection sections, Guid screenId)
        {
            return new ScriptBlockPropertyInfoCollectionWrapper(block, sections, screenId);
        }

        private sealed class ScriptBlockPropertyInfoCollectionWrapper : PropertyInfoCollectionWrapper
        {
            private readonly IScriptSectionCollection _sections;

            public ScriptBlockPropertyInfoCollectionWrapper(ScriptBlock block, IScriptSectionCollection sections, Guid screenId) : base(block, screenId)
            {
                // The sections are kept so that block references in property values can be
                // resolved later, in TransformValue.
                _sections = sections ?? throw new ArgumentNullException(nameof(sections));

                // These values are set after the base constructor and are taken straight from the
                // block. SectionIndex comes from the block's parent section.
                SetValue("Type", block.ScriptObjectType.ToString());
                SetValue("SubType", block.ScriptTypeName);
                SetValue("@IgnoreNameValidation", true);
                SetValue("IsConnectedToTriggerWithOperation", block.IsConnectedToTriggerWithOperation);
                SetValue("IsRootBlock", block.IsRootBlock);
                SetValue("ScreenId", screenId);
                SetValue("SectionIndex", block.GetParentSection().Index);
            }

            protected override ObjectMetadata CreateMetadata(PropertyObject propertyObject)
            {
                var block = (ScriptBlock)propertyObject;
                return new ObjectMetadata(ObjectType.Block,
                    block.SubType,
                    block.UniqueId,
                    block.GetDisplayName(),
                    parentIds: null,
                    screenId: ScreenId);
            }

            protected override object TransformValue(IProperty property, object value)
            {
                // These three property types store another block's id. The id is replaced by the
                // block object itself; every other type goes through the base transform.
                if (property.Type == "ScriptBlock" || property.Type == "AttachedActionScriptBlock" || property.Type == "AttachedScriptBlock")
                {
                    return GetConnectedBlock(value);
                }

                return base.TransformValue(property, value);
            }

            private ScriptBlock GetConnectedBlock(object value)
            {
                // A value that is not a Guid gives null, and a Guid is resolved only through the
                // sections held by this wrapper.
                if (value is Guid uniqueId)
                {
                    return _sections.TryGetObject(uniqueId);
                }

                return null;
            }
        }
    }
}
