/*
 * Holds the script sections and blocks of one screen and handles loading them, adding, deleting,
 * moving, patching, connecting, copying, backing up, restoring and switching them between block
 * and text script form. Reads go through GetSectionsInternalAsync, which asks the repository for
 * the screen's ScriptSectionCollection and hands it OnLoadSectionsAsync as the load callback that
 * rebuilds connections and binding values. Mutating methods change that collection in place and
 * collect ChangeInfo entries. Most of them then call FinalizeChangesAndNotifyAsync, which writes
 * bindings, validates, marks the sections dirty and publishes. A connection is stored in two
 * forms: a Guid in one block's connection property, and a pair of mirrored ScriptBlockConnection
 * entries, one in the Connections list of each block, and the connect, disconnect, delete and
 * restore paths update both forms together.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using Domain.Core.ValidationSystem;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Bound to a single screen id and holds no section data itself; the sections live in the
    /// repository from _dependencies and are fetched again on each call.
    /// </summary>
    internal class ScriptService : NonVirtualizedServiceBase, IScriptService
    {
        /// <summary>
        /// Key used for repository lookups and stamped on every ChangeInfo and BindingInfo this
        /// class creates; GetScreenId returns it as well.
        /// </summary>
        private readonly Guid _screenId;
        private readonly IScriptServiceDependencies _dependencies;
        /// <summary>
        /// Message for every InvalidOperationException raised when a connection cannot be mapped to
        /// a point or a property.
        /// </summary>
        private const string UnexpectedConnectionError = "Unexpected connection.";
        private const string Comment = "Comment";
        /// <summary>
        /// Used only by ApplyPathAndSetValueAsync to find the dependent set-value actions for each
        /// patched path.
        /// </summary>
        private readonly IConditionChecker _conditionChecker;

        /// <summary>
        /// Used by CreateValueBlocksFromBindingsInfo to create value blocks; CreateCopy resolves
        /// its own factory instead of using this field.
        /// </summary>
        private readonly IPropertyObjectFactory _factory;
        /// <summary>
        /// Property names that ValidValueAndIgnorableNullOrEmptyValue accepts without checking
        /// their value.
        /// </summary>
        private static readonly string[] OptionalPropertyNames = { Comment };

        public ScriptService(Guid screenId, StoreInfo storeInfo, IScriptServiceDependencies dependencies, IServiceDependencies serviceDependencies)
            : base(storeInfo, serviceDependencies)
        {
            // A null store info or null dependencies fail here, at construction, instead of on
            // first use.
            StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));

            _screenId = screenId;
            // GetService returns null when the type is not registered, and neither field is
            // checked afterwards.
            _conditionChecker = serviceDependencies.ServiceProvider.GetService<IConditionChecker>();
            _factory = serviceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();
        }

        public Task<IScriptSectionCollection> GetSectionsAsync(CancellationToken cancellationToken = default(CancellationToken))
            => GetSectionsAsync(null, cancellationToken);

        public async Task<IScriptSectionCollection> GetSectionsAsync(ScriptOpenOptions options, CancellationToken cancellationToken = default(CancellationToken))
            => await GetSectionsInternalAsync(options).ConfigureAwait(false);

        public async Task<IScriptSection> GetSectionAsync(int sectionIndex, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Loads with default options, then indexes the collection by position, so sectionIndex
            // is a position and not a section id.
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            return sections[sectionIndex];
        }

        private Task<ScriptSectionCollection> GetSectionsInternalAsync(ScriptOpenOptions options = null)
        {
            // Single entry point to the screen's sections; when the repository runs the
            // OnLoadSectionsAsync callback is up to the repository, not to this class.
            return _dependencies.Repository.GetOrAddSectionsAsync(_screenId, StoreInfo, OnLoadSectionsAsync, options);
        }

        /// <summary>
        /// Load callback: fetches every block's bindings in one batched call, rebuilds connections
        /// section by section, then fills binding values for all blocks before returning the same
        /// collection.
        /// </summary>
        private async Task<ScriptSectionCollection> OnLoadSectionsAsync(ScriptSectionCollection sections)
        {
            // One query for all block ids replaces a query per block; OnLoadSection then looks
            // each block up in this dictionary.
            IDictionary<Guid, BindingCollection> allBindings = await GetAllBindingsAsync(sections.BlockIds, CancellationToken.None).ConfigureAwait(false);

            // Only entries that are ScriptSection instances are processed; any other
            // IScriptSection implementation is left untouched.
            sections.OfType<ScriptSection>()
                    .ForEach(section => OnLoadSection(section, sections, allBindings));

            // Second filling pass that uses TryGetObject to find each block by id, run after all
            // connections have been rebuilt.
            await ServiceHelper.FillBindingValuesAsync(GetBindingService(), sections.BlockIds, sections.TryGetObject, CancellationToken.None).ConfigureAwait(false);

            return sections;
        }
        protected Task<IDictionary<Guid, BindingCollection>> GetAllBindingsAsync(ICollection<Guid> modelIds, CancellationToken cancellationToken)
        {
            // Throws on null; an empty collection is passed on to the binding service unchanged.
            if (modelIds == null)
            {
                throw new ArgumentNullException(nameof(modelIds));
            }

            return GetBindingService().GetBindingsByObjectIdsAsync(modelIds, cancellationToken);
        }

        /// <summary>
        /// Rebuilds the in-memory Connections lists from the Guid values stored in connection
        /// properties. Unset properties are skipped, and each set one adds a mirrored pair through
        /// AddConnectionFromProperty. The trigger-connected flags are recomputed once, after every
        /// block in the section has been linked.
        /// </summary>
        private void OnLoadSection(IScriptSection section, ScriptSectionCollection sections, IDictionary<Guid, BindingCollection> allBindings)
        {
            section.ForEach(block1 =>
            {
                EnumerateBlockConnectionProperties(block1).ForEach(property =>
                {
                    if (!(property.GetValue() is Guid targetId))
                    {
                        return;
                    }

                    // The lookup runs over the whole collection, so a target in another section is
                    // found as well.
                    var block2 = sections[targetId];
                    AddConnectionFromProperty(block1, block2, property);
                });

                // The Count check skips the dictionary lookup entirely when the screen has no
                // bindings at all.
                if (allBindings.Count > 0 && allBindings.TryGetValue(block1.UniqueId, out var bindings))
                {
                    ServiceHelper.FillBindingValues(block1, bindings);
                }
            });

            // Must follow the loop, because trigger connectivity depends on every connection in
            // the section already being present.
            ScriptBlockConnectionHelper.UpdateConnectedToTriggerProperty(sections, section);
        }

        public async Task<ScriptBlock> GetByIdAsync(Guid blockId, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Only the block is returned; the collection is needed only by callers of
            // GetByIdCoreAsync, such as ApplyPatchImplAsync.
            var (block, sections) = await GetByIdCoreAsync(blockId).ConfigureAwait(false);
            return block;
        }

        private async Task<(ScriptBlock block, ScriptSectionCollection sections)> GetByIdCoreAsync(Guid blockId)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            // A missing id yields a null block, which ApplyPatchImplAsync and GetByIdsImplAsync
            // check for.
            return (sections.TryGetObject(blockId), sections);
        }

        public Task<IList<ScriptBlock>> GetByIdsAsync(ICollection<Guid> ids, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (ids == null)
                throw new ArgumentNullException(nameof(ids));

            return GetByIdsImplAsync(ids);
        }

        private async Task<IList<ScriptBlock>> GetByIdsImplAsync(ICollection<Guid> ids)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            // Ids that match no block are dropped, so the result can be shorter than ids; the
            // remaining blocks keep the order of ids.
            var blocks = ids.Select(sections.TryGetObject).Where(block => block != null).ToList(ids.Count);
            return blocks;
        }

        public Task<int> AddSectionAsync(BlockAddOptions options = null, CancellationToken cancellationToken = default(CancellationToken))
            => AddSectionCoreAsync(options ?? BlockAddOptions.CreateDefault());

        /// <summary>
        /// Inserts one empty section and returns where it went. A negative SectionIndex appends:
        /// with 3 sections and index -1 the new section lands at 3. The method only marks the
        /// sections dirty and publishes an empty change set, so no ChangeInfo describes the new
        /// section here.
        /// </summary>
        private async Task<int> AddSectionCoreAsync(BlockAddOptions options)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);

            var addSectionIndex = options.SectionIndex < 0 ? sections.Count : options.SectionIndex;

            // The new section carries options.SectionExtraInfo, which is how text-script data
            // reaches a restored or replaced section.
            var newSectionWithoutValues = new ScriptSection { ExtraInfo = options.SectionExtraInfo, UniqueId = Guid.NewGuid() };

            sections.Insert(addSectionIndex, newSectionWithoutValues);

            await MarkDirtyAndPublishChangesAsync().ConfigureAwait(false);

            return addSectionIndex;
        }

        public Task<ChangeInfoCollection> AddAsync(ScriptBlock scriptBlock, BlockAddOptions options = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (scriptBlock == null)
                throw new ArgumentNullException(nameof(scriptBlock));

            // Wraps the single block in an array so that one-block and many-block adds share the
            // same code path.
            return AddRangeAsync(new[] { scriptBlock }, options, cancellationToken);
        }
        public Task<ChangeInfoCollection> AddRangeAsync(ICollection<ScriptBlock> scriptBlocks, BlockAddOptions options = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (scriptBlocks == null)
                throw new ArgumentNullException(nameof(scriptBlocks));

            // An empty list is rejected here because the add path below always targets, and
            // possibly creates, a section.
            if (scriptBlocks.Count == 0)
                throw new ArgumentException($"No elements present in the list.", nameof(scriptBlocks));

            return AddRangeCoreAsync(scriptBlocks, options ?? BlockAddOptions.CreateDefault());
        }

        /// <summary>
        /// Adds blocks to one section: assigns z order and ids, records Added changes and binding
        /// infos, relinks connections between the added blocks and to existing ones, recomputes
        /// trigger connectivity, shifts later section indexes when an empty section gains blocks,
        /// and then finalizes.
        /// </summary>
        private async Task<ChangeInfoCollection> AddRangeCoreAsync(IEnumerable<ScriptBlock> scriptBlocks, BlockAddOptions options)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);

            var sectionIndex = options.SectionIndex;

            if (sectionIndex < 0 || options.AddSection)
            {
                // Add section if its index is negative.
                // Add section if explicitly specified. In this case, index should be specified for a new section.
                sectionIndex = await AddSectionCoreAsync(options).ConfigureAwait(false);
            }

            // Reads the section at the resolved index, which can be the section that
            // AddSectionCoreAsync has just inserted into the same collection.
            ScriptSection section = sections[sectionIndex];
            // Captured before any block is added; a freshly inserted section is always empty at
            // this point, so this is true for it.
            var prevSectionEmpty = section.Count == 0;

            // DefaultIfEmpty makes an empty section yield 0, so the first added block gets 1. With
            // existing z indexes 2 and 5, two new blocks get 6 and 7.
            var zIndex = section.Select(b => b.ZIndex).DefaultIfEmpty().Max();

            // Old id to new id, filled only for blocks that already had an id and were renumbered;
            // RelinkConnections uses it to redirect property targets.
            IDictionary<Guid, Guid> idMap = new Dictionary<Guid, Guid>();
            // The added blocks keyed by their final id; two blocks ending up with the same id make
            // Dictionary.Add throw.
            IDictionary<Guid, ScriptBlock> blockIdMap = new Dictionary<Guid, ScriptBlock>();

            var changes = CreateChanges();

            var bindingInfos = new List<BindingInfo>();
            // Seeded with every added block's id, so RelinkConnections records an extra Updated
            // change only for existing blocks that gain a connection.
            var modifiedBlockIds = new HashSet<Guid>();

            var isTriggerOrActionAdded = false;

            scriptBlocks.ForEach(o =>
            {
                o.ZIndex = ++zIndex;

                var prevId = o.UniqueId;
                // Guid.Empty marks a block that never had an id.
                var isNewObject = prevId == Guid.Empty;

                // A new block always gets an id; an existing one is renumbered only when
                // AssignNewIds is set.
                if (isNewObject || options.AssignNewIds)
                {
                    o.UniqueId = Guid.NewGuid();
                }

                blockIdMap.Add(o.UniqueId, o);

                // Example: a pasted block with id A and AssignNewIds set is stored as idMap[A] =
                // A2. New blocks have no earlier id to map from.
                if (!isNewObject && options.AssignNewIds)
                {
                    idMap[prevId] = o.UniqueId;
                }

                modifiedBlockIds.Add(o.UniqueId);

                section.Add(o);

                changes.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(o, _screenId));

                // AddRange enumerates the lazy sequence right away; the collected infos are
                // written in FinalizeChangesAndNotifyAsync.
                bindingInfos.AddRange(CreateBindingInfoForBlock(o));

                // Besides triggers and actions, statements whose subtype is exactly "If" or
                // "IfElse" (an ordinal string match) also cause the section change below.
                if (o.ScriptObjectType == ScriptBlockType.Trigger ||
                    o.ScriptObjectType == ScriptBlockType.Action ||
                    (o.ScriptObjectType == ScriptBlockType.Statement &&
                     (o.SubType == "If" || o.SubType == "IfElse")))
                {
                    isTriggerOrActionAdded = true;
                }
            });

            // Section is not added to changeInfoCollection if there are no Trigger or Action
            if (isTriggerOrActionAdded)
            {
                changes.Add(ChangeType.Added, new ChangeInfo(ObjectType.ScriptSection, null, section.UniqueId, string.Empty, _screenId));
            }

            // Runs after the loop, because a block's connection property can point at a block that
            // comes later in the list.
            RelinkConnections(sections, blockIdMap, options, idMap, modifiedBlockIds, changes);

            // Recomputed after relinking, so new links count when trigger connectivity is decided.
            ScriptBlockConnectionHelper.UpdateConnectedToTriggerProperty(sections, section);

            // UpdateSectionIndicesAsync(sectionIndex, Count - 1, false) yields (i, i + 1) pairs
            // for i from sectionIndex to Count - 2; for example, index 1 with 4 sections gives
            // (1,2) and (2,3).
            if (prevSectionEmpty)
            {
                // update section indexes after the target section as a new non-empty section will be inserted there.
                await UpdateSectionIndicesAsync(sectionIndex, sections.Count - 1, false).ConfigureAwait(false);
            }

            // Passing the section makes FinalizeChangesAndNotifyAsync validate every block in it,
            // not only the added ones.
            await FinalizeChangesAndNotifyAsync(changes, false, bindingInfos, new ScriptSection[] { section }).ConfigureAwait(false);
            return changes;
        }

        /// <summary>
        /// Builds one BindingInfo for each bound property that EnumerateAllBoundProperties returns:
        /// Item1 supplies the property full name and Item2 creates the info. The result is lazy and
        /// is enumerated by the caller.
        /// </summary>
        private IEnumerable<BindingInfo> CreateBindingInfoForBlock(ScriptBlock block)
        {
            var objectName = block.GetDisplayName();

            return block.EnumerateAllBoundProperties(null).Select(p => p.Item2.CreateBindingInfo(block.Type, block.SubType, block.UniqueId, objectName, p.Item1.FullName, block.ParentIds, _screenId));
        }

        /// <summary>
        /// Restores links for the added blocks from two sources. The first is
        /// options.ConnectionsToAdd, used only while ids are kept. The second is each block's
        /// connection properties, with targets remapped through idMap. A property whose target is
        /// not among the added blocks is reset, so a pasted block loses any property link to a
        /// block that was not pasted with it.
        /// </summary>
        private void RelinkConnections(IScriptSectionCollection sections,
                                        IDictionary<Guid, ScriptBlock> scriptBlocks,
                                        BlockAddOptions options,
                                        IDictionary<Guid, Guid> idMap,
                                        ISet<Guid> modifiedBlockIds,
                                        ChangeInfoCollection changes)
        {
            scriptBlocks.Values.ForEach(block1 =>
            {
                // 1. Restore connections based on options provided.
                if (options.ConnectionsToAdd != null && !options.AssignNewIds &&
                    options.ConnectionsToAdd.TryGetValue(block1.UniqueId, out ScriptBlockConnection connectionInfo))
                {
                    // This target is looked up in the whole collection, so it can be an existing
                    // block outside the added set.
                    var block2 = sections[connectionInfo.Target];

                    ConnectImpl(block1, block2, new ConnectionData(connectionInfo.Point,
                                                connectionInfo.TargetPoint,
                                                connectionInfo.Part,
                                                connectionInfo.TargetPart));

                    // HashSet.Add returns false for an id already recorded, so each target gets at
                    // most one Updated change even when several added blocks connect to it.
                    if (modifiedBlockIds.Add(block2.UniqueId))
                    {
                        var change = new ChangeInfo(ObjectType.Block, block2.SubType, block2.UniqueId, block2.GetDisplayName(), _screenId);
                        change.PropertyFullNames.Add(nameof(block1.Connections));
                        changes.Add(ChangeType.Updated, change);
                    }
                }

                // 2. Restore connections using properties.
                EnumerateBlockConnectionProperties(block1).ForEach(property =>
                {
                    if (!(property.GetValue() is Guid targetId))
                    {
                        return;
                    }

                    // Example: a property still holding old id A is switched to A2 when A was
                    // renumbered in this add.
                    if (idMap != null && idMap.TryGetValue(targetId, out var newTargetId))
                    {
                        targetId = newTargetId;
                    }

                    // Property links are rebuilt only between blocks added in this call.
                    if (scriptBlocks.TryGetValue(targetId, out var block2))
                    {
                        AddConnectionFromProperty(block1, block2, property);
                    }
                    else
                    {
                        property.ResetValue();
                    }
                });
            });
        }

        /// <summary>
        /// Turns one connection property into a mirrored pair of Connections entries. The point on
        /// block1 depends on the property type, and block2's side always uses point 0 with no part
        /// name. Any other property type throws.
        /// </summary>
        private void AddConnectionFromProperty(ScriptBlock block1, ScriptBlock block2, IProperty property)
        {
            // Writes the target id back to the property because the caller may have remapped it
            // (RelinkConnections, RestoreBlockBindingsAndConnections); before this line the
            // property can still hold the old id.
            block1.SetValue(property.FullName, block2.UniqueId);

            string partName;
            int pointIndex;
            var targetIndex = 0;

            switch (property.Type)
            {
                // A plain ScriptBlock property links from point 0 of the part named after the
                // property itself.
                case "ScriptBlock":
                    partName = property.Name;
                    pointIndex = 0;

                    break;
                // An attached block hangs from block1's Bottom point on the main part. Without a
                // Bottom point the definition cannot carry this connection.
                case "AttachedScriptBlock":
                    partName = null;
                    pointIndex = GetPointIndex(block1, null, ConnectionPointPosition.Bottom);

                    if (pointIndex < 0)
                    {
                        throw new InvalidOperationException(UnexpectedConnectionError);
                    }

                    break;
                // An attached action connects at the Right point. The point comes from the named
                // part when the property name is a known part of the block type, and from the main
                // part otherwise.
                case "AttachedActionScriptBlock":

                    partName = null;
                    if (ScriptBlockConnectionHelper.IsKnownPart(block1.ScriptObjectType, block1.ScriptTypeName, property.Name))
                    {
                        partName = property.Name;
                    }

                    pointIndex = GetPointIndex(block1, partName, ConnectionPointPosition.Right);

                    if (pointIndex < 0)
                    {
                        throw new InvalidOperationException(UnexpectedConnectionError);
                    }

                    break;
                default:
                    throw new InvalidOperationException(UnexpectedConnectionError);
            }

            // The two entries mirror each other. Block1 records (pointIndex, 0, partName, null),
            // block2 records (0, pointIndex, null, partName), so a lookup by point works from
            // either end.
            block1.Connections.TryAdd(new ScriptBlockConnection(block2.UniqueId, pointIndex, targetIndex, partName, null));
            block2.Connections.TryAdd(new ScriptBlockConnection(block1.UniqueId, targetIndex, pointIndex, null, partName));
        }

        /// <summary>
        /// Runs every post-change step in one shared validation context. The steps, in order: cache
        /// the changes, write bindings, and for deletes update bindings. Next, validate the change
        /// set when deleting or when no sections are given, and validate the given sections'
        /// blocks. Last, mark the sections dirty and publish. A delete that also passes sections
        /// runs both validations.
        /// </summary>
        private async Task FinalizeChangesAndNotifyAsync(ChangeInfoCollection changes, bool delete, IList<BindingInfo> bindingInfos,
            IEnumerable<IScriptSection> sectionsChanged)
        {
            var bindingService = GetBindingService();
            using (var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo))
            {
                // Requested before the binding write, so later steps in this context see the
                // changed objects.
                sharedContext.Current.Cache.RequestToCacheChangedObjects(changes);
                if (bindingInfos?.Count > 0)
                {
                    // This call neither publishes nor validates; the changes it returns are merged
                    // into changes, which this method publishes at the end.
                    var result = await bindingService.SetBindingsAsync(bindingInfos, sharedContext.Current, new SetBindingOptions { SkipPublication = true, SkipValidation = true }).ConfigureAwait(false);
                    // Only the first result entry is merged into changes.
                    var bindingChangeInfo = result.FirstOrDefault();

                    if (bindingChangeInfo != null)
                    {
                        changes.AddRange(bindingChangeInfo);
                        sharedContext.Current.Cache.RequestToCacheChangedObjects(bindingChangeInfo);
                    }
                }

                if (delete)
                {
                    // Only deletes ask the binding service to update bindings against the change
                    // set.
                    await bindingService.UpdateBindingsAsync(changes, sharedContext.Current).ConfigureAwait(false);
                }

                if (delete || sectionsChanged == null)
                {
                    await ValidateAsync(changes, sharedContext.Current).ConfigureAwait(false);
                }
                if (sectionsChanged != null)
                {
                    // Materialized once because the sections are enumerated twice below.
                    var sections = sectionsChanged.ToList();
                    // In block mode this clears ExtraInfo on every section passed in; in text
                    // script mode ExtraInfo is kept.
                    RemoveExtraInfoFromSections(sections);
                    // The validation covers every block in these sections as Updated, plus the
                    // sections themselves.
                    var changedSections = PrepareChangesForValidation(sections);
                    sharedContext.Current.Cache.RequestToCacheChangedObjects(changedSections);
                    await ValidateAsync(changedSections, sharedContext.Current).ConfigureAwait(false);
                }

                await _dependencies.Repository.MarkSectionsAsDirtyAsync(_screenId, StoreInfo).ConfigureAwait(false);

                // Publishes the caller's change set plus any merged binding changes; the section
                // validation changes are not published.
                PublishChanges(changes);
            }
        }
        /// <summary>
        /// Drops ExtraInfo in block mode only; callers run it after a block-level edit of a
        /// section.
        /// </summary>
        private static void RemoveExtraInfoFromSections(IEnumerable<IScriptSection> sections)
        {
            if (ScriptModeConfiguration.IsTextScriptMode)
            {
                return;
            }

            sections.ForEach(x => x.ExtraInfo = null);
        }

        /// <summary>
        /// Sends (from, to) index pairs, in the argument order MoveSectionCoreAsync uses, to the
        /// validation service so that it reorders the script block sections.
        /// </summary>
        private async Task UpdateSectionIndexesAsync(IList<ScriptSectionIndexInfo> updatedSectionIndexes)
        {
            var reorderSectionOptions = new ScriptSectionReorderOptions(_screenId, updatedSectionIndexes);

            var validationService = ServiceDependencies.ValidationServiceFactory.CreateValidationService(StoreInfo);

            await validationService
                .ReorderScriptBlockSectionsAsync(reorderSectionOptions)
                .ConfigureAwait(false);
        }

        public Task<ChangeInfoCollection> ApplyPatchAsync(IPatch<ScriptBlock> patch, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (patch == null)
                throw new ArgumentNullException(nameof(patch));

            // The rest of the call applies the clone, not the caller's patch instance.
            patch = patch.Clone();

            return ApplyPatchImplAsync(patch);
        }

        /// <summary>
        /// Finds the patched block, applies the patch and any follow-up set-value actions, then
        /// finalizes with only the block's parent section; an unknown id throws
        /// ObjectNotFoundException.
        /// </summary>
        private async Task<ChangeInfoCollection> ApplyPatchImplAsync(IPatch patch)
        {
            var (block, sections) = await GetByIdCoreAsync(patch.ObjectId).ConfigureAwait(false);

            if (block == null)
                throw new ObjectNotFoundException(patch.ObjectId, ObjectType.Block);

            var changeInfo = await ApplyPathAndSetValueAsync(block, sections, patch).ConfigureAwait(false);

            var parentSection = block.GetParentSection();

            // Add returns the collection, so one Updated entry is created and held in one step.
            var changes = CreateChanges().Add(ChangeType.Updated, changeInfo);

            // Passing a section list means the section's blocks are validated, not the bare change
            // set.
            await FinalizeChangesAndNotifyAsync(changes, false, null, new IScriptSection[] { parentSection }).ConfigureAwait(false);
            return changes;
        }

        /// <summary>
        /// Applies the patch, then, for each operation path except Comment, asks the condition
        /// checker for actions and applies any set-value ones. objInfo is created before ApplyTo
        /// runs. Each path is recorded on changeInfo, and so is each property the actions set.
        /// </summary>
        private async Task<ChangeInfo> ApplyPathAndSetValueAsync(ScriptBlock block, IScriptSectionCollection sections, IPatch patch)
        {
            var changeInfo = new ChangeInfo(block.Type, block.SubType, block.UniqueId, block.GetDisplayName(), _screenId);
            var objInfo = new ObjectInfo(block.Type, block.SubType, block.UniqueId, _screenId) { Properties = ScriptBlockSourceInfoProvider.CreatePropertyCollection(block, sections, _screenId) };

            patch.ApplyTo(block);

            // One entry per operation, in operation order.
            var paths = patch.Operations.Select(o => o.Path).ToList();

            foreach (var path in paths)
            {
                // Recorded before the Comment check, so a comment edit still appears in the
                // change.
                changeInfo.PropertyFullNames.Add(path);

                // Ignore comment property
                if (path == Comment)
                {
                    continue;
                }

                // One condition query per path, each using the same objInfo.
                var actionsToPerform = await _conditionChecker.GetActionsToPerformAsync(objInfo, StoreInfo, path).ConfigureAwait(false);

                // A null or empty result leaves the block as the patch left it.
                if (actionsToPerform?.Count > 0)
                {
                    ApplySetValueAction(block, actionsToPerform, changeInfo);
                }
            }

            return changeInfo;
        }

        /// <summary>
        /// Applies every SetValueAction held by each action to the action's target property. An
        /// action holding two SetValueActions sets the same property twice, and the last one wins.
        /// Each set also adds the property name to the change.
        /// </summary>
        private static void ApplySetValueAction(PropertyObject block, PropertyConditionActionsCollection actions, ChangeInfo changeInfo)
        {
            foreach (var action in actions)
            {
                foreach (var setValueAction in action.OfType<SetValueAction>())
                {
                    changeInfo.PropertyFullNames.Add(action.PropertyFullName);
                    block.SetValue(action.PropertyFullName, setValueAction.EvaluatedValue);
                }
            }
        }

        public Task<ChangeInfoCollection> DeleteAsync(ICollection<Guid> idsToDelete, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (idsToDelete == null)
                throw new ArgumentNullException(nameof(idsToDelete));

            return DeleteImplAsync(idsToDelete);
        }

        /// <summary>
        /// Deletes blocks and cleans up everything tied to them. Links from surviving blocks are
        /// cut on both sides. Emptied sections get a Deleted change and the others an Updated one
        /// with trigger flags recomputed. Sections after the lowest emptied index are renumbered.
        /// The result is finalized as a delete.
        /// </summary>
        private async Task<ChangeInfoCollection> DeleteImplAsync(ICollection<Guid> idsToDelete)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);

            var modifiedObjects = new HashSet<ScriptBlock>();

            // Searched with Contains for every connection of every deleted block in
            // RemoveConnectionsFromTarget.
            idsToDelete = idsToDelete.ToSearchableCollection();
            var changes = CreateChanges();
            var sectionsChanged = new HashSet<IScriptSection>();
            int? sectionIndexToUpdate = null;

            idsToDelete.ForEach(id =>
            {
                var objToDelete = sections[id];
                var parentSection = objToDelete.GetParentSection();
                // Read before the removal below, while the block still belongs to the section.
                var index = parentSection.Index;

                // Runs while objToDelete and its Connections entries still exist, so the surviving
                // ends can be found and cleaned.
                RemoveConnectionsFromTarget(sections, objToDelete, idsToDelete, modifiedObjects);

                changes.Add(ChangeType.Deleted, ChangeInfo.FromPropertyObject(objToDelete, _screenId));
                sections.RemoveObject(objToDelete);

                // The block just removed was the last one in the section.
                if (parentSection.Count == 0)
                {
                    // Keeps the lowest emptied index. A comparison against a null int? is false,
                    // which is why HasValue is checked separately.
                    if (index < sectionIndexToUpdate || !sectionIndexToUpdate.HasValue)
                    {
                        sectionIndexToUpdate = index;
                    }

                    // An earlier deleted block from the same section may have added it; an emptied
                    // section is reported as Deleted only.
                    sectionsChanged.Remove(parentSection);

                    changes.Add(ChangeType.Deleted, new ChangeInfo(ObjectType.ScriptSection, null, parentSection.UniqueId, string.Empty, _screenId));
                }
                else
                {
                    sectionsChanged.Add(parentSection);
                }
            });

            // Each surviving block that lost a Connections entry gets one Updated change naming
            // the Connections property.
            modifiedObjects.ForEach(o =>
            {
                var change = ChangeInfo.FromPropertyObject(o, _screenId);
                change.PropertyFullNames.Add(nameof(ScriptBlock.Connections));
                changes.Add(ChangeType.Updated, change);
            });

            // Runs after all removals, so trigger flags reflect the final state of each remaining
            // section.
            sectionsChanged.ForEach(s =>
            {
                ScriptBlockConnectionHelper.UpdateConnectedToTriggerProperty(sections, s);
                changes.Add(ChangeType.Updated, new ChangeInfo(ObjectType.ScriptSection, null, s.UniqueId, string.Empty, _screenId));
            });

            if (sectionIndexToUpdate.HasValue)
            {
                // With moveIndexUp set, this yields (i + 1, i) pairs from the emptied index up to
                // the current count, for example (3,2) and (4,3) from index 2 with a count of 4.
                await UpdateSectionIndicesAsync(sectionIndexToUpdate.Value, sections.Count, true).ConfigureAwait(false);
            }

            // Passing the surviving sections means both the change set and these sections are
            // validated.
            await FinalizeChangesAndNotifyAsync(changes, true, null, sectionsChanged).ConfigureAwait(false);
            return changes;
        }

        /// <summary>
        /// Builds the shifted index pairs for the range and sends them on only if the range is
        /// non-empty; text script mode skips the whole step.
        /// </summary>
        private async Task UpdateSectionIndicesAsync(int sectionIndexToUpdate, int endIndex, bool moveIndexUp)
        {
            // Indexes is not applicable for textscript mode
            if (ScriptModeConfiguration.IsTextScriptMode)
            {
                return;
            }

            var sectionIndexes = GetSectionIndexesToUpdate(sectionIndexToUpdate, endIndex, moveIndexUp);

            // Update section index if there are any section to updated
            if (sectionIndexes.Any())
            {
                await UpdateSectionIndexesAsync(sectionIndexes).ConfigureAwait(false);
            }
        }

        public async Task<bool> DeleteSectionAsync(ICollection<int> sectionIndexes, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A null collection fails on Count here, before any work is done.
            if (sectionIndexes.Count == 0)
            {
                throw new InvalidOperationException("There is not index to remove section");
            }
            // Sorted highest first: removing a later section never shifts the position of a lower
            // index still waiting to be removed.
            var indexesInReverseOrder = sectionIndexes.OrderByDescending(x => x).ToHashedSet();
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            var changes = CreateChanges();
            foreach (var sectionIndex in indexesInReverseOrder)
            {

                // Checked against the current count, which shrinks after each removal.
                if (sectionIndex < 0 || sectionIndex >= sections.Count)
                {
                    throw new InvalidOperationException("index to remove is not found in sections");
                }

                var parentSection = sections[sectionIndex];
                changes.Add(ChangeType.Deleted, new ChangeInfo(ObjectType.ScriptSection, null, parentSection.UniqueId, string.Empty, _screenId));
                // Each block in the section gets its own Deleted change next to the section's.
                changes.AddRange(ChangeType.Deleted, parentSection.Select(o => ChangeInfo.FromPropertyObject(o, _screenId)));



                sections.RemoveAt(sectionIndex);
            }

            // No sections are passed, so the combined change set is what gets validated; the
            // remaining sections' indexes are not shifted here.
            await FinalizeChangesAndNotifyAsync(changes, true, null, null).ConfigureAwait(false);
            return true;
        }

        public Task MoveSectionAsync(int sourceIndex, int targetIndex, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (sourceIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sourceIndex));
            }

            if (targetIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(targetIndex));
            }

            return MoveSectionCoreAsync(sourceIndex, targetIndex);
        }

        /// <summary>
        /// Moves one section and tells the validation service which indexes changed. Moving 1 to 3
        /// yields (2,1), (3,2) and then (1,3). Moving 3 to 1 yields (1,2), (2,3) and then (3,1).
        /// </summary>
        private async Task MoveSectionCoreAsync(int sourceIndex, int targetIndex)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);

            sections.Move(sourceIndex, targetIndex);

            var startIndex = Math.Min(sourceIndex, targetIndex);
            var endIndex = Math.Max(sourceIndex, targetIndex);

            // Only move index of section in design mode
            if (!ScriptModeConfiguration.IsTextScriptMode)
            {
                var reorderingInfo = GetSectionIndexesToUpdate(startIndex, endIndex,
                    targetIndex > sourceIndex);

                // The moved section's own pair goes last, after the shifted neighbours.
                reorderingInfo.Add(new ScriptSectionIndexInfo(sourceIndex, targetIndex));
                await UpdateSectionIndexesAsync(reorderingInfo)
                    .ConfigureAwait(false);
            }

            // Only an empty change set is published; the repository is marked dirty.
            await MarkDirtyAndPublishChangesAsync().ConfigureAwait(false);
        }
        /// <summary>
        /// Returns endIndex - startIndex pairs, one for each i in [startIndex, endIndex): (i + 1,
        /// i) when moveIndexUp is set and (i, i + 1) otherwise. The list is empty when startIndex
        /// &gt;= endIndex.
        /// </summary>
        private static IList<ScriptSectionIndexInfo> GetSectionIndexesToUpdate(int startIndex,
            int endIndex, bool moveIndexUp)
        {
            var sectionIndexToUpdate = new List<ScriptSectionIndexInfo>();
            if (moveIndexUp)
            {
                for (var i = startIndex; i < endIndex; i++)
                {
                    sectionIndexToUpdate.Add(new ScriptSectionIndexInfo(i + 1, i));
                }
            }
            else
            {
                for (var i = startIndex; i < endIndex; i++)
                {
                    sectionIndexToUpdate.Add(new ScriptSectionIndexInfo(i, i + 1));
                }
            }

            return sectionIndexToUpdate;
        }


        /// <summary>
        /// Publishes a freshly created, empty change collection after marking the sections dirty.
        /// </summary>
        public async Task MarkDirtyAndPublishChangesAsync()
        {
            var changes = CreateChanges();
            await _dependencies.Repository.MarkSectionsAsDirtyAsync(_screenId, StoreInfo).ConfigureAwait(false);
            PublishChanges(changes);
        }

        public Task MoveAsync(ICollection<Guid> ids, int targetSectionIndex, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (ids == null)
                throw new ArgumentNullException(nameof(ids));

            return MoveImplAsync(ids, targetSectionIndex);
        }

        /// <summary>
        /// Moves blocks into one section, placing each on top in z order. Source sections are
        /// marked Updated, and the lowest emptied source index is tracked so that later sections
        /// can be renumbered.
        /// </summary>
        private async Task MoveImplAsync(IEnumerable<Guid> ids, int targetSectionIndex)
        {
            // A negative target moves nothing; the sections are still marked dirty and an empty
            // change set is published.
            if (targetSectionIndex < 0)
            {
                await MarkDirtyAndPublishChangesAsync().ConfigureAwait(false);
                return;
            }

            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            ScriptSection targetSection = sections[targetSectionIndex];
            // Captured before any block arrives, because a target that was empty also starts the
            // index shift.
            bool fromEmptySection = targetSection.Count == 0;

            var changes = CreateChanges();
            changes.Add(ChangeType.Updated, new ChangeInfo(ObjectType.ScriptSection, null, targetSection.UniqueId, string.Empty, _screenId));

            using (var sharedContext = ServiceDependencies.ValidationContextFactory.CreateShared(StoreInfo))
            {
                sharedContext.Current.Cache.RequestToCacheChangedObjects(changes);
                // The same DefaultIfEmpty pattern as in AddRangeCoreAsync: moved blocks stack
                // above the target's highest z index, starting at 1 for an empty target.
                var zIndex = targetSection.Select(b => b.ZIndex).DefaultIfEmpty().Max();
                // An empty target starts the shift at its own index; otherwise the shift starts at
                // the first source that empties.
                int? sectionIndexToUpdateStart = fromEmptySection ? targetSectionIndex : (int?)null;

                foreach (var id in ids)
                {
                    var scriptBlock = sections[id];
                    var parentSection = scriptBlock.GetParentSection();
                    var index = parentSection.Index;

                    // Section updating
                    changes.Add(ChangeType.Updated, new ChangeInfo(ObjectType.ScriptSection, null, parentSection.UniqueId, string.Empty, _screenId));

                    // Removed before it is added to the target, so the block belongs to only one
                    // section at a time.
                    sections.RemoveObjectById(id);

                    // Once the block leaves, its source section may now be empty.
                    if (parentSection.Count == 0)
                    {
                        // Same rule as in DeleteImplAsync: keep the lowest emptied index; a null
                        // comparison is false, so HasValue is tested too.
                        if (index < sectionIndexToUpdateStart || !sectionIndexToUpdateStart.HasValue)
                        {
                            sectionIndexToUpdateStart = index;
                        }
                    }

                    scriptBlock.ZIndex = ++zIndex;
                    targetSection.Add(scriptBlock);

                    changes.Add(ChangeType.Updated, new ChangeInfo(ObjectType.Block, scriptBlock.SubType, scriptBlock.UniqueId,
                        scriptBlock.FullName, _screenId));
                }

                if (sectionIndexToUpdateStart.HasValue)
                {
                    // Target was empty: pairs (i, i + 1) up to Count - 1. Otherwise: pairs (i + 1,
                    // i) up to Count.
                    await UpdateSectionIndicesAsync(sectionIndexToUpdateStart.Value, fromEmptySection
                            ? sections.Count - 1
                            : sections.Count, !fromEmptySection)
                            .ConfigureAwait(false);
                }

                // Only the change set is validated here, not every block in the affected sections.
                await ValidateAsync(changes, sharedContext.Current).ConfigureAwait(false);
                await MarkDirtyAndPublishChangesAsync().ConfigureAwait(false);

            }
        }

        public Task SaveAsync(ScriptSaveOptions options = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Saving is left entirely to the repository, which receives the options and the token.
            return _dependencies.Repository.SaveSectionsAsync(_screenId, StoreInfo, options, cancellationToken);
        }

        /// <summary>
        /// Copies blocks with fresh ids and keeps the links among them. Every new id is chosen
        /// before any copy is made, so a link to a block later in the list can still be translated.
        /// Connections entries pointing outside the list are dropped, and connection properties
        /// pointing outside keep the value the copy received from the factory.
        /// </summary>
        public IList<ScriptBlock> CreateCopy(IList<ScriptBlock> blocks)
        {
            if (blocks == null)
            {
                throw new ArgumentNullException(nameof(blocks));
            }

            Dictionary<Guid, Guid> idMap = new Dictionary<Guid, Guid>();
            var factory = ServiceDependencies.ServiceProvider.GetService<IPropertyObjectFactory>();

            foreach (var block in blocks)
            {
                // Duplicate source ids overwrite each other here, so such blocks end up sharing
                // one new id.
                idMap[block.UniqueId] = Guid.NewGuid();
            }

            return blocks.Select(block =>
            {
                // The factory copy carries property values; its Connections list is filled by
                // CopyConnections.
                var copy = (ScriptBlock)factory.CreateCopy(block);

                copy.UniqueId = idMap[block.UniqueId];

                CopyConnections(block, copy, idMap);

                return copy;
            }).ToList(blocks.Count);
        }

        /// <summary>
        /// Translates links into the copy in two passes. Connections entries are translated,
        /// keeping their points and parts, and only when the target was copied. Connection
        /// properties are rewritten only when their target id is in idMap.
        /// </summary>
        private static void CopyConnections(ScriptBlock source, ScriptBlock target, IReadOnlyDictionary<Guid, Guid> idMap)
        {
            foreach (var connection in source.Connections)
            {
                if (idMap.TryGetValue(connection.Target, out var id))
                {
                    target.Connections.Add(new ScriptBlockConnection(id, connection.Point, connection.TargetPoint, connection.Part, connection.TargetPart));
                }
            }

            foreach (var targetProperty in EnumerateBlockConnectionProperties(target))
            {
                if (!(targetProperty.GetValue() is Guid targetId))
                {
                    continue;
                }

                if (!idMap.TryGetValue(targetId, out var id))
                {
                    continue;
                }

                // Unmapped targets were skipped above, so the original id stays in the copy's
                // property.
                target.SetValue(targetProperty.FullName, id);
            }
        }

        public Task BackupAsync(string filePath, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            return BackupCoreAsync(filePath);
        }

        /// <summary>
        /// Writes nothing when there are no sections, so no backup file is created for an empty
        /// screen.
        /// </summary>
        private async Task BackupCoreAsync(string filePath)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);

            if (sections.Count == 0)
            {
                return;
            }

            await _dependencies.Serializer.SerializeAsync(filePath, sections,
                new PropertyObjectSerializationOptions { IncludeBinding = true }).ConfigureAwait(false);
        }

        public Task RestoreAsync(string filePath, ScriptBlockRestoreOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // The file must exist before the current sections are touched, because
            // RestoreCoreAsync deletes them all first.
            if (!System.IO.File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException();
            }

            return RestoreCoreAsync(filePath, options ?? new ScriptBlockRestoreOptions());
        }

        public Task RestoreSectionsAsync(string filePath, SectionRestoreOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (!System.IO.File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException();
            }

            return RestoreSectionsCoreAsync(filePath, options, cancellationToken);
        }

        /// <summary>
        /// Inserts each restored section at the index listed for it. The counts must match, and
        /// restoredSections[i] goes to SectionIndexes[i]. The first AddSectionCoreAsync call
        /// creates the section; AddSection is then switched off so that AddRangeAsync fills that
        /// section instead of inserting another one.
        /// </summary>
        private async Task RestoreSectionsCoreAsync(string filePath, SectionRestoreOptions options, CancellationToken cancellationToken)
        {
            var restoredSections = await _dependencies.Serializer.DeserializeAsync(filePath,
              new PropertyObjectDeserializationOptions { GenerateUniqueId = options.AssignNewIds }).ConfigureAwait(false);

            // One target index per restored section is required, so a mismatch stops the restore
            // before anything is changed.
            if (restoredSections.Count != options.SectionIndexes.Count)
            {
                throw Exceptions.InvalidOperation("Count of added Sections and index section are not same");
            }
            // Convert empty value to PropertyBindingValue so we are able to bind empty value input   
            CreateBindingInfoAndUpdateHasError(restoredSections, false);
            var index = 0;
            foreach (var sectionIndex in options.SectionIndexes)
            {
                var sectionData = restoredSections[index];

                var blockAddOption = new BlockAddOptions(sectionIndex, true);
                await AddSectionCoreAsync(blockAddOption).ConfigureAwait(false);
                blockAddOption.AddSection = false;

                // Empty sections skip AddRangeAsync, which rejects an empty list.
                if (sectionData.Count > 0)
                {
                    await AddRangeAsync(sectionData, blockAddOption, cancellationToken).ConfigureAwait(true);
                }
                index++;
            }
        }

        /// <summary>
        /// Replaces everything: all current sections are deleted and finalized before the file's
        /// sections are added to the same collection.
        /// </summary>
        private async Task RestoreCoreAsync(string filePath, ScriptBlockRestoreOptions options)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);

            await DeleteAllSectionsImplAsync(sections).ConfigureAwait(false);

            await RestoreFromFileAsync(sections, filePath, options).ConfigureAwait(false);
        }

        /// <summary>
        /// Reports one Deleted change per block, with a null display name; the sections themselves
        /// get no change entries. Since no sections are passed on, the change set is what gets
        /// validated.
        /// </summary>
        private async Task DeleteAllSectionsImplAsync(ScriptSectionCollection sections)
        {
            var changes = CreateChanges();

            changes.AddRange(ChangeType.Deleted, sections.EnumerateBlocks().Select(o => new ChangeInfo(o.Type, o.SubType, o.UniqueId, null, _screenId)));
            sections.Clear();

            await FinalizeChangesAndNotifyAsync(changes, true, null, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Appends the file's sections, then rebuilds each section's bindings, connections and
        /// trigger flags. Sections that cannot convert to the other script mode are optionally
        /// dropped. The rest is saved to the repository and finalized with the kept sections'
        /// changes and bindings.
        /// </summary>
        private async Task RestoreFromFileAsync(ScriptSectionCollection sections, string filePath, ScriptBlockRestoreOptions options)
        {
            var restoredSections = await RestoreToListAsync(filePath).ConfigureAwait(false);
            // With AssignNewIds, idMap holds old to new ids for every restored block; otherwise it
            // stays empty.
            var idMap = AddRestoredSections(sections, restoredSections, options);

            var bindingInfos = new List<BindingInfo>();
            var changes = CreateChanges();

            var sectionsToRemove = new List<ScriptSection>();
            // Runs over every section in the collection; after RestoreCoreAsync's delete, that
            // means only the restored ones.
            sections.OfType<ScriptSection>().ForEach(section =>
            {
                // Changes and bindings are buffered per section, so a dropped section adds nothing
                // to the final change set or bindings.
                var sectionChanges = CreateChanges();
                var sectionBindingInfo = new List<BindingInfo>();
                section.ForEach(block =>
                {
                    var objectName = block.GetDisplayName();

                    RestoreBlockBindingsAndConnections(block, sectionBindingInfo, idMap, sections, objectName);
                    sectionChanges.Add(ChangeType.Added, ChangeInfo.FromPropertyObject(block, _screenId));
                });

                ScriptBlockConnectionHelper.UpdateConnectedToTriggerProperty(sections, section);
                // In text script mode a section must be convertible to blocks; in block mode it
                // must be convertible to text script.
                if (options.RemoveScriptModeErrorBlocks && !(ScriptModeConfiguration.IsTextScriptMode
                        ? CanConvertToBlock(section) : CanConvertToTextScript(sections, section, _dependencies.DefinitionStore)))
                {
                    sectionsToRemove.Add(section);
                    return;
                }

                bindingInfos.AddRange(sectionBindingInfo);
                changes.AddRange(sectionChanges);
            });

            // Removed after the ForEach ends, so the collection is not changed while it is being
            // enumerated.
            foreach (var section in sectionsToRemove)
            {
                sections.Remove(section);
            }

            await _dependencies.Repository.SaveSectionsAsync(_screenId, StoreInfo, sections).ConfigureAwait(false);

            // No section list is passed, so the change set is validated as a whole.
            await FinalizeChangesAndNotifyAsync(changes, false, bindingInfos, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null for a missing or empty result; otherwise copies the sections into a plain
        /// list and clears the deserialized collection.
        /// </summary>
        private async Task<IList<ScriptSection>> RestoreToListAsync(string filePath)
        {
            var restoredSections = await _dependencies.Serializer.DeserializeAsync(filePath).ConfigureAwait(false);

            if (restoredSections == null || restoredSections.Count == 0)
            {
                return null;
            }

            var restoredScriptSectionAsList = new List<ScriptSection>(restoredSections);
            restoredSections.Clear();
            return restoredScriptSectionAsList;
        }

        /// <summary>
        /// Appends the restored sections in file order. With AssignNewIds every block is renumbered
        /// and the old-to-new pair is recorded; a duplicate old id makes Dictionary.Add throw. A
        /// null list adds nothing and returns an empty map.
        /// </summary>
        private static Dictionary<Guid, Guid> AddRestoredSections(ScriptSectionCollection sections,
            IEnumerable<ScriptSection> restoredSections, ScriptBlockRestoreOptions options)
        {
            var idMap = new Dictionary<Guid, Guid>();

            if (restoredSections == null)
            {
                return idMap;
            }

            foreach (var section in restoredSections)
            {
                if (options.AssignNewIds)
                {
                    section.ForEach(block =>
                    {
                        var prevId = block.UniqueId;
                        block.UniqueId = Guid.NewGuid();

                        idMap.Add(prevId, block.UniqueId);
                    });
                }
                sections.Add(section);
            }

            return idMap;
        }

        private static bool CanConvertToBlock(IScriptSection scriptSection)
        {
            // A section without ExtraInfo counts as convertible.
            return scriptSection.ExtraInfo == null || !scriptSection.ExtraInfo.HasError;
        }

        private static bool CanConvertToTextScript(IScriptSectionCollection sections, IScriptSection scriptSection, IScriptDefinitionStore definitionStore)
        {
            // Needs a trigger, no disconnected block, and a valid walk from the trigger through
            // connections and bindings.
            return scriptSection.Trigger != null && !ScriptBlockConnectionHelper.HasAnyDisconnectedBlock(scriptSection) && ValidateConnectionAndBindings(sections, scriptSection.Trigger, definitionStore);
        }

        /// <summary>
        /// For each leaf single-value property, collects a BindingInfo when the value is a binding.
        /// For a connection property holding a Guid, it remaps the id when idMap has entries and
        /// then rebuilds the link through AddConnectionFromProperty. The idMap indexer throws
        /// KeyNotFoundException for a target id that is not in a non-empty map.
        /// </summary>
        private void RestoreBlockBindingsAndConnections(ScriptBlock block, ICollection<BindingInfo> bindingInfos,
            IReadOnlyDictionary<Guid, Guid> idMap,
            IScriptSectionCollection sections, string objectName)
        {
            foreach (var property in block.EnumerateLeafProperties().OfType<ISingleValueProperty>())
            {
                if (property.Value is BindingValue bindingValue)
                {
                    var info = bindingValue.CreateBindingInfo(
                        block.Type, block.SubType, block.UniqueId,
                        objectName,
                        property.FullName,
                        block.ParentIds,
                        _screenId);

                    bindingInfos.Add(info);
                }
                else if (IsBlockConnectionProperty(property.Type))
                {
                    if (!(property.GetValue() is Guid id))
                    {
                        continue;
                    }

                    if (idMap.Count > 0)
                    {
                        // Written through SetValueInternal when the property implements
                        // IPropertyInternal; AddConnectionFromProperty then writes the same id
                        // again through the block.
                        id = idMap[id];
                        (property as IPropertyInternal)?.SetValueInternal(id);
                    }

                    // Restore connections using properties.
                    var target = sections[id];
                    // Adds the mirrored Connections pair for the restored link.
                    AddConnectionFromProperty(block, target, property);
                }
            }
        }

        public Task<bool> CanConnectAsync(ScriptBlock block1, ScriptBlock block2, ConnectionData connectionData, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (block1 == null)
                throw new ArgumentNullException(nameof(block1));

            if (block2 == null)
                throw new ArgumentNullException(nameof(block2));

            if (connectionData == null)
                throw new ArgumentNullException(nameof(connectionData));

            return CanConnectImplAsync(block1, block2, connectionData);
        }

        /// <summary>
        /// The definition-level check runs first; the runtime special cases, which can walk the
        /// block graph, run only when it passes.
        /// </summary>
        private async Task<bool> CanConnectImplAsync(ScriptBlock block1, ScriptBlock block2, ConnectionData connectionData)
        {
            var canConnect = CanConnectImpl(block1.ScriptObjectType, block1.ScriptTypeName, block2.ScriptObjectType, block2.ScriptTypeName, connectionData);

            if (canConnect)
            {
                canConnect = await CanConnectObjectsSpecialCasesAsync(block1, block2, connectionData).ConfigureAwait(false);
            }

            return canConnect;
        }

        /// <summary>
        /// Connects two blocks if allowed and returns whether it did. Parent sections are gathered
        /// both before and after ConnectImpl into one set, so a section shared by both blocks is
        /// processed once. Trigger flags are recomputed, ExtraInfo is cleared in block mode, and
        /// the sections are marked dirty, published and validated.
        /// </summary>
        public async Task<bool> ConnectAsync(ScriptBlock block1, ScriptBlock block2, ConnectionData connectionData, CancellationToken cancellationToken = default(CancellationToken))
        {
            var canConnect = await CanConnectAsync(block1, block2, connectionData, cancellationToken).ConfigureAwait(false);

            if (!canConnect)
            {
                return false;
            }

            var sectionsChanged = new HashSet<IScriptSection> { block1.GetParentSection(), block2.GetParentSection() };

            ConnectImpl(block1, block2, connectionData);

            sectionsChanged.Add(block1.GetParentSection());
            sectionsChanged.Add(block2.GetParentSection());

            // Needed only as the lookup collection for trigger connectivity.
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            sectionsChanged.ForEach(section =>
                ScriptBlockConnectionHelper.UpdateConnectedToTriggerProperty(sections, section));

            RemoveExtraInfoFromSections(sectionsChanged);
            await ValidateSectionsCoreAsync(sectionsChanged, null, true).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// For each definition in the store, keeps the first part and point that can connect to the
        /// requested source point; definitions with no such point are left out, and the result is
        /// sorted by definition name.
        /// </summary>
        public IList<ScriptBlockIntelliSenseItem> GetConnectableTypes(ScriptBlockCompletionRequest completionRequest)
        {
            if (completionRequest == null)
                throw new ArgumentNullException(nameof(completionRequest));

            var sourceDefinition = _dependencies.DefinitionStore.GetScriptDefinition(completionRequest.Source.ScriptObjectType, completionRequest.Source.ScriptTypeName);
            return _dependencies.DefinitionStore.GetScriptDefinitions().Select(targetDefinition => GetConnectableItem(sourceDefinition, targetDefinition, completionRequest))
                                .Where(i => i != null).OrderBy(i => i.Definition.Name).ToList();
        }

        /// <summary>
        /// Tries each part of the target and each point of that part in order, returning the first
        /// pair that CanConnectImpl accepts, or null.
        /// </summary>
        private static ScriptBlockIntelliSenseItem GetConnectableItem(ScriptBlockDefinition sourceDefinition, ScriptBlockDefinition targetDefinition, ScriptBlockCompletionRequest completionRequest)
        {
            var parts = ScriptBlockConnectionHelper.GetParts(targetDefinition.Type, targetDefinition.Name);

            foreach (var part in parts)
            {
                var targetConnectionPoints = GetPointsFromPartName(targetDefinition, part);

                for (var pointIndex = 0; pointIndex < targetConnectionPoints.Count; pointIndex++)
                {
                    var connectionData = new ConnectionData(completionRequest.PointIndex,
                                                pointIndex, completionRequest.PartName, part);

                    if (CanConnectImpl(sourceDefinition, targetDefinition, connectionData))
                    {
                        return new ScriptBlockIntelliSenseItem(targetDefinition, pointIndex, part);
                    }
                }
            }

            return null;
        }

        public Task DisconnectAsync(ScriptBlock source, int pointIndex, string partName,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (pointIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pointIndex));
            }

            // Looked up by point and part on the source side; a missing entry throws instead of
            // being ignored.
            var sourceConnection = source.Connections.GetByPointIndex(pointIndex, partName);

            if (sourceConnection != null)
            {
                return DisconnectCoreAsync(source, sourceConnection.Target, sourceConnection);
            }

            throw new InvalidOperationException("Connection not found");
        }

        /// <summary>
        /// Removes the entry at each end by its point and part, then resets any connection property
        /// on either block that points at the other. Trigger flags are recomputed for the source's
        /// section only, before that section is published and validated.
        /// </summary>
        private async Task DisconnectCoreAsync(ScriptBlock source, Guid targetElementId, ScriptBlockConnection sourceConnection)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            var targetElement = sections[targetElementId];

            source.Connections.RemoveByPointIndex(sourceConnection.Point, sourceConnection.Part);
            targetElement.Connections.RemoveByPointIndex(sourceConnection.TargetPoint, sourceConnection.TargetPart);

            ResetMutualConnectionProperties(source, targetElement);

            var sectionsToUpdate = new[] { source.GetParentSection() };
            sectionsToUpdate.ForEach(s => ScriptBlockConnectionHelper.UpdateConnectedToTriggerProperty(sections, s));

            RemoveExtraInfoFromSections(sectionsToUpdate);
            await ValidateSectionsCoreAsync(sectionsToUpdate, null, true).ConfigureAwait(false);
        }

        /// <summary>
        /// For each link of a block being deleted, cleans the surviving end. Links to blocks also
        /// being deleted are skipped. Properties on both blocks that point at each other are reset,
        /// and the target's entry is removed. The target counts as modified only if an entry was
        /// actually removed.
        /// </summary>
        private static void RemoveConnectionsFromTarget(IScriptSectionCollection sections, ScriptBlock objToDelete, ICollection<Guid> idsToDelete, ISet<ScriptBlock> modifiedObjects)
        {
            objToDelete.Connections.ForEach(connection =>
            {
                if (idsToDelete.Contains(connection.Target))
                    return;

                // A connection whose target no longer exists in the collection stops the delete
                // with an exception.
                var targetElement = sections.TryGetObject(connection.Target) ?? throw new InvalidOperationException("Unable to find the connected object.");

                ResetMutualConnectionProperties(objToDelete, targetElement);

                if (targetElement.Connections.RemoveByPointIndex(connection.TargetPoint, connection.TargetPart))
                {
                    modifiedObjects.Add(targetElement);
                }
            });
        }

        /// <summary>
        /// Resets properties in both directions, because the link may be stored in either block.
        /// </summary>
        private static void ResetMutualConnectionProperties(PropertyObject block1, PropertyObject block2)
        {
            ResetConnectionProperties(block1, block2.UniqueId);
            ResetConnectionProperties(block2, block1.UniqueId);
        }

        private static void ResetConnectionProperties(PropertyObject block, Guid targetId)
        {
            // Only properties whose value equals targetId are reset; links to other blocks remain.
            EnumerateBlockConnectionProperties(block)
                .Where(p => targetId.Equals(p.GetValue()))
                .ForEach(p => p.ResetValue());
        }

        private static IEnumerable<ISingleValueProperty> EnumerateBlockConnectionProperties(PropertyObject block)
        {
            // Connection properties are leaf single-value properties whose type is one of the
            // three connection kinds.
            return block.EnumerateLeafProperties().OfType<ISingleValueProperty>().Where(p => IsBlockConnectionProperty(p.Type));
        }

        private static bool IsBlockConnectionProperty(string propertyType)
        {
            // Exact, case-sensitive match on the three connection property types.
            return "ScriptBlock".Equals(propertyType, StringComparison.Ordinal) ||
                   "AttachedActionScriptBlock".Equals(propertyType, StringComparison.Ordinal) ||
                   "AttachedScriptBlock".Equals(propertyType, StringComparison.Ordinal);
        }

        /// <summary>
        /// Finds the first point at the requested position on the part and returns the block linked
        /// there; if there is no such point or no link, it returns null.
        /// </summary>
        private Task<ScriptBlock> GetConnectedAsync(ScriptBlock source, string partName, ConnectionPointPosition position = ConnectionPointPosition.Right)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var pointIndex = GetPointIndex(source, partName, position);

            if (pointIndex >= 0)
            {
                return GetConnectedObjectAsync(source, pointIndex, partName);
            }

            return Task.FromResult<ScriptBlock>(null);
        }

        public Task<ScriptBlock> GetScriptObjectPropertyValueAsync(ScriptBlock source, string propertyName, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // A property that does not hold a Guid yields null without a lookup.
            if (!source.TryGetValue<Guid>(propertyName, out var id))
            {
                return Task.FromResult<ScriptBlock>(null);
            }

            return GetByIdAsync(id, cancellationToken);
        }

        private async Task<ScriptBlock> GetConnectedObjectAsync(ScriptBlock source, int pointIndex, string partName)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);

            var connection = source.Connections.GetByPointIndex(pointIndex, partName);

            // Returns null when no entry sits at that point and part; otherwise indexes the
            // collection by the target id.
            return connection == null ? null : sections[connection.Target];
        }

        private int GetPointIndex(ScriptBlock source, string partName, ConnectionPointPosition position = ConnectionPointPosition.Right)
        {
            var points = GetPointsFromPartName(source, partName);

            // Returns -1 when no point has the requested position.
            return points.IndexOf(p => p.Position == position);
        }

        /// <summary>
        /// Finds the first Bottom point (top) and the first Right point (bottom) of a part, each -1 if
        /// missing. The loop stops once both are found.
        /// </summary>
        private (int top, int bottom) GetFarSidePoints(ScriptBlock source, string partName)
        {
            var points = GetPointsFromPartName(source, partName);

            var topPointIndex = -1;
            var bottomPointIndex = -1;

            // Later matches overwrite earlier ones until both are set: for points [Bottom, Bottom,
            // Right] the result is top 1 and bottom 2.
            for (var i = 0; i < points.Count; ++i)
            {
                var point = points[i];
                switch (point.Position)
                {
                    case ConnectionPointPosition.Bottom:
                        topPointIndex = i;
                        break;
                    case ConnectionPointPosition.Right:
                        bottomPointIndex = i;
                        break;
                }

                if (topPointIndex >= 0 && bottomPointIndex >= 0)
                {
                    break;
                }
            }

            return (topPointIndex, bottomPointIndex);
        }

        /// <summary>
        /// A named part takes its points from the connection helper. An unnamed part uses the
        /// definition's own points, unless the definition has none, in which case the helper is
        /// asked with the empty part name.
        /// </summary>
        private ConnectionPointCollection GetPointsFromPartName(ScriptBlock source, string partName)
        {
            if (!string.IsNullOrEmpty(partName))
            {
                return ScriptBlockConnectionHelper.GetConnectionPoints(source.ScriptObjectType, source.ScriptTypeName, partName);
            }

            var scriptBlockDefinition = _dependencies.DefinitionStore.GetScriptDefinition(source.ScriptObjectType, source.ScriptTypeName);

            if (scriptBlockDefinition.ConnectionPoints.Count == 0)
            {
                return ScriptBlockConnectionHelper.GetConnectionPoints(source.ScriptObjectType, source.ScriptTypeName, partName);
            }

            return scriptBlockDefinition.ConnectionPoints;
        }

        /// <summary>
        /// Adds the mirrored Connections pair first, then stores the link in exactly one connection
        /// property.
        /// </summary>
        private void ConnectImpl(ScriptBlock block1, ScriptBlock block2, ConnectionData connectionData)
        {
            block1.Connections.Add(connectionData.ToBlock1Connection(block2.UniqueId));
            block2.Connections.Add(connectionData.ToBlock2Connection(block1.UniqueId));

            SetConnectionProperties(block1, block2, connectionData);
        }

        /// <summary>
        /// Stores the link in a property, trying three options in order: block1's named part,
        /// block2's named part, and then the block and property chosen by
        /// GetObjectAndPropertyToSet. SetValue returning false moves on to the next option, and a
        /// failure on the last one throws.
        /// </summary>
        private void SetConnectionProperties(ScriptBlock block1, ScriptBlock block2, ConnectionData connectionData)
        {
            if (!string.IsNullOrEmpty(connectionData.Block1PartName) && block1.SetValue(connectionData.Block1PartName, block2.UniqueId))
            {
                return;
            }

            if (!string.IsNullOrEmpty(connectionData.Block2PartName) && block2.SetValue(connectionData.Block2PartName, block1.UniqueId))
            {
                return;
            }

            var (sourceBlock, targetBlock, partProperty) = GetObjectAndPropertyToSet(block1, block2, connectionData);
            if (!sourceBlock.SetValue(partProperty, targetBlock.UniqueId))
            {
                throw new InvalidOperationException(UnexpectedConnectionError);
            }
        }

        /// <summary>
        /// Decides which block stores the link. It is the block whose chosen point is its top
        /// (Bottom) or bottom (Right). Block1 is checked first.
        /// </summary>
        private (ScriptBlock sourceBlock, ScriptBlock targetBlock, string partProperty) GetObjectAndPropertyToSet(ScriptBlock block1, ScriptBlock block2, ConnectionData connectionData)
        {
            ScriptBlock sourceBlock;

            var (topPoint, bottomPoint) = GetFarSidePoints(block1, connectionData.Block1PartName);
            var isTopPoint = topPoint == connectionData.Block1PointIndex;

            string partProperty;
            ScriptBlock targetBlock;
            // Block1 holds the property when its own point is its Bottom or Right point; otherwise
            // block2 is tested the same way.
            if (isTopPoint || bottomPoint == connectionData.Block1PointIndex)
            {
                sourceBlock = block1;
                targetBlock = block2;
                partProperty = connectionData.Block1PartName;
            }
            else
            {
                (topPoint, bottomPoint) = GetFarSidePoints(block2, connectionData.Block2PartName);
                isTopPoint = topPoint == connectionData.Block2PointIndex;

                if (isTopPoint || bottomPoint == connectionData.Block2PointIndex)
                {
                    sourceBlock = block2;
                    targetBlock = block1;

                    partProperty = connectionData.Block2PartName;
                }
                else
                {
                    throw new InvalidOperationException(UnexpectedConnectionError);
                }
            }

            // A named part is the property itself.
            if (!string.IsNullOrEmpty(partProperty))
            {
                return (sourceBlock, targetBlock, partProperty);
            }

            // For the main part, a Bottom point maps to the AttachedScriptBlock property and a
            // Right point to the AttachedActionScriptBlock property. Properties named after a
            // known part are excluded, and First throws when none is left.
            var expectedPropertyType = isTopPoint ? "AttachedScriptBlock" : "AttachedActionScriptBlock";
            partProperty = sourceBlock.Properties.First(p => p.Type.Equals(expectedPropertyType, StringComparison.Ordinal) && !ScriptBlockConnectionHelper.IsKnownPart(sourceBlock.ScriptObjectType, sourceBlock.ScriptTypeName, p.Name)).FullName;

            return (sourceBlock, targetBlock, partProperty);
        }

        private bool CanConnectImpl(ScriptBlockType block1Type, string block1SubType, ScriptBlockType block2Type, string block2SubType, ConnectionData connectionData)
        {
            var block1Definition = _dependencies.DefinitionStore.GetScriptDefinition(block1Type, block1SubType);
            var block2Definition = _dependencies.DefinitionStore.GetScriptDefinition(block2Type, block2SubType);

            return CanConnectImpl(block1Definition, block2Definition, connectionData);
        }

        /// <summary>
        /// Rules in order: two triggers never connect. A side whose part name is not a known part
        /// of its block is a right connection, and two right connections are refused. A Bottom
        /// point on either side, block1 checked first, is then treated as that block's
        /// AttachedScriptBlock property when it has one. A property-setting side is checked against
        /// its property metadata and the property pairing rules. Otherwise plain point pairing and
        /// type metadata decide.
        /// </summary>
        private static bool CanConnectImpl(ScriptBlockDefinition block1Definition, ScriptBlockDefinition block2Definition, ConnectionData connectionData)
        {
            if (block1Definition.Type == ScriptBlockType.Trigger && block2Definition.Type == ScriptBlockType.Trigger)
            {
                return false;
            }

            var block1PartName = connectionData.Block1PartName;
            var block2PartName = connectionData.Block2PartName;

            // A null or unknown part name counts as a right connection, so two main-part
            // connections are refused here.
            var isBlock1RightConnection = !ScriptBlockConnectionHelper.IsKnownPart(block1Definition.Type, block1Definition.Name, block1PartName);
            var isBlock2RightConnection = !ScriptBlockConnectionHelper.IsKnownPart(block2Definition.Type, block2Definition.Name, block2PartName);

            if (isBlock1RightConnection && isBlock2RightConnection)
            {
                return false;
            }

            var connectionPoints1 = GetPointsFromPartName(block1Definition, block1PartName);
            var connectionPoints2 = GetPointsFromPartName(block2Definition, block2PartName);

            // Points are picked by the indexes given in connectionData, within the resolved parts.
            var point1 = connectionPoints1[connectionData.Block1PointIndex];
            var point2 = connectionPoints2[connectionData.Block2PointIndex];

            // A Bottom point on the main part is really the AttachedScriptBlock slot. It is checked
            // like setting that property on the block.
            if (point1.Position == ConnectionPointPosition.Bottom)
            {
                var setAttachedScriptBlockFlagForShortPart = block1Definition.Properties.FirstOrDefault(p => p.PropertyType == "AttachedScriptBlock");

                if (setAttachedScriptBlockFlagForShortPart != null)
                {
                    block1PartName = setAttachedScriptBlockFlagForShortPart.PropertyName;
                    isBlock1RightConnection = true;
                }
            }
            else if (point2.Position == ConnectionPointPosition.Bottom)
            {
                var setAttachedScriptBlockFlagForShortPart = block2Definition.Properties.FirstOrDefault(p => p.PropertyType == "AttachedScriptBlock");

                if (setAttachedScriptBlockFlagForShortPart != null)
                {
                    block2PartName = setAttachedScriptBlockFlagForShortPart.PropertyName;
                    isBlock2RightConnection = true;
                }
            }

            if (isBlock1RightConnection)
            {
                // Block1 stores the link, so its property metadata must accept block2's type and
                // the points must pair with Top allowed on both.
                return CanSetProperty(block1Definition, block2Definition, block1PartName) && IsPointsConnectable(point1, point2, true);
            }

            if (isBlock2RightConnection)
            {
                return CanSetProperty(block2Definition, block1Definition, block2PartName) && IsPointsConnectable(point2, point1, true);
            }

            // Neither side sets a property: the points must pair strictly and the type metadata
            // must agree.
            return IsPointsConnectable(point1, point2, false) && IsTypesConnectable(block1Definition, block2Definition, point1, point2, connectionData);
        }

        /// <summary>
        /// A property without metadata accepts any block; otherwise its ConnectionInfo restricts
        /// the connected type.
        /// </summary>
        private static bool CanSetProperty(ScriptBlockDefinition targetType, ScriptBlockDefinition connectionType, string targetProperty)
        {
            if (!targetType.PropertyMetadata.TryGetValue(targetProperty, out ScriptPropertyMetadata scriptPropertyMetaData))
            {
                return true;
            }

            return IsConnectionAllowed(scriptPropertyMetaData.ConnectionInfo, connectionType.Type, connectionType.Name);
        }

        /// <summary>
        /// An empty list allows everything. Otherwise the first entry for the type decides: no
        /// entry denies, an entry without subtypes allows, and the subtypes list allows the listed
        /// names, or only the unlisted ones when Exclude is set. Example: Action with subtypes [X]
        /// and Exclude set denies X and allows Y.
        /// </summary>
        private static bool IsConnectionAllowed(ConnectionInfoCollection connectionInfo, ScriptBlockType type, string subType)
        {
            if (connectionInfo.Count == 0)
            {
                return true;
            }

            var blockInfo = connectionInfo.FirstOrDefault(c => c.Type == type);

            if (blockInfo == null)
            {
                return false;
            }

            if (blockInfo.SubTypes.Count == 0)
            {
                return true;
            }

            return !blockInfo.Exclude ? blockInfo.SubTypes.Contains(subType) : !blockInfo.SubTypes.Contains(subType);
        }

        /// <summary>
        /// Points pair as Top↔Bottom and Left↔Right, and Right pairs with Left. When a property is
        /// being set, Top can also join Top.
        /// </summary>
        private static bool IsPointsConnectable(ConnectionPoint pointA, ConnectionPoint pointB, bool isPropertySetting)
        {
            switch (pointA.Position)
            {
                case ConnectionPointPosition.Top:
                    return pointB.Position == ConnectionPointPosition.Bottom || isPropertySetting && pointB.Position == ConnectionPointPosition.Top;
                case ConnectionPointPosition.Left:
                    return pointB.Position == ConnectionPointPosition.Right;
                case ConnectionPointPosition.Bottom:
                    return pointB.Position == ConnectionPointPosition.Top;
                default:
                    // Right and any other position fall here and pair only with Left.
                    return pointB.Position == ConnectionPointPosition.Left;
            }
        }

        /// <summary>
        /// Looks up connection metadata for each point at its position and part. Metadata on both
        /// points refuses the link, and metadata on neither allows it. With one side only, that
        /// side's ConnectionInfo must allow the other block's type and name.
        /// </summary>
        private static bool IsTypesConnectable(ScriptBlockDefinition block1Definition,
                                               ScriptBlockDefinition block2Definition,
                                               ConnectionPoint point1,
                                               ConnectionPoint point2,
                                               ConnectionData connectionData)
        {
            var connectionPointMetadataPoint1 = block1Definition.ConnectionMetadata.FirstOrDefault(c => c.Position == point1.Position
                                                        && ScriptBlockConnectionHelper.IsStringEquals(c.PartName, connectionData.Block1PartName));
            var connectionPointMetadataPoint2 = block2Definition.ConnectionMetadata.FirstOrDefault(c => c.Position == point2.Position
                                                        && ScriptBlockConnectionHelper.IsStringEquals(c.PartName, connectionData.Block2PartName));

            if (connectionPointMetadataPoint1 != null && connectionPointMetadataPoint2 != null)
            {
                return false;
            }

            if (connectionPointMetadataPoint1 == null && connectionPointMetadataPoint2 == null)
            {
                return true;
            }

            if (connectionPointMetadataPoint1 == null)
            {
                return IsConnectionAllowed(connectionPointMetadataPoint2.ConnectionInfo, block1Definition.Type, block1Definition.Name);
            }

            return IsConnectionAllowed(connectionPointMetadataPoint1.ConnectionInfo, block2Definition.Type,
                block2Definition.Name);
        }

        /// <summary>
        /// Static twin of the instance version, working on a definition: an unnamed part uses the
        /// definition's points when it has any, and everything else comes from the helper.
        /// </summary>
        private static ConnectionPointCollection GetPointsFromPartName(ScriptBlockDefinition definition, string partName)
        {
            if (string.IsNullOrEmpty(partName) && definition.ConnectionPoints.Count != 0)
            {
                return definition.ConnectionPoints;
            }

            return ScriptBlockConnectionHelper.GetConnectionPoints(definition.Type, definition.Name, partName);
        }

        /// <summary>
        /// Only Action-to-Action links have extra rules. A SetOperationResult block connecting
        /// through its Operation part needs the other action's main Right point to be free. Any
        /// other action link is refused when the block is already inside a SetOperationResult
        /// Operation chain.
        /// </summary>
        private async Task<bool> CanConnectObjectsSpecialCasesAsync(ScriptBlock block1, ScriptBlock block2, ConnectionData connectionData)
        {
            if (block1.ScriptObjectType != ScriptBlockType.Action || block2.ScriptObjectType != ScriptBlockType.Action)
            {
                return true;
            }

            if (block1.ScriptTypeName == "SetOperationResult" && connectionData.Block1PartName == "Operation")
            {
                // GetPointIndex defaults to the Right position on the main part.
                var pointIndex = GetPointIndex(block2, null);
                return !block2.Connections.HasConnection(pointIndex, null);
            }

            if (block2.ScriptTypeName == "SetOperationResult" && connectionData.Block2PartName == "Operation")
            {
                var pointIndex = GetPointIndex(block1, null);
                return !block1.Connections.HasConnection(pointIndex, null);
            }

            var isConnected = await IsConnectedToSetOperationResultAsync(block1, block2, connectionData).ConfigureAwait(false);
            return !isConnected;
        }

        private async Task<bool> IsConnectedToSetOperationResultAsync(ScriptBlock block1, ScriptBlock block2, ConnectionData connectionData)
        {
            // Block1 is the starting block unless it connects from point 0, in which case block2
            // is.
            var currentBlock = connectionData.Block1PointIndex != 0 ? block1 : block2;

            // Walks up the Left (incoming) links. If any ancestor holds the chain in a
            // SetOperationResult Operation part, the connection is refused.
            while (currentBlock.Connections.Count > 0)
            {
                // Follows the link at the main part's Left point; a block with no Left point, or
                // with no link there, ends the walk.
                var parentBlock = await GetConnectedAsync(currentBlock, null, ConnectionPointPosition.Left).ConfigureAwait(false);

                if (parentBlock == null)
                {
                    break;
                }

                // The parent's own entry for this link shows which part of the parent holds the
                // child.
                var connection = parentBlock.Connections.First(c => c.Target == currentBlock.UniqueId);
                if (parentBlock.ScriptObjectType == ScriptBlockType.Action && parentBlock.ScriptTypeName == "SetOperationResult" && connection.Part == "Operation")
                {
                    return true;
                }

                currentBlock = parentBlock;
            }

            return false;
        }

        protected override Guid? GetScreenId()
        {
            return _screenId;
        }

        /// <summary>
        /// Called by other services with their own context: validates the sections' blocks and the
        /// sections themselves without marking them dirty or publishing.
        /// </summary>
        Task IScriptService.ValidateSectionsAsync(ICollection<IScriptSection> sectionsToValidate,
                                          IValidationContext validationContext)
        {
            if (sectionsToValidate == null)
                throw new ArgumentNullException(nameof(sectionsToValidate));

            if (validationContext == null)
                throw new ArgumentNullException(nameof(validationContext));

            return ValidateSectionsCoreAsync(sectionsToValidate, validationContext, false);
        }

        public async Task<string> GetSerializeAsStringAsync(ScriptSectionAdditionalData scriptSectionAdditionalData = null)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            // An empty screen serializes to an empty string without calling the serializer.
            if (sections.Count == 0)
            {
                return string.Empty;
            }

            // Writes binding text only and emits default values, unlike the file backup, which
            // writes full bindings.
            var scriptSection = await _dependencies.Serializer.SerializeAsStringAsync(sections, new PropertyObjectSerializationOptions { IncludeBinding = true, WriteOnlyBindingText = true, EmitDefaultValue = true }, scriptSectionAdditionalData).ConfigureAwait(false);

            return scriptSection;
        }

        /// <summary>
        /// Applies sections sent by the text script editor. The data is deserialized with fresh
        /// ids, and values are turned into bindings or value blocks. Each entry without BlockInfo
        /// and TextInfo is skipped. Other entries are inserted at their SectionIndex, and in
        /// replace mode the section already there is deleted and finalized first. The returned
        /// collection is newly created and empty.
        /// </summary>
        public async Task<ChangeInfoCollection> AddOrUpdateTextScriptSectionsAsync(AddOrUpdateTextScriptSectionsInfo sectionsInfo)
        {
            if (sectionsInfo == null)
            {
                throw new ArgumentNullException(nameof(sectionsInfo));
            }

            if (sectionsInfo.Data == null)
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(sectionsInfo), nameof(sectionsInfo.Data));
            }

            var textScriptSections = sectionsInfo.Data;

            var newSections = await _dependencies.Serializer.DeserializeAsync(textScriptSections,
                new PropertyObjectDeserializationOptions { GenerateUniqueId = true }).ConfigureAwait(false);

            // Marks HasError on sections that arrive without blocks and rebuilds their value
            // blocks from the ExtraInfo bindings.
            CreateBindingInfoAndUpdateHasError(newSections, true);

            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            var i = 0;
            foreach (var textScriptSection in textScriptSections)
            {
                // Both block info and text info are null if section is empty
                if (!textScriptSection.ContainsKey("BlockInfo") && !textScriptSection.ContainsKey("TextInfo"))
                {
                    continue;
                }

                // A missing or non-integer SectionIndex aborts, possibly after earlier entries
                // were already applied.
                if (!textScriptSection.TryGetValue("SectionIndex", out var indexValue) || !PrimitiveValueConverter.TryConvert(indexValue, out int index))
                {
                    throw new InvalidOperationException("Index not found in the data send by editor to save");
                }

                // Replacement only happens for an index inside the current range; a higher index
                // just inserts.
                if (sectionsInfo.IsReplace && index < sections.Count)
                {
                    var oldSection = sections[index];
                    var changesForSectionInReplaceMode = CreateChanges();
                    changesForSectionInReplaceMode.AddRange(ChangeType.Deleted, oldSection.Select(o => new ChangeInfo(o.Type, o.SubType, o.UniqueId, null, _screenId)));
                    sections.RemoveAt(index);

                    await FinalizeChangesAndNotifyAsync(changesForSectionInReplaceMode, true, null, null).ConfigureAwait(false);
                }

                var sectionToAdd = newSections[i];
                // Bindings are cleared before the section is added, so the ExtraInfo passed into
                // the new section carries none.
                sectionToAdd.ExtraInfo?.Bindings.Clear();
                var blockAddOption = new BlockAddOptions(index, true) { SectionExtraInfo = sectionToAdd.ExtraInfo };
                await AddSectionCoreAsync(blockAddOption).ConfigureAwait(false);
                // Cleared after the insert so that AddRangeAsync fills the new section instead of
                // creating another one.
                blockAddOption.AddSection = false;
                if (sectionToAdd.Count > 0)
                {
                    await AddRangeAsync(sectionToAdd, blockAddOption).ConfigureAwait(true);
                }
                i += 1;
            }

            return CreateChanges();
        }

        public async Task RemoveExtraInfoFromSectionsAsync(Guid[] blockIds, CancellationToken cancellationToken = default)
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            // Block ids with no match are ignored; ExtraInfo is cleared only in block mode, as
            // RemoveExtraInfoFromSections decides.
            RemoveExtraInfoFromSections(blockIds.Select(sections.TryGetObject).Where(block => block != null).Select(x => x.GetParentSection()));
        }

        public async Task UpdateTextScriptsAsync(IList<UpdateTextScriptInfo> updateTextScriptsInfo, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both null and empty input return without loading the sections.
            if (updateTextScriptsInfo == null)
            {
                return;
            }

            if (updateTextScriptsInfo.Count == 0)
            {
                return;
            }

            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);

            foreach (var updateTextScriptInfo in updateTextScriptsInfo)
            {
                var section = sections[updateTextScriptInfo.Index];
                // Only sections that already hold text script data are updated, and the sections
                // are marked dirty once per such update.
                if (section.ExtraInfo?.TextScript != null)
                {
                    section.ExtraInfo.TextScript = updateTextScriptInfo.TextScript;
                    await _dependencies.Repository.MarkSectionsAsDirtyAsync(_screenId, StoreInfo).ConfigureAwait(false);
                }
            }
        }

        public async Task<bool> CanSwitchToTextModeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var sections = (await GetSectionsInternalAsync().ConfigureAwait(false));
            // Sections without a trigger are ignored, and All over no triggers is true, so a
            // screen with no triggers can switch.
            return sections.OfType<ScriptSection>().Select(x => x.Trigger).Where(sectionTrigger => sectionTrigger != null).All(sectionTrigger => ValidateConnectionAndBindings(sections, sectionTrigger, _dependencies.DefinitionStore));
        }

        public async Task<bool> CanSwitchToBlockModeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Switching is blocked only by a section whose ExtraInfo reports an error.
            return (await GetSectionsInternalAsync().ConfigureAwait(false)).OfType<ScriptSection>().All(x =>
               {
                   var extraInfo = x.ExtraInfo;
                   return extraInfo == null || !extraInfo.HasError;
               });
        }

        public async Task<bool> RemoveOrphanBlocksAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var sections = await GetSectionsInternalAsync().ConfigureAwait(false);
            // Deletes the orphans through the public DeleteAsync path, so connections and section
            // indexes are cleaned as for any delete; the result is true in every case.
            var blocksToDelete = ScriptBlockConnectionHelper.GetOrphanBlocksIds(sections);
            if (blocksToDelete.Any())
            {
                await DeleteAsync(blocksToDelete, cancellationToken).ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Recursive check that a trigger's graph can become text script. Unset connection
        /// properties are allowed only in the listed action slots, in a Condition trigger with a
        /// complete operand pair, or in a PerformFileOperation Delete destination; those cases skip
        /// the value check. A set connection must resolve, and its target must pass this check too.
        /// All other properties must pass the value check.
        /// </summary>
        private static bool ValidateConnectionAndBindings(IScriptSectionCollection sections, ScriptBlock block,
            IScriptDefinitionStore definitionStore)
        {
            var scriptBlockDefinition = definitionStore.GetScriptDefinition(block.ScriptObjectType, block.ScriptTypeName);

            foreach (var property in block.EnumerateLeafProperties().OfType<ISingleValueProperty>())
            {
                switch (property.Type)
                {
                    case "ScriptBlock":
                    case "AttachedScriptBlock":
                    case "AttachedActionScriptBlock":
                        if (!(property.Value is Guid blockId))
                        {
                            // A trigger with no Actions chain fails immediately, before the slot
                            // names below are considered.
                            if (property.FullName == "Actions" && block.ScriptObjectType == ScriptBlockType.Trigger)
                            {
                                return false;
                            }

                            switch (property.FullName)
                            {
                                case "Actions":
                                case "IfActions":
                                case "ElseActions":
                                    continue;
                                default:
                                    {
                                        if (block.ScriptObjectType == ScriptBlockType.Trigger && block.ScriptTypeName == "Condition")
                                        {
                                            if (!ValidateConditionTriggerOperandsAndOperators(block, property.FullName))
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            var isPerformFileOperationValidated =
                                                block.ScriptTypeName == "PerformFileOperation"
                                                && (property.FullName == "DestinationFullPath" ||
                                                property.FullName == "DestinationStorage")
                                                && block.TryGetValue("Operation", out string operation)
                                                && string.Equals(operation, "Delete");

                                            if (!isPerformFileOperationValidated)
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                    // Accepted unset properties skip the value check that follows
                                    // the switch.
                                    continue;
                            }

                        }
                        else
                        {
                            var targetNode = sections.TryGetObject(blockId);

                            // A dangling id or an invalid target fails the whole walk.
                            if (targetNode == null || !ValidateConnectionAndBindings(sections, targetNode, definitionStore))
                            {
                                return false;
                            }
                        }

                        break;
                }

                // Connection properties that hold a Guid also reach this check.
                if (!ValidValueAndIgnorableNullOrEmptyValue(block, property, scriptBlockDefinition))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts optional names outright. For a Condition trigger, either operator being
        /// non-empty satisfies both operator properties. Any other property fails when its binding
        /// text contains the global key, or when it is null while its definition marks it
        /// LocalBindable.
        /// </summary>
        private static bool ValidValueAndIgnorableNullOrEmptyValue(ScriptBlock block, ISingleValueProperty property, ScriptBlockDefinition scriptBlockDefinition)
        {
            var propertyFullName = property.FullName;

            bool IsValidPropertyValue()
            {
                if (property.Value is BindingValue bindingValue && (bindingValue.BindingText?.Contains(BindingConstants.GlobalKey) ?? false))
                {
                    return false;
                }
                return property.Value != null || !scriptBlockDefinition.Properties[propertyFullName].WriteMode.HasFlag(WriteMode.LocalBindable);
            }

            // ignore comment property
            if (OptionalPropertyNames.Contains(propertyFullName))
            {
                return true;
            }

            // Special Handling as comparison takes place in one only
            if (block.ScriptObjectType == ScriptBlockType.Trigger && block.ScriptTypeName == "Condition" &&
                (propertyFullName == "LeftOperator" || propertyFullName == "RightOperator"))
            {
                // Comparison needs only one side, so a non-empty LeftOperator accepts
                // RightOperator as well.
                if (!string.IsNullOrEmpty(block.GetValueOrDefault("LeftOperator", string.Empty)))
                {
                    return true;
                }

                return !string.IsNullOrEmpty(block.GetValueOrDefault("RightOperator", string.Empty));
            }

            return IsValidPropertyValue();
        }

        /// <summary>
        /// Only LeftObject or RightObject may be unset. The block passes when at least one side has
        /// both its object and its operator: a set LeftObject with a non-empty LeftOperator is
        /// enough even when the right side is empty.
        /// </summary>
        private static bool ValidateConditionTriggerOperandsAndOperators(PropertyObject block, string propertyFullName)
        {
            if (propertyFullName != "LeftObject" && propertyFullName != "RightObject")
            {
                return false;
            }
            var leftObject = block.GetValueOrDefault("LeftObject", Guid.Empty);
            var leftOperator = block.GetValueOrDefault("LeftOperator", string.Empty);
            var rightObject = block.GetValueOrDefault("RightObject", Guid.Empty);
            var rightOperator = block.GetValueOrDefault("RightOperator", string.Empty);

            return (leftObject != Guid.Empty && !string.IsNullOrEmpty(leftOperator)) ||
                   (rightObject != Guid.Empty && !string.IsNullOrEmpty(rightOperator));
        }

        /// <summary>
        /// Prepares deserialized sections. A section without blocks, when text script bindings are
        /// requested and ExtraInfo exists, gets value blocks built from its ExtraInfo bindings and
        /// HasError set to true. Blocks in other sections have every LocalBindable property's text
        /// value wrapped as a binding.
        /// </summary>
        private void CreateBindingInfoAndUpdateHasError(ScriptSectionCollection sections, bool createTextScriptBinding)
        {
            IScriptDefinitionStore store = _dependencies.DefinitionStore;
            foreach (ScriptSection section in sections)
            {
                // Restore textscript block
                if (section.Count == 0)
                {
                    if (createTextScriptBinding && section.ExtraInfo != null)
                    {
                        CreateValueBlocksFromBindingsInfo(section);
                        section.ExtraInfo.HasError = true;
                    }
                    continue;
                }

                foreach (var block in section)
                {
                    var scriptBlockDefinition = store.GetScriptDefinition(block.ScriptObjectType, block.ScriptTypeName);
                    var properties = scriptBlockDefinition.Properties.Where(p => p.WriteMode.HasFlag(WriteMode.LocalBindable));
                    foreach (var propertyDefinition in properties)
                    {
                        ConvertValueToBindingValue(block, propertyDefinition);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one unconnected value block per ExtraInfo binding whose type maps to a block
        /// name, then clears the bindings.
        /// </summary>
        private void CreateValueBlocksFromBindingsInfo(ScriptSection section)
        {
            if (section.ExtraInfo?.Bindings == null)
            {
                return;
            }

            var zIndex = 0;
            foreach (var infoBinding in section.ExtraInfo.Bindings)
            {
                // A null mapping skips the binding, and no block is created for it.
                var blockName = ScriptBlockBindingHelper.ObjectTypeAndScriptBlockMapper[infoBinding.Type];
                if (blockName == null)
                {
                    continue;
                }

                var valueBlockIntegerWithoutConnection =
                    _factory.CreateScriptObject(ScriptBlockType.Value, blockName);
                valueBlockIntegerWithoutConnection.UniqueId = Guid.NewGuid();
                valueBlockIntegerWithoutConnection.ZIndex = ++zIndex;
                // Binding type and text both come from the binding's object type; the binding mode
                // is OneTime.
                var bindingValue = new BindingValue(ScriptBlockBindingHelper.ObjectTypeAndBindingTypeMapper[infoBinding.Type], ScriptBlockBindingHelper.GetBindingTextByObjectTypeAndText(infoBinding.Type, infoBinding.Name), BindingMode.OneTime);
                valueBlockIntegerWithoutConnection.SetValue("Value", bindingValue);
                section.Add(valueBlockIntegerWithoutConnection);
                zIndex++;
            }

            // Remove all bindings as bindings are added while adding valueblock in HMI, therefore bindings will double.
            section.ExtraInfo.Bindings.Clear();
        }

        /// <summary>
        /// Wraps a property's non-empty text value as a OneTime binding using the first supported
        /// binding source. For LocalAndLocalReadOnlyBindable properties, the value "All" stays
        /// unbound in two cases: AlarmSourceType on the AlarmOccurrence trigger and AlarmGroup on
        /// the AcknowledgeAlarmsInAlarmGroup action.
        /// </summary>
        private static void ConvertValueToBindingValue(ScriptBlock scriptBlock, PropertyDefinition propertyDefinition)
        {
            var propertyFullName = propertyDefinition.PropertyFullName;
            var bindingValue = scriptBlock.GetValueOrDefault(propertyFullName, string.Empty);

            // Empty or missing values stay as they are.
            if (string.IsNullOrEmpty(bindingValue))
            {
                return;
            }

            if (propertyDefinition.WriteMode == WriteMode.LocalAndLocalReadOnlyBindable)
            {
                // Limitation of HMI
                // Alarm Entry block has 2 settable property as well as input `AlarmSourceType` and `AlarmSourcePath` and none of this will be evaluated
                // if AlarmSourceType is set to all alarm Sources Therefore do not set any value either in AlarmSourceType or AlarmSourcePath property

                if (scriptBlock.ScriptObjectType == ScriptBlockType.Trigger && scriptBlock.ScriptTypeName.Equals("AlarmOccurrence", StringComparison.Ordinal) && propertyFullName.Equals("AlarmSourceType", StringComparison.Ordinal))
                {
                    if (bindingValue.Equals("All", StringComparison.Ordinal))
                    {
                        return;
                    }
                }

                // Limitation of HMI
                if (scriptBlock.ScriptObjectType == ScriptBlockType.Action && scriptBlock.ScriptTypeName.Equals("AcknowledgeAlarmsInAlarmGroup", StringComparison.Ordinal) && propertyFullName.Equals("AlarmGroup", StringComparison.Ordinal))
                {
                    if (bindingValue.Equals("All", StringComparison.Ordinal))
                    {
                        return;
                    }
                }
            }

            // First throws when the definition lists no supported binding source.
            scriptBlock.SetValue(propertyFullName, new BindingValue(propertyDefinition.SupportedBindingSources.First(), bindingValue, BindingMode.OneTime));
        }

        /// <summary>
        /// Builds Updated changes for each block and section. When publishChanges is set it marks
        /// the sections dirty and publishes them, then validates them in the given context or in a
        /// new default one.
        /// </summary>
        private async Task ValidateSectionsCoreAsync(IEnumerable<IScriptSection> changedSections,
            IValidationContext validationContext, bool publishChanges)
        {
            var changes = PrepareChangesForValidation(changedSections);

            if (publishChanges)
            {
                await _dependencies.Repository.MarkSectionsAsDirtyAsync(_screenId, StoreInfo).ConfigureAwait(false);
                PublishChanges(changes);
            }

            if (validationContext == null)
            {
                validationContext = ServiceDependencies.ValidationContextFactory.CreateDefault(StoreInfo);
            }

            await ValidateAsync(changes, validationContext).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns one Updated entry for each block in each section and one for the section itself,
        /// without changing any of them.
        /// </summary>
        private ChangeInfoCollection PrepareChangesForValidation(IEnumerable<IScriptSection> changedSections)
        {
            var changes = CreateChanges();

            foreach (var section in changedSections)
            {
                changes.AddRange(ChangeType.Updated, section.Select(block => new ChangeInfo(block.Type, block.SubType, block.UniqueId, block.GetDisplayName(), _screenId)));
                changes.Add(ChangeType.Updated, new ChangeInfo(ObjectType.ScriptSection, null, section.UniqueId, string.Empty, _screenId));
            }
            return changes;
        }
    }
}
