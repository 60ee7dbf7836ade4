/*
 * Holds the shared state of one project migration: the working directory, service access, the
 * store built from the current project id, the binding cache, the after-load context and the
 * bindings collected along the way. Bindings arrive either as finished entities or as intermediate
 * bindings. GetValidBindings converts the intermediates, grouped by screen, with one
 * LegacyBindingParser per screen, then turns every entity that has binding text into a Binding.
 * Text script rename info and sections to regenerate are gathered per screen and read back as
 * aggregate objects. Bindings, rename info and sections are held in concurrent collections.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    internal class MigrationContext
    {
        public string ProjectWorkingDirectory { get; }

        public MigrationBindingCache Cache { get; }

        public IServiceDependencies ServiceDependencies { get; }

        public StoreInfo StoreInfo { get; }

        /// <summary>
        /// Set to -1 in the constructor; callers can change it.
        /// </summary>
        public long DefaultLanguageTableId { get; set; }

        public LegacyMigrationContext AfterLoadContext { get; }

        private readonly ConcurrentBag<BindingEntity> _bindings = new();
        /// <summary>
        /// Not readonly, because GetValidBindings swaps in a fresh bag after taking the current
        /// one.
        /// </summary>
        private ConcurrentBag<IntermediateBinding> _intermediateBindings = new();
        private readonly ConcurrentDictionary<Guid, LegacyTextScriptRenameInfo> _legacyTextScriptRenameInfo = new();
        private readonly ConcurrentDictionary<Guid, HashSet<int>> _legacySectionsToRegenerateFromTextScriptInfo = new();
        public Dictionary<Guid, IList<string>> ChannelIndexChangesWithScreenId { get; } = new();

        /// <summary>
        /// Throws when the directory, the service dependencies or the current project id is
        /// missing. The store info is built first because the cache, the resource provider and the
        /// binding service are all created for that store. afterLoadContext is stored as given,
        /// even when null.
        /// </summary>
        public MigrationContext(string projectWorkingDirectory, IServiceDependencies serviceDependencies, LegacyMigrationContext afterLoadContext, Version projectVersion)
        {
            ProjectWorkingDirectory = projectWorkingDirectory ?? throw new ArgumentNullException(nameof(projectWorkingDirectory));
            this.ServiceDependencies = serviceDependencies ?? throw new ArgumentNullException(nameof(serviceDependencies));
            var currentProjectId = this.ServiceDependencies.AppEnvService.CurrentProjectId;
            if (currentProjectId == null)
            {
                throw new InvalidOperationException("CurrentProjectId is not set");
            }
            this.StoreInfo = new StoreInfo { StoreType = StoreType.Project, StoreId = currentProjectId.Value };
            this.Cache = new MigrationBindingCache(this.StoreInfo);

            this.ResourceProviderService = this.ServiceDependencies.ServiceProvider.GetService<IResourceProviderFactory>().GetProvider(this.StoreInfo);

            this.BindingService = this.ServiceDependencies.ServiceFactory.GetService<IBindingServiceInternal>(this.StoreInfo);

            this.AfterLoadContext = afterLoadContext;
            this.DefaultLanguageTableId = -1;
            ProjectVersion = projectVersion;
        }

        public Version ProjectVersion { get; }

        public void AddBinding(BindingEntity binding)
        {
            this._bindings.Add(binding);
        }

        public void AddBinding(IntermediateBinding binding)
        {
            this._intermediateBindings.Add(binding);
        }

        /// <summary>
        /// Attaches one source to the binding and queues the binding. A missing binding id is
        /// generated first so the source can reference it. The source object is looked up in the
        /// project-level cache (no screen id): by legacy id when one is given, otherwise by name.
        /// When nothing is found, the source keeps its name but gets a null ObjectId and null
        /// ParentIds. Parent ids are stored as one comma-joined string of their database forms.
        /// </summary>
        public void AddBinding(BindingEntity binding, ObjectType sourceType, LegacyId sourceLegacyId, string sourceObjectName, string sourcePropertyName = null)
        {
            if (binding.Id == Guid.Empty)
            {
                binding.Id = Guid.NewGuid();
            }
            MigratedItem migratedItem = sourceLegacyId != null
                                        ? this.Cache.GetItemById(sourceType, sourceLegacyId)
                                        : this.Cache.GetItemIdByName(sourceType, sourceObjectName);
            BindingSourceEntity bindingSource = new BindingSourceEntity()
            {
                Id = Guid.NewGuid(),
                ObjectType = sourceType,
                PropertyFullName = sourcePropertyName,
                ObjectFullName = sourceObjectName,
                ObjectId = migratedItem?.UniqueId,
                BindingId = binding.Id,
                ParentIds = migratedItem?.ParentIds == null
                            ? null
                            : string.Join(",", migratedItem.ParentIds.Select(x => x.ToDbString())),
            };
            binding.BindingSources.Add(bindingSource);
            this._bindings.Add(binding);
        }

        /// <summary>
        /// Null input is ignored. One parser is created for the given screen and reused for every
        /// item, and a target parent id becomes a one-element parent list.
        /// </summary>
        public void AddBindings(IList<LegacyBindingConversionData> bindings, PropertyObject screen = null)
        {
            if (bindings == null)
            {
                return;
            }

            LegacyBindingParser legacyBindingParser = new LegacyBindingParser(this, screen);
            foreach (var legacyBindingConversionData in bindings)
            {
                this._intermediateBindings.Add(legacyBindingParser.ConvertToIntermediateBinding(
                    legacyBindingConversionData.TargetObject.Type,
                    legacyBindingConversionData.TargetObject.UniqueId,
                    legacyBindingConversionData.TargetObject.Name,
                    legacyBindingConversionData.TargetPropertyFullName,
                    legacyBindingConversionData.BindingData,
                    legacyBindingConversionData.TargetObject.SubType,
                    legacyBindingConversionData.TargetParentId is null ? null : new List<Guid> { legacyBindingConversionData.TargetParentId.Value }));
            }
        }

        /// <summary>
        /// The current intermediate bag is swapped out before conversion, so each intermediate
        /// binding is converted only once across calls. Converted entities stay in _bindings, so
        /// later calls return them again. Intermediates with a null screen form their own group.
        /// Entities with null or empty binding text are left out of the result.
        /// </summary>
        public IList<Binding> GetValidBindings()
        {
            var intermediateBindings = _intermediateBindings;
            _intermediateBindings = new ConcurrentBag<IntermediateBinding>();
            intermediateBindings
                .GroupBy(x => x.Screen)
                .ForEach(groupedBindings =>
                {
                    LegacyBindingParser legacyBindingParser = new LegacyBindingParser(this, groupedBindings.Key);

                    groupedBindings.ForEach(intermediateBinding =>
                    {
                        _bindings.Add(legacyBindingParser.ConvertToBinding(intermediateBinding));
                    });
                });

            var bindingFactory = this.ServiceDependencies.ServiceProvider.GetService<IBindingFactory>();
            return _bindings
                .Where(x => !String.IsNullOrEmpty(x.BindingText))
                .Select(bindingFactory.CreateBindingFromEntity)
                .ToList();
        }

        /// <summary>
        /// Only the first info for each screen is kept; later calls for the same screen are
        /// ignored.
        /// </summary>
        public void AddTextScriptRenameInfo(Guid screenId, LegacyTextScriptRenameInfo legacyTextScriptRenameInfo)
        {
            this._legacyTextScriptRenameInfo.TryAdd(screenId, legacyTextScriptRenameInfo);
        }

        internal AllLegacyTextScriptRenameInfo GetAllTextScriptRenameInfo()
        {
            var allTextScriptRenameInfo = new AllLegacyTextScriptRenameInfo();
            foreach (var info in _legacyTextScriptRenameInfo)
            {
                allTextScriptRenameInfo[info.Key] = info.Value;
            }
            return allTextScriptRenameInfo;
        }

        /// <summary>
        /// Same rule as above: the first set for each screen wins.
        /// </summary>
        public void AddSectionsToRegenerateFromTextScript(Guid screenId, HashSet<int> sectionsToRegenerateFromTextScript)
        {
            this._legacySectionsToRegenerateFromTextScriptInfo.TryAdd(screenId, sectionsToRegenerateFromTextScript);
        }

        /// <summary>
        /// Merges the per-screen section sets into one object, with one AddRange call per screen.
        /// </summary>
        internal TextScriptToBlockConversionInfo GetAllTextScriptToBlockConversionInfo()
        {
            var textScriptToBlockConversionInfo = new TextScriptToBlockConversionInfo();
            foreach (var info in _legacySectionsToRegenerateFromTextScriptInfo)
            {
                textScriptToBlockConversionInfo.AddRange(info.Key, info.Value);
            }
            return textScriptToBlockConversionInfo;
        }
        public IResourceProviderService ResourceProviderService { get; }

        public IBindingServiceInternal BindingService { get; }
    }
}
