/*
 * Converts script section collections to and from the property-object serialized form, on a file,
 * a stream, a string or an already parsed list of dictionaries. On the way out, each section
 * becomes a dictionary whose BlockInfo lists its root blocks, and a
 * ScriptBlockPropertyValueTransformer swaps block-id references for the referenced blocks so
 * connected blocks nest inside their parents. On the way in, that nesting is walked again: each
 * nested block is converted, added to the section and linked back to its parent by UniqueId. File
 * reads and writes share one static reader-writer lock; the stream, string and dictionary
 * overloads run without it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using Bellero.Shared.Extensions;
using Domain.Core.TextScripting;

namespace Domain.Core.Scripting;

/// <summary>
/// Every async method does its work synchronously and returns an already completed task.
/// </summary>
internal class ScriptSectionsSerializer : IScriptSectionsSerializer
{
    /// <summary>
    /// Built once per instance and reused for every block converted during deserialization.
    /// </summary>
    private readonly DictionaryToPropertyObjectConverter _converter;

    /// <summary>
    /// One value converter instance is registered for all three block-reference property types.
    /// </summary>
    public ScriptSectionsSerializer(IPropertyObjectFactory factory, IEnumDefinitionStore enumDefinitionStore)
    {
        var converterOptions = new PropertyObjectConverterOptions();
        var scriptBlockConverter = new ScriptBlockValueDeserializationConverter();
        // The registered converter returns null for these types, so the converter assigns no
        // values to block-reference properties; AddConnectedBlocks fills them in afterwards from
        // the nested dictionaries.
        converterOptions.RegisterPropertyTypeDeserializationConverter(PropertyTypes.ScriptBlockType, scriptBlockConverter);
        converterOptions.RegisterPropertyTypeDeserializationConverter(PropertyTypes.AttachedScriptBlockType, scriptBlockConverter);
        converterOptions.RegisterPropertyTypeDeserializationConverter(PropertyTypes.AttachedActionScriptBlockType, scriptBlockConverter);

        _converter = new DictionaryToPropertyObjectConverter(factory, enumDefinitionStore, converterOptions);
    }

    /// <summary>
    /// Throws ArgumentNullException for a null path or collection before any file is opened or
    /// created.
    /// </summary>
    public Task SerializeAsync(string filePath, ScriptSectionCollection sections, PropertyObjectSerializationOptions? options = null)
    {
        if (filePath == null)
        {
            throw new ArgumentNullException(nameof(filePath));
        }

        if (sections == null)
        {
            throw new ArgumentNullException(nameof(sections));
        }

        SerializeImpl(filePath, sections, options);

        return Task.CompletedTask;
    }

    public Task SerializeAsync(Stream stream, ScriptSectionCollection sections, PropertyObjectSerializationOptions? options = null)
    {
        if (stream == null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        if (sections == null)
        {
            throw new ArgumentNullException(nameof(sections));
        }

        SerializeImpl(stream, sections, options);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Unlike the file and stream paths, this passes the additional data on, so included sections,
    /// SectionIndex, extra per-section data and text-script binding conversion all apply only here.
    /// </summary>
    public Task<string> SerializeAsStringAsync(ScriptSectionCollection sections, PropertyObjectSerializationOptions? options = null, ScriptSectionAdditionalData? scriptSectionAdditionalData = null)
    {
        if (sections == null)
        {
            throw new ArgumentNullException(nameof(sections));
        }

        // When options are supplied, the transformer is registered on the caller's own options
        // object.
        options ??= new PropertyObjectSerializationOptions();

        var triggerAndActions = GetTriggersAndActions(sections, scriptSectionAdditionalData);
        // The text-script flag defaults to false when no additional data is given.
        var transformer = new ScriptBlockPropertyValueTransformer(sections, scriptSectionAdditionalData?.IsTextScriptTransform ?? false);
        options.RegisterPropertyTransformer(ObjectType.Block, transformer);
        return Task.FromResult(PropertyObjectSerializer.SerializeAsString(triggerAndActions, options));
    }


    /// <summary>
    /// FileMode.Create replaces any existing file, and FileShare.None keeps other handles off it
    /// while writing.
    /// </summary>
    private static void SerializeImpl(string filePath, ScriptSectionCollection sections, PropertyObjectSerializationOptions? options)
    {
        try
        {
            // The write lock is exclusive against every file read and write through this class,
            // across all instances, because the lock is static.
            Lock.EnterWriteLock();

            using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
            SerializeImpl(stream, sections, options);
        }
        finally
        {
            Lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Builds the section dictionaries first, then hands them to PropertyObjectSerializer with the
    /// block transformer so that referenced blocks nest inside their parents.
    /// </summary>
    private static void SerializeImpl(Stream stream, ScriptSectionCollection sections, PropertyObjectSerializationOptions? options)
    {
        options ??= new PropertyObjectSerializationOptions();

        var triggerAndActions = GetTriggersAndActions(sections, null);
        var transformer = new ScriptBlockPropertyValueTransformer(sections, false);
        options.RegisterPropertyTransformer(ObjectType.Block, transformer);
        PropertyObjectSerializer.Serialize(stream, triggerAndActions, options);
    }

    /// <summary>
    /// Key names shared by serialization and deserialization; SectionIndex is only written, never
    /// read back.
    /// </summary>
    public const string BlockInfo = nameof(BlockInfo);
    public const string TextInfo = nameof(TextInfo);
    public const string SectionIndex = nameof(SectionIndex);

    /// <summary>
    /// Returns one dictionary per emitted section, each holding UniqueId, BlockInfo and, when
    /// present, TextInfo, SectionIndex, the named additional data and FeedbackInfo.
    /// </summary>
    private static Dictionary<string, object>[] GetTriggersAndActions(ScriptSectionCollection sections, ScriptSectionAdditionalData? scriptSectionAdditionalData)
    {
        // The array is sized to the include list when there is one; for example, with 5 sections
        // and SectionsToInclude {1, 3} it has 2 slots, filled with sections 1 and 3 in index
        // order.
        var serializedTriggerAndActions = new Dictionary<string, object>[scriptSectionAdditionalData?.SectionsToInclude?.Count ?? sections.Count];
        var count = 0;

        for (var sectionIndex = 0; sectionIndex < sections.Count; sectionIndex++)
        {
            // A null include list means every section is emitted.
            if (scriptSectionAdditionalData?.SectionsToInclude is null ||
                scriptSectionAdditionalData.SectionsToInclude.Contains(sectionIndex))
            {
                var section = sections[sectionIndex];

                // Capacity 6 matches the most keys one entry can get: UniqueId, BlockInfo,
                // TextInfo, SectionIndex, the additional data key and FeedbackInfo.
                var triggerOrAction = new Dictionary<string, object>(6)
                {
                    ["UniqueId"] = section.UniqueId,
                    [BlockInfo] = section.Where(ScriptBlockConnectionHelper.IsRootBlock).Select(
                        rootBlock => TransformRootBlock(sections, rootBlock)).ToList()
                };

                if (section.ExtraInfo is not null)
                {
                    triggerOrAction[TextInfo] = section.ExtraInfo;
                }

                // SectionIndex keeps the section's position in the full collection, not its slot
                // in the output array, so section 3 stays 3 even when it is written second.
                if (scriptSectionAdditionalData is not null)
                {
                    triggerOrAction[SectionIndex] = sectionIndex;

                    // Extra data is written only when it has both a non-empty key name and a
                    // dictionary, and only for sections that have an entry in it.
                    if (!string.IsNullOrEmpty(scriptSectionAdditionalData.AdditionalDataName) &&
                        scriptSectionAdditionalData.AdditionalData is not null)
                    {
                        if (scriptSectionAdditionalData.AdditionalData.GetValueOrDefault(sectionIndex) is { } additionalData)
                        {
                            triggerOrAction[scriptSectionAdditionalData.AdditionalDataName!] = additionalData;
                        }
                    }

                    // The comparison with true treats a null FeedbackInfo map as no entry.
                    if (scriptSectionAdditionalData.FeedbackInfo?.TryGetValue(sectionIndex, out var feedbackInfo) == true)
                    {
                        triggerOrAction["FeedbackInfo"] = feedbackInfo;
                    }
                }

                // count advances only for included sections, so the output has no gaps when the
                // include list holds valid indices.
                serializedTriggerAndActions[count++] = triggerOrAction;
            }
        }

        return serializedTriggerAndActions;
    }

    /// <summary>
    /// A root that is not a statement starts an action chain, written as a single-key Actions
    /// dictionary that ConvertAndAddToSection recognises when reading.
    /// </summary>
    private static object TransformRootBlock(IScriptSectionCollection sections, ScriptBlock block)
    {
        if (block.ScriptObjectType == ScriptBlockType.Statement)
        {
            return block; // For statement the root block represents itself.
        }

        // Gets the chain of actions that starts at this root, so the whole chain is written as one
        // list.
        var actions = ScriptBlockConnectionHelper.GetActions(sections, block);
        return new Dictionary<string, IList<ScriptBlock>>
        {
            ["Actions"] = actions
        };
    }

    #region Deserialization

    /// <summary>
    /// The file overloads take the shared read lock; the stream and dictionary overloads do not.
    /// </summary>
    public Task<ScriptSectionCollection> DeserializeAsync(string filePath, PropertyObjectDeserializationOptions? options = null)
    {
        if (filePath == null)
        {
            throw new ArgumentNullException(nameof(filePath));
        }

        return Task.FromResult(DeserializeImpl(filePath, options));
    }

    public Task<ScriptSectionCollection> DeserializeAsync(Stream stream, PropertyObjectDeserializationOptions? options = null)
    {
        if (stream == null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        return Task.FromResult(DeserializeImpl(stream, options));
    }

    /// <summary>
    /// Takes a list that has already been parsed, skipping the stream read and the lock.
    /// </summary>
    public Task<ScriptSectionCollection> DeserializeAsync(IList<Dictionary<string, object>> serializedObject, PropertyObjectDeserializationOptions? options = null)
    {
        if (serializedObject == null)
        {
            throw new ArgumentNullException(nameof(serializedObject));
        }
        return Task.FromResult(DeserializeFromJsonObject(serializedObject, options));
    }

    /// <summary>
    /// The read lock allows parallel reads but waits for any file write in progress; FileShare.Read
    /// lets other readers open the file too.
    /// </summary>
    private ScriptSectionCollection DeserializeImpl(string filePath, PropertyObjectDeserializationOptions? options)
    {
        try
        {
            Lock.EnterReadLock();

            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            return DeserializeImpl(stream, options);
        }
        finally
        {
            Lock.ExitReadLock();
        }
    }

    private ScriptSectionCollection DeserializeImpl(Stream stream, PropertyObjectDeserializationOptions? options)
    {
        var jsonObject = Read(stream);
        return DeserializeFromJsonObject(jsonObject, options);
    }

    /// <summary>
    /// Static, so a single lock guards file access for every serializer instance in the process.
    /// </summary>
    private static readonly ReaderWriterLockSlim Lock = new();

    /// <summary>
    /// Rebuilds sections from the parsed list: each element must be a dictionary, and its BlockInfo
    /// entries are converted and linked into blocks.
    /// </summary>
    private ScriptSectionCollection DeserializeFromJsonObject(object? jsonObject, PropertyObjectDeserializationOptions? options)
    {
        var scriptSections = new ScriptSectionCollection();

        // A null parse result gives an empty collection instead of an error.
        if (jsonObject is null)
        {
            return scriptSections;
        }

        options ??= new PropertyObjectDeserializationOptions();

        // Anything other than a sequence at the top level throws FormatException("Unsupported
        // format.").
        if (jsonObject is not IEnumerable sectionArray)
        {
            throw UnsupportedFormat();
        }

        foreach (var s in sectionArray)
        {
            if (s is not IDictionary<string, object?> sectionInfo)
            {
                throw UnsupportedFormat();
            }

            // A key that is present with a null value still counts as present, so the section is
            // created even though no blocks or text are read.
            var hasBlockInfo = sectionInfo.TryGetValue(BlockInfo, out var blockInfo);
            var hasTextInfo = sectionInfo.TryGetValue(TextInfo, out var textInfo);

            // Entries that have neither key are skipped without error and produce no section.
            if (hasBlockInfo || hasTextInfo)
            {
                var section = new ScriptSection();

                // A missing UniqueId, or one that does not convert to a Guid, gets a fresh Guid,
                // so each created section has an id.
                if (sectionInfo.TryGetValue("UniqueId", out var uniqueId) && uniqueId.TryConvert(out Guid id))
                {
                    section.UniqueId = id;
                }
                else
                {
                    section.UniqueId = Guid.NewGuid();
                }

                // The section joins the collection before any of its blocks are converted.
                scriptSections.Add(section);

                // BlockInfo must be a sequence of dictionaries; any other shape throws
                // FormatException.
                if (blockInfo is not null)
                {
                    if (blockInfo is not IEnumerable blocks)
                    {
                        throw UnsupportedFormat();
                    }

                    foreach (var blockObj in blocks)
                    {
                        if (blockObj is not IDictionary<string, object?> blockObjInfo)
                        {
                            throw UnsupportedFormat();
                        }

                        ConvertAndAddToSection(section, blockObjInfo, options);
                    }
                }

                // TextInfo that is not a dictionary leaves ExtraInfo null.
                if (textInfo is not null)
                {
                    section.ExtraInfo = ConvertToExtraInfo(textInfo);
                }
            }
        }

        return scriptSections;
    }

    /// <summary>
    /// Reads TextScript, HasError and Bindings from the text info dictionary, leaving defaults for
    /// any that are absent or of the wrong type.
    /// </summary>
    private static ScriptExtraInfo? ConvertToExtraInfo(object? extraInfoObj)
    {
        if (extraInfoObj is not IDictionary<string, object?> extraInfo)
        {
            return null;
        }

        var textInfo = new ScriptExtraInfo();

        if (extraInfo.TryGetValue("TextScript", out var textScript))
        {
            textInfo.TextScript = textScript?.ToString();
        }

        // HasError is taken only when it is a real bool; values such as the string "true" are
        // ignored.
        if (extraInfo.TryGetValue("HasError", out var hasError) && hasError is bool e)
        {
            textInfo.HasError = e;
        }

        // Bindings must be an IList of objects to be read; any other shape leaves the list empty.
        if (extraInfo.TryGetValue("Bindings", out var bindings))
        {
            if (bindings is IList<object?> bindingsArr)
            {
                textInfo.Bindings.AddRange(ConvertToBinding(bindingsArr));
            }
        }

        return textInfo;
    }

    /// <summary>
    /// Elements that are not dictionaries are skipped; each dictionary element is read through its
    /// Type and Name keys, and a null value becomes a null string.
    /// </summary>
    private static IEnumerable<ScriptBindingInfo> ConvertToBinding(IList<object?> bindingObjects)
    {
        return bindingObjects.OfType<IDictionary<string, object?>>().Select(bindingObj =>
            new ScriptBindingInfo
            {
                Type = bindingObj["Type"]?.ToString()!,
                Name = bindingObj["Name"]?.ToString()!
            });
    }

    /// <summary>
    /// Every shape error in deserialization uses this exception with the same message.
    /// </summary>
    private static Exception UnsupportedFormat() => new FormatException("Unsupported format.");

    private void ConvertAndAddToSection(ScriptSection section, IDictionary<string, object?> objInfo, PropertyObjectDeserializationOptions options)
    {
        // A single-key object holding an Actions list is a wrapped chain of actions written by
        // TransformRootBlock. An Actions value holding one object is read as that single action.
        // Any other object is read as a single block.
        if (objInfo.Count == 1 && objInfo.TryGetValue("Actions", out var actionsArr))
        {
            // Json converts single item array to object, so need to check it.
            if (actionsArr is IList { } list)
            {
                ConvertAndAddActions(section, list, options);
                return;
            }

            if (actionsArr is IDictionary<string, object?> singleAction)
            {
                ConvertAndAddBlock(section, singleAction, options);
                return;
            }
        }

        ConvertAndAddBlock(section, objInfo, options);
    }

    /// <summary>
    /// Converts a list of actions and links them into a chain through the Actions property; for
    /// example, [A, B, C] sets A.Actions to B's id and B.Actions to C's id, then returns A.
    /// </summary>
    private ScriptBlock? ConvertAndAddActions(ScriptSection section, IEnumerable actions, PropertyObjectDeserializationOptions options)
    {
        ScriptBlock? previousBlock = null;
        ScriptBlock? firstBlock = null;

        foreach (var actionObj in actions)
        {
            if (actionObj is not IDictionary<string, object?> actionObjInfo)
            {
                throw UnsupportedFormat();
            }

            var convertedBlock = ConvertAndAddBlock(section, actionObjInfo, options);

            if (convertedBlock is not null)
            {
                if (previousBlock is not null)
                {
                    // A skipped duplicate leaves the chain unbroken: the previous block then links
                    // straight to the next block that was added.
                    previousBlock.SetValue(BlockProperties.Actions, convertedBlock.UniqueId);
                }

                previousBlock = convertedBlock;
                // Returns the first block that was actually added, or null when every item was a
                // duplicate or the list was empty.
                firstBlock ??= convertedBlock;
            }
        }

        return firstBlock;
    }

    /// <summary>
    /// Adds the block and then, depth first, every block nested in it, returning null when the
    /// owner collection already holds an object with the same UniqueId.
    /// </summary>
    private ScriptBlock? ConvertAndAddBlock(ScriptSection section, IDictionary<string, object?> objInfo, PropertyObjectDeserializationOptions options)
    {
        var block = ConvertToBlock(objInfo, options);

        // With no owner, the duplicate check is skipped and the block is always added.
        if (section.Owner?.TryGetObject(block.UniqueId) is not null)
        {
            return null;
        }

        section.Add(block);

        // The block must be in the section before its children are added, so that a nested copy of
        // the same id is caught as a duplicate and recursion ends.
        AddConnectedBlocks(section, block, objInfo, options);

        return block;
    }

    /// <summary>
    /// Walks the converted block's single-value properties and, for each block-reference type,
    /// reads the nested data stored under that property's name.
    /// </summary>
    private void AddConnectedBlocks(ScriptSection section, ScriptBlock block, IDictionary<string, object?> objInfo, PropertyObjectDeserializationOptions options)
    {
        foreach (var singleValueProperty in block.Properties.OfType<ISingleValueProperty>())
        {
            switch (singleValueProperty.Type)
            {
                case PropertyTypes.ScriptBlockType:
                case PropertyTypes.AttachedScriptBlockType:
                    AddBlockAndConnectToParent(section, singleValueProperty, objInfo, options);
                    break;
                case PropertyTypes.AttachedActionScriptBlockType:
                    AddActionsAndConnectToParent(section, singleValueProperty, objInfo, options);
                    break;
            }
        }
    }

    /// <summary>
    /// A plain or attached block reference must be a single dictionary; the parent property is set
    /// only when the child is actually added.
    /// </summary>
    private void AddBlockAndConnectToParent(ScriptSection section, ISingleValueProperty parentProperty, IDictionary<string, object?> objInfo, PropertyObjectDeserializationOptions options)
    {
        if (objInfo.TryGetValue(parentProperty.Name, out var scriptBlockObj) &&
            scriptBlockObj is IDictionary<string, object?> scriptBlock &&
            ConvertAndAddBlock(section, scriptBlock, options) is { } convertedBlock)
        {
            parentProperty.SetValue(convertedBlock.UniqueId);
        }
    }

    /// <summary>
    /// An action reference may be one dictionary or a list, because single-item arrays arrive as
    /// plain objects; a list becomes a chain and the parent points at its first block.
    /// </summary>
    private void AddActionsAndConnectToParent(ScriptSection section, ISingleValueProperty parentProperty, IDictionary<string, object?> objInfo, PropertyObjectDeserializationOptions options)
    {
        if (!objInfo.TryGetValue(parentProperty.Name, out var actionBlockObj))
        {
            return;
        }

        ScriptBlock? actionBlock;

        if (actionBlockObj is IDictionary<string, object?> actionObj)
        {
            actionBlock = ConvertAndAddBlock(section, actionObj, options);
        }
        else if (actionBlockObj is IList actionsArr)
        {
            actionBlock = ConvertAndAddActions(section, actionsArr, options);
        }
        else
        {
            // Values of any other shape, such as null or a scalar, leave the parent property
            // unset.
            return;
        }

        if (actionBlock is not null)
        {
            parentProperty.SetValue(actionBlock.UniqueId);
        }
    }

    /// <summary>
    /// Fills in the type and subtype from the options when the data lacks them, then converts the
    /// dictionary to a ScriptBlock without deep handling of child references.
    /// </summary>
    private ScriptBlock ConvertToBlock(IDictionary<string, object?> objectInfo, PropertyObjectDeserializationOptions options)
    {
        // A value present but not a string counts as missing here and is overwritten.
        if (!string.IsNullOrEmpty(options.TypeName) && string.IsNullOrEmpty(GetString(objectInfo, KnownProperties.TypeProperty)))
        {
            objectInfo[KnownProperties.TypeProperty] = options.TypeName!;
        }

        if (!string.IsNullOrEmpty(options.SubTypeName) && string.IsNullOrEmpty(GetString(objectInfo, KnownProperties.SubTypeProperty)))
        {
            objectInfo[KnownProperties.SubTypeProperty] = options.SubTypeName!;
        }

        // The input dictionary itself is changed by the defaults set above, so callers see the
        // added type keys.
        var block = (ScriptBlock)_converter.ConvertToPropertyObject(objectInfo, options, false);

        return block;
    }

    /// <summary>
    /// Returns null both for a missing key and for a non-string value.
    /// </summary>
    private static string? GetString(IDictionary<string, object?> objectInfo, string key)
    {
        return objectInfo.TryGetValue(key, out var obj) ? obj as string : null;
    }

    private static object Read(Stream stream)
    {
        return PropertyObjectSerializer.Read(stream);
    }

    /// <summary>
    /// Makes the general property converter skip block-reference values, leaving them to the
    /// linking code in AddConnectedBlocks.
    /// </summary>
    private sealed class ScriptBlockValueDeserializationConverter : IDeserializationPropertyValueConverter
    {
        public bool CanCovert(string typeName)
        {
            return PropertyTypes.ScriptBlockType.Equals(typeName, StringComparison.Ordinal)
                || PropertyTypes.AttachedScriptBlockType.Equals(typeName, StringComparison.Ordinal)
                || PropertyTypes.AttachedActionScriptBlockType.Equals(typeName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returning null means the converter sets no value for these properties.
        /// </summary>
        public object? Covert(string typeName, object? value)
        {
            // Not to set value here.
            return null;
        }
    }

    #endregion

    /// <summary>
    /// Used while serializing blocks: turns stored block ids into the referenced blocks or action
    /// lists, trims layout data from nested blocks and rewrites some bindings for text scripts.
    /// </summary>
    internal class ScriptBlockPropertyValueTransformer : IPropertyValueTransformer
    {
        private readonly ScriptSectionCollection _sections;
        private readonly bool _isTextScriptTransform;

        public ScriptBlockPropertyValueTransformer(ScriptSectionCollection sections, bool isTextScriptTransform)
        {
            _sections = sections ?? throw new ArgumentNullException(nameof(sections));
            _isTextScriptTransform = isTextScriptTransform;
        }

        /// <summary>
        /// Throws for any null argument, then routes by property type; for every other type,
        /// TransformOtherPropertyValue decides.
        /// </summary>
        public TransformResult? Transform(PropertyObject propertyObject, string propertyName, string propertyType, object? value)
        {
            if (propertyObject is null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (propertyName is null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (propertyType is null)
            {
                throw new ArgumentNullException(nameof(propertyType));
            }

            return propertyType switch
            {
                PropertyTypes.ScriptBlockType => CreateBlockResult(value),
                PropertyTypes.AttachedScriptBlockType => CreateBlockResult(value),
                PropertyTypes.AttachedActionScriptBlockType => CreateActionsResult(propertyObject, propertyName, value),
                _ => TransformOtherPropertyValue(propertyObject, propertyName)
            };
        }

        /// <summary>
        /// For Variable and LocalVariable blocks in text-script mode, an indirect binding is
        /// written as a clone whose BindingText has been converted by
        /// CastExpressionConverterHelper.
        /// </summary>
        private TransformResult? TransformOtherPropertyValue(PropertyObject propertyObject, string propertyName)
        {
            var block = (ScriptBlock)propertyObject;
            var scriptTypeName = block.ScriptTypeName;
            if (scriptTypeName is BlockNames.Value.Variable or BlockNames.Value.LocalVariable && _isTextScriptTransform)
            {
                if (propertyObject.GetValue(propertyName) is BindingValue value && ExpressionHelper.IsIndirectBinding(value))
                {
                    var parsedBinding = CastExpressionConverterHelper.Convert(value.BindingText);
                    var parsedValue = value.Clone();
                    parsedValue.BindingText = parsedBinding;

                    return new TransformResult(parsedValue);
                }
            }

            // For every property other than Left and Top the result is null.
            if (!propertyName.Equals(nameof(ScriptBlock.Left)) && !propertyName.Equals(nameof(ScriptBlock.Top)))
            {
                return null;
            }

            // Root blocks keep their position; nested blocks have Left and Top dropped with
            // Ignore, since their place comes from the parent.
            if (block.IsRootBlock)
            {
                return null;
            }

            return TransformResult.Ignore;
        }

        /// <summary>
        /// An id that is not a Guid, or that resolves to no block, drops the property with Ignore.
        /// </summary>
        private TransformResult? CreateBlockResult(object? value)
        {
            var block = GetBlock(value);
            if (block is not null)
            {
                return new TransformResult(block);
            }

            return TransformResult.Ignore;
        }

        /// <summary>
        /// Looks the block up by Guid across all sections; any non-Guid value gives null.
        /// </summary>
        private ScriptBlock? GetBlock(object? blockId)
        {
            if (blockId is Guid g)
            {
                return _sections[g];
            }

            return null;
        }

        /// <summary>
        /// A SetOperationResult action writes its Operation property as a single block; statements,
        /// and If or IfElse blocks on their if and else properties, write an action list; every
        /// other action reference is dropped.
        /// </summary>
        private TransformResult? CreateActionsResult(PropertyObject propertyObject, string propertyName, object? value)
        {
            var block = (ScriptBlock)propertyObject;
            if (block.ScriptObjectType == ScriptBlockType.Action && block.ScriptTypeName == BlockNames.Operation.SetOperationResult && propertyName == BlockProperties.Operation)
            {
                return CreateSetOperationResult(value);
            }

            if (!ShouldCreateActions(block, propertyName))
            {
                return TransformResult.Ignore;
            }

            return new TransformResult(CreateActions(value));
        }

        /// <summary>
        /// Unlike CreateBlockResult, this wraps the looked-up block even when it is null instead of
        /// returning Ignore.
        /// </summary>
        private TransformResult? CreateSetOperationResult(object? value)
        {
            var block = GetBlock(value);
            return new TransformResult(block);
        }

        /// <summary>
        /// Statements always get action lists; other block kinds qualify only through the If and
        /// IfElse rule below.
        /// </summary>
        private static bool ShouldCreateActions(ScriptBlock block, string propertyName)
        {
            static bool IsIfOrIfElse(ScriptBlock block)
            {
                return block.ScriptObjectType == ScriptBlockType.ControlFlow
                       && (block.ScriptTypeName == BlockNames.Logic.If || block.ScriptTypeName == BlockNames.Logic.IfElse);
            }

            static bool IsIfOrIfElseStatement(string propertyName)
            {
                return propertyName == BlockProperties.IfActions || propertyName == BlockProperties.ElseActions;
            }

            if (block.ScriptObjectType == ScriptBlockType.Statement)
            {
                return true;
            }

            // Hack for the old if / if else condition statements.
            return IsIfOrIfElse(block) && IsIfOrIfElseStatement(propertyName);
        }

        /// <summary>
        /// Expands the first action's id into its whole chain, or an empty array when the id does
        /// not resolve to a block.
        /// </summary>
        private IList<ScriptBlock> CreateActions(object? value)
        {
            var block = GetBlock(value);
            if (block is not null)
            {
                return ScriptBlockConnectionHelper.GetActions(_sections, block);
            }

            return Array.Empty<ScriptBlock>();
        }
    }
}
