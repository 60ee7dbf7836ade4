/*
 * Answers editor queries about text-script expressions: which objects and properties an expression
 * refers to, completion lists, whether a name already exists as a variable or folder, and
 * validation errors per script section. Detail queries parse text through the binding factory,
 * then build object info and property info for each resolved source from properties cached in a
 * validation context. That context is created once per call and passed to every helper, so all
 * lookups in one call share its cache. Rename and conversion queries work per screen: they map
 * affected items to section positions and return JSON from that screen's script service, keyed by
 * screen id. The service keeps no mutable state between calls.
 */
namespace Domain.Core.TextScripting
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;

    using Bellero.Shared;
    using Bellero.Shared.Extensions;

    using Domain.Core.BindingSystem;
    using Domain.Core.Common;
    using Domain.Core.Intellisense;
    using Domain.Core.PropertySystem;
    using Domain.Core.Scripting;
    using Domain.Core.ValidationSystem;
    using Domain.Core.VariableManagement;
    using Domain.Core.Widgets;

    /// <summary>
    /// TextScriptService
    /// </summary>
    internal class TextScriptService : ITextScriptService
    {
        /// <summary>
        /// Five collaborators, each checked for null once in the constructor and never reassigned;
        /// the last three are resolved through the service factory.
        /// </summary>
        private readonly IBindingFactory _bindingFactory;
        private readonly IValidationContextFactory _validationContextFactory;
        private readonly IServiceFactory _serviceFactory;
        private readonly IAutoCompletionService _autoCompletionService;
        private readonly IValidationServiceFactory _validationServiceFactory;
        /// <summary>
        /// Name under which rename payloads are attached to section data before serialization.
        /// </summary>
        private const string RenameInfo = "RenameInfo";
        /// <summary>
        /// Shared label: it means "not bindable" for property info, "nothing found" for
        /// pre-creation checks, and is the default UdtElementType for variables.
        /// </summary>
        private const string None = "None";
        private const string ReadOnly = "ReadOnly";
        private const string ReadWrite = "ReadWrite";
        /// <summary>
        /// Property key read from equipment properties; its value is matched against the set of
        /// equipment names that support property saving.
        /// </summary>
        private const string InternalName = "InternalName";
        /// <summary>
        /// These three labels are the possible non-None results of GetPreVariableCreationInfoAsync.
        /// </summary>
        private const string Folder = "Folder";
        private const string Variable = "Variable";
        private const string LocalVariable = "LocalVariable";
        /// <summary>
        /// One shared instance returned for empty, unresolvable or failing inputs; every caller
        /// receives the same object, so changing it would change all later results.
        /// </summary>
        private static readonly TextScriptObjectDetails InValidObjectDetails = new TextScriptObjectDetails { IsInvalid = true };

        /// <summary>
        /// Initializes a new instance of the <see cref="TextScriptService"/> class.
        /// </summary>
        /// <param name="bindingFactory">The binding factory.</param>
        /// <param name="validationContextFactory">The validation context factory.</param>
        /// <param name="serviceFactory">The service factory.</param>
        public TextScriptService(IBindingFactory bindingFactory, IValidationContextFactory validationContextFactory, IServiceFactory serviceFactory)
        {
            // A null dependency throws at construction, so later methods can use these fields
            // without checks.
            this._bindingFactory = bindingFactory ?? throw Exceptions.ArgumentNull(nameof(bindingFactory));
            this._validationContextFactory = validationContextFactory ?? throw Exceptions.ArgumentNull(nameof(validationContextFactory));
            this._serviceFactory = serviceFactory ?? throw Exceptions.ArgumentNull(nameof(serviceFactory));
            // Both services are resolved eagerly, so a service factory that lacks either one fails
            // here instead of on the first query.
            this._autoCompletionService = this._serviceFactory.GetService<IAutoCompletionService>() ?? throw Exceptions.InvalidOperation("AutoCompletionService not found");
            this._validationServiceFactory = this._serviceFactory.GetService<IValidationServiceFactory>() ?? throw Exceptions.InvalidOperation("ValidationServiceFactory not found");
        }

        /// <inheritdoc/>
        public async Task<ICollection<TextScriptObjectDetails>> GetObjectDetailsAsync(string inputText, Context context, CancellationToken cancellationToken)
        {
            // Context is required and null throws, whereas empty text is answered with a value
            // rather than an exception.
            if (context == null)
            {
                throw Exceptions.ArgumentNull(nameof(context));
            }

            // Empty or null text yields a one-element collection holding the shared invalid
            // marker, not an empty collection.
            if (string.IsNullOrEmpty(inputText))
            {
                return new[] { InValidObjectDetails };
            }

            // Any exception while parsing or building details, cancellation included, is turned
            // into the invalid marker; entries gathered before the failure are discarded.
            try
            {
                // Created once so that the object and property helpers for every source share the
                // same cache.
                var validationContext = this._validationContextFactory.CreateDefault(context.StoreInfo);
                var objectDetails = new List<TextScriptObjectDetails>();
                // The parse yields one pair per source found in the expression, so one input text
                // can produce several details entries.
                await foreach ((var bindingSourceInfo, var sourceMetadata) in this._bindingFactory
                                   .ParseTextAndGetSourceInfo(BindingType.Expression, inputText, context.ScreenId, true, validationContext, cancellationToken).ConfigureAwait(false))
                {
                    TextScriptObjectDetails textScriptObjectDetails = new TextScriptObjectDetails();
                    // Null metadata means the name parsed but did not resolve to a stored object;
                    // the entry is marked undefined with the parsed name and type and carries no
                    // property info.
                    if (sourceMetadata == null)
                    {
                        textScriptObjectDetails.ObjectInfo = new TextScriptObjectInfo
                        {
                            IsUndefined = true,
                            ObjectFullName = bindingSourceInfo.ObjectFullName,
                            ObjectType = bindingSourceInfo.ObjectType.ToString(),
                        };
                    }
                    else
                    {
                        // Object info and property info are built from the same source and
                        // metadata; property info stays null when the expression names no
                        // property.
                        textScriptObjectDetails.ObjectInfo = await GetTextScriptObjectInfoAsync(bindingSourceInfo, sourceMetadata, validationContext).ConfigureAwait(false);
                        textScriptObjectDetails.PropertyInfo = await GetTextScriptPropertyInfoAsync(bindingSourceInfo, sourceMetadata, validationContext).ConfigureAwait(false);
                    }

                    // Applied after either branch, so every entry carries the primary-source flag
                    // and the full input text, not only the fragment that matched.
                    textScriptObjectDetails.ObjectInfo.IsPrimarySource = bindingSourceInfo.IsPrimarySource;
                    textScriptObjectDetails.ObjectInfo.Object = inputText;
                    objectDetails.Add(textScriptObjectDetails);
                }

                return objectDetails;
            }
            catch
            {
                return new[] { InValidObjectDetails };
            }
        }

        /// <inheritdoc/>
        public async Task<MultiValueDictionary<string, TextScriptObjectDetails>> GetObjectDetailsAsync(ICollection<string> inputTexts, Context context, CancellationToken cancellationToken)
        {
            // Multi-text variant: results are keyed by input text, and failures are isolated per
            // source instead of collapsing the whole call.
            if (context == null)
            {
                throw Exceptions.ArgumentNull(nameof(context));
            }

            // One validation context serves every text in the batch.
            var validationContext = this._validationContextFactory.CreateDefault(context.StoreInfo);
            // The set removes duplicate inputs, so each distinct text is parsed once and gets one
            // key in the result.
            ISet<string> texts = new HashSet<string>();
            var objectDetails = new MultiValueDictionary<string, TextScriptObjectDetails>();

            // Fills the result with invalid markers for rejected texts and the set with texts to
            // parse.
            AddInputTexts(inputTexts, context, objectDetails, texts);

            // When every input was empty or rejected, no parse runs and the result holds only the
            // rejected texts.
            if (texts.Count == 0)
            {
                return objectDetails;
            }

            // Each streamed tuple carries its original text, which becomes the key for that
            // source's details.
            await foreach ((string bindingText, BindingSourceInfo bindingSourceInfo, ObjectMetadata sourceMetadata) in this._bindingFactory
                               .ParseTextAndGetSourceInfo(BindingType.Expression, texts, context.ScreenId, true, validationContext, cancellationToken).ConfigureAwait(false))
            {
                TextScriptObjectDetails textScriptObjectDetails = null;
                // A null source info records the invalid marker for that text.
                if (bindingSourceInfo != null)
                {
                    textScriptObjectDetails = new TextScriptObjectDetails();
                    if (sourceMetadata == null)
                    {
                        textScriptObjectDetails.ObjectInfo = new TextScriptObjectInfo
                        {
                            IsUndefined = true,
                            ObjectFullName = bindingSourceInfo.ObjectFullName,
                            ObjectType = bindingSourceInfo.ObjectType.ToString(),
                            IsPrimarySource = bindingSourceInfo.IsPrimarySource,
                        };
                    }
                    else
                    {
                        // A failure while building one source's details turns only that entry into
                        // the invalid marker; the stream continues with the remaining sources.
                        // Exceptions raised by the parse stream itself are not caught here.
                        try
                        {
                            textScriptObjectDetails.ObjectInfo = await GetTextScriptObjectInfoAsync(bindingSourceInfo, sourceMetadata, validationContext).ConfigureAwait(false);
                            textScriptObjectDetails.PropertyInfo = await GetTextScriptPropertyInfoAsync(bindingSourceInfo, sourceMetadata, validationContext).ConfigureAwait(false);
                            // On success, the primary-source flag and the text are set after both
                            // infos are built; the undefined branch above sets the flag in its
                            // initializer and leaves Object unset.
                            textScriptObjectDetails.ObjectInfo.IsPrimarySource = bindingSourceInfo.IsPrimarySource;
                            textScriptObjectDetails.ObjectInfo.Object = bindingText;
                        }
                        catch (Exception)
                        {
                            textScriptObjectDetails = null;
                        }
                    }
                }

                // Adding under the same key appends, so a text referring to several sources keeps
                // all of its entries.
                objectDetails.Add(bindingText, textScriptObjectDetails ?? InValidObjectDetails);
                textScriptObjectDetails = null;
            }

            return objectDetails;
        }

        /// <summary>
        /// Splits inputs into texts to parse and texts answered immediately with the invalid
        /// marker; empty or null texts are dropped without any entry.
        /// </summary>
        private static void AddInputTexts(ICollection<string> inputTexts, Context context, MultiValueDictionary<string, TextScriptObjectDetails> objectDetails, ISet<string> texts)
        {
            // Texts are rejected only when the request comes from the global script id.
            bool isGlobal = context.ScreenId == ScriptBlockHelper.GlobalScriptId;
            foreach (var inputText in inputTexts)
            {
                if (string.IsNullOrEmpty(inputText))
                {
                    continue;
                }

                // In the global script, a text containing the local-variable key or the
                // graphic-object key is never parsed and is answered with the invalid marker.
                if (isGlobal && (inputText.Contains(BindingConstants.LocalVariableKey)
                    || inputText.Contains(BindingConstants.GraphicObjectKey)))
                {
                    // The check keeps duplicate rejected texts from adding a second marker under
                    // the same key.
                    if (!objectDetails.ContainsKey(inputText))
                    {
                        objectDetails.Add(inputText, InValidObjectDetails);
                    }

                    continue;
                }

                // Accepted texts go to the set; duplicates are ignored there.
                texts.Add(inputText);
            }
        }

        /// <inheritdoc/>
        public async Task<ICollection<TextScriptIntellisenseItem>> GetIntellisenseInfoAsync(string inputText, int caretPosition, Context context, CancellationToken cancellationToken)
        {
            if (context == null)
            {
                throw Exceptions.ArgumentNull(nameof(context));
            }

            // A text beginning with $SystemErrorGroup, compared without regard to case, restricts
            // the completion request to that single identifier.
            var hasError = !string.IsNullOrEmpty(inputText) && inputText.StartsWith("$SystemErrorGroup", StringComparison.OrdinalIgnoreCase);

            // The request allows only expression bindings and carries the caret position, store
            // and screen so completions fit the screen's scope.
            var requestContext = new AutoCompletionRequest(inputText, caretPosition, new BindingTypeCollection { BindingType.Expression }, BindingType.Expression, true, context.StoreInfo, context.ScreenId);

            if (hasError)
            {
                requestContext.IdentifiersToInclude = new[] { "$SystemErrorGroup" };
            }

            IReadOnlyCollection<AutoCompletionItem> responseItems = await this._autoCompletionService.GetAutoCompletionListAsync(requestContext, cancellationToken).ConfigureAwait(false);

            // Label and InsertText both take the completion value and Kind passes through; the
            // service's item order is kept.
            return responseItems.Select(x => new TextScriptIntellisenseItem { Label = x.Value, Kind = x.Kind, InsertText = x.Value }).ToList();
        }

        /// <summary>
        /// Variables and local variables share one builder; types without a builder get only their
        /// type name and full name.
        /// </summary>
        private static async Task<TextScriptObjectInfo> GetTextScriptObjectInfoAsync(BindingSourceInfo bindingSourceInfo, ObjectMetadata sourceMetadata, IValidationContext validationContext)
        {
            return bindingSourceInfo.ObjectType switch
            {
                ObjectType.Variable => await GetTextScriptVariableObjectInfoAsync(bindingSourceInfo, sourceMetadata, validationContext).ConfigureAwait(false),
                ObjectType.LocalVariable => await GetTextScriptVariableObjectInfoAsync(bindingSourceInfo, sourceMetadata, validationContext).ConfigureAwait(false),
                ObjectType.GraphicObject => await GetTextScriptGraphicObjectInfoAsync(bindingSourceInfo, sourceMetadata, validationContext).ConfigureAwait(false),
                ObjectType.Equipment => await GetTextScriptEquipmentObjectInfoAsync(bindingSourceInfo, sourceMetadata, validationContext).ConfigureAwait(false),
                _ => new TextScriptObjectInfo { ObjectType = bindingSourceInfo.ObjectType.ToString(), ObjectFullName = bindingSourceInfo.ObjectFullName },
            };
        }

        /// <summary>
        /// Builds variable details from cached properties; a missing property falls back to an
        /// empty string or false, never an exception.
        /// </summary>
        private static async Task<TextScriptVariableObjectInfo> GetTextScriptVariableObjectInfoAsync(BindingSourceInfo bindingSourceInfo, ObjectMetadata sourceMetadata, IValidationContext validationContext)
        {
            // A null property collection is replaced by the empty one, so each lookup below
            // returns its default.
            var properties = await validationContext.Cache.GetPropertiesAsync(sourceMetadata.ObjectType, sourceMetadata.UniqueId, sourceMetadata.ScreenUniqueId).ConfigureAwait(false) ?? PropertyInfoCollection.Empty;

            string udtType = properties.GetPropertyValueOrDefault("UdtType", string.Empty);
            string dataType = properties.GetPropertyValueOrDefault("DataType", string.Empty);

            PrimitiveType primitiveType = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(dataType);
            string strDimension = properties.GetPropertyValueOrDefault("Dimension", string.Empty);
            // Any non-empty Dimension value marks the variable as an array, and VariableType is
            // then reported as Unknown instead of the primitive type.
            bool isArray = !string.IsNullOrEmpty(strDimension);
            // The result of the lookup is discarded; a missing IsUdtArray leaves the flag false.
            _ = properties.TryGetPropertyValue("IsUdtArray", out bool isUdtArray);
            string udtElementType = None;
            string baseDataType;
            string baseType;
            // For a UDT array the base types describe the element: the element type comes from the
            // variable-type cache, and its primitive name is used when it is primitive, otherwise
            // Unknown.
            if (isUdtArray)
            {
                string elementType = await GetArrayElementType(validationContext, dataType).ConfigureAwait(false);
                udtElementType = VariableType.IsPrimitiveType(elementType) ? PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(elementType).ToString() : PrimitiveType.Unknown.ToString();
                baseDataType = elementType;
                baseType = udtElementType;
            }
            else
            {
                // For anything else the base data type is the variable's own data type, with the
                // primitive name or Unknown as its base type.
                baseDataType = dataType;
                baseType = VariableType.IsPrimitiveType(dataType) ? PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(dataType).ToString() : PrimitiveType.Unknown.ToString();
            }

            // DataType always holds the raw data type, while BaseDataType holds the element type
            // only for UDT arrays.
            return new TextScriptVariableObjectInfo
            {
                ObjectType = bindingSourceInfo.ObjectType.ToString(),
                ObjectFullName = bindingSourceInfo.ObjectFullName,
                IsArray = isArray,
                VariableType = isArray ? PrimitiveType.Unknown.ToString() : primitiveType.ToString(),
                ArrayDimension = strDimension,
                IsUdtArray = isUdtArray,
                IsUdtStructure = properties.TryGetPropertyValue("IsUdtStructure", out bool isUdtType) && isUdtType,
                UdtType = PropertyTypeMapper.ConvertVariableTypeToPrimitiveType(udtType).ToString(),
                DataType = dataType,
                IsArrayElement = properties.GetPropertyValueOrDefault("IsArrayElement", false),
                UdtElementType = udtElementType,
                BaseDataType = baseDataType,
                BaseType = baseType,
            };
        }

        /// <summary>
        /// Reads the full variable-type list with CancellationToken.None, so cancelling the
        /// caller's request does not stop this read.
        /// </summary>
        private static async Task<string> GetArrayElementType(IValidationContext validationContext, string dataType)
        {
            var allVariableTypes = await validationContext.VariableTypeCache.GetAllVariableTypesAsync(CancellationToken.None).ConfigureAwait(false);
            return allVariableTypes.GetArrayElementType(dataType);
        }

        /// <summary>
        /// Graphic objects get a block-trend-specific result or the general one, chosen by metadata
        /// subtype.
        /// </summary>
        private static async Task<TextScriptGraphicObjectInfo> GetTextScriptGraphicObjectInfoAsync(BindingSourceInfo bindingSourceInfo, ObjectMetadata sourceMetadata, IValidationContext validationContext)
        {
            var properties = await validationContext.Cache.GetPropertiesAsync(bindingSourceInfo.ObjectType, sourceMetadata.UniqueId, sourceMetadata.ScreenUniqueId).ConfigureAwait(false) ?? PropertyInfoCollection.Empty;
            // A block trend without a readable Channels value gets 0 channels and an empty name
            // list.
            if (sourceMetadata.SubType == CodeGeneration.GraphicObjects.BlockTrend)
            {
                int channelsCount = properties.TryGetPropertyValue(nameof(BlockTrend.Channels), out int channel) ? channel : 0;
                return new TextScriptBlockTrendObjectInfo
                {
                    ObjectType = bindingSourceInfo.ObjectType.ToString(),
                    ObjectFullName = bindingSourceInfo.ObjectFullName,
                    ObjectSubType = sourceMetadata.SubType,
                    ChannelsCount = channelsCount,
                    ChannelNames = GetChannelNames(channelsCount),
                };
            }

            // IsSystem is true only when the property exists and holds true.
            return new TextScriptGraphicObjectInfo
            {
                ObjectType = bindingSourceInfo.ObjectType.ToString(),
                ObjectFullName = bindingSourceInfo.ObjectFullName,
                ObjectSubType = sourceMetadata.SubType,
                IsSystem = properties.TryGetPropertyValue(nameof(ScreenDesign.GraphicObject.IsSystem), out bool isSystem) && isSystem,
            };
        }

        /// <summary>
        /// Equipment details only say whether property saving is supported for the equipment's
        /// internal name.
        /// </summary>
        private static async Task<TextScriptEquipmentObjectInfo> GetTextScriptEquipmentObjectInfoAsync(BindingSourceInfo bindingSourceInfo, ObjectMetadata sourceMetadata, IValidationContext validationContext)
        {
            var properties = await validationContext.Cache.GetPropertiesAsync(bindingSourceInfo.ObjectType, sourceMetadata.UniqueId, sourceMetadata.ScreenUniqueId).ConfigureAwait(false) ?? PropertyInfoCollection.Empty;
            string internalName = string.Empty;
            // Without an InternalName property the empty string is looked up in the supported set
            // instead.
            if (properties.TryGetPropertyValue(InternalName, out string equipmentType))
            {
                internalName = equipmentType;
            }

            // Unlike the other builders, type and full name come from metadata, not from the
            // binding source info.
            return new TextScriptEquipmentObjectInfo
            {
                ObjectType = sourceMetadata.ObjectType.ToString(),
                ObjectFullName = sourceMetadata.ObjectFullName,
                SupportPropertiesSave = ScriptBlockHelper.SupportedSaveActionsEquipmentInternalNames.Contains(internalName),
            };
        }

        /// <summary>
        /// Names are 1-based: 3 gives Channel1, Channel2, Channel3, and 0 gives an empty list; a
        /// negative count would throw from the list capacity.
        /// </summary>
        private static IList<string> GetChannelNames(int numOfChannels)
        {
            var channels = new List<string>(numOfChannels);
            for (int i = 1; i <= numOfChannels; i++)
            {
                channels.Add("Channel" + i);
            }

            return channels;
        }

        /// <summary>
        /// Returns null when either input is null or no property is named, so object-only
        /// expressions carry no property info.
        /// </summary>
        private static async Task<TextScriptPropertyInfo> GetTextScriptPropertyInfoAsync(BindingSourceInfo bindingSourceInfo, ObjectMetadata sourceMetadata, IValidationContext validationContext)
        {
            if (bindingSourceInfo == null || sourceMetadata == null || string.IsNullOrEmpty(bindingSourceInfo.PropertyFullName))
            {
                return null;
            }

            // Starts as undefined and not bindable; this object is returned unchanged when no
            // definition exists or the property is unavailable for this object.
            var textScriptPropertyInfo = new TextScriptPropertyInfo
            {
                PropertyFullName = bindingSourceInfo.PropertyFullName,
                Bindable = None,
                IsUndefined = true,
            };

            var propDef = PropertyHelper.PropertyDefinitionStore.GetPropertyDefinition(sourceMetadata.ObjectType, sourceMetadata.SubType, bindingSourceInfo.PropertyFullName, validationContext.StoreInfo);
            if (propDef == null)
            {
                return textScriptPropertyInfo;
            }

            if (!await BindingFactory.IsPropertyAvailableAsync(bindingSourceInfo, sourceMetadata, validationContext).ConfigureAwait(false))
            {
                return textScriptPropertyInfo;
            }

            // From here the property is defined, and its type is resolved against this object's
            // metadata.
            textScriptPropertyInfo.IsUndefined = false;
            var propertyType = await ExpressionHelper.GetPropertyTypeByObjectMetadataInfo(bindingSourceInfo.PropertyFullName, sourceMetadata, validationContext).ConfigureAwait(false);
            textScriptPropertyInfo.PropertyType = propertyType.ToString();

            // Bindability: NotApplicable write mode gives ReadOnly only if the property may act as
            // a binding source, and None otherwise.
            if (propDef.WriteMode == WriteMode.NotApplicable)
            {
                if (propDef.AllowAsBindingSource)
                {
                    textScriptPropertyInfo.Bindable = ReadOnly;
                }
            }
            else
            {
                // With a write mode, OneWayToSource gives ReadOnly and TwoWay gives ReadWrite; any
                // other mode falls back to ReadOnly or None by AllowAsBindingSource.
                textScriptPropertyInfo.Bindable = propDef.SupportedBindingMode switch
                {
                    BindingMode.OneWayToSource => ReadOnly,
                    BindingMode.TwoWay => ReadWrite,
                    _ => propDef.AllowAsBindingSource ? ReadOnly : textScriptPropertyInfo.Bindable,
                };
            }

            // Non-brush properties return the base info; brush properties are copied into a
            // subclass that adds two brush flags.
            if (!BrushTypes.IsBrush(propDef.PropertyType))
            {
                return textScriptPropertyInfo;
            }

            var (isSolidBrush, isColorIndex) = await GetBrushProperties(bindingSourceInfo, sourceMetadata, validationContext).ConfigureAwait(false);
            return new BrushPropertyInfo
            {
                PropertyFullName = textScriptPropertyInfo.PropertyFullName,
                Bindable = textScriptPropertyInfo.Bindable,
                IsUndefined = textScriptPropertyInfo.IsUndefined,
                PropertyType = textScriptPropertyInfo.PropertyType,
                IsSolidBrush = isSolidBrush,
                IsColorIndex = isColorIndex,
            };
        }

        /// <summary>
        /// Reads brush sub-properties by appending a suffix to the property path, e.g. a property P
        /// is read as P.Type and P.Color.ColorIndexEnabled.
        /// </summary>
        private static async Task<(bool IsSolidBrush, bool IsColorIndex)> GetBrushProperties(BindingSourceInfo bindingSourceInfo, ObjectMetadata sourceMetadata, IValidationContext validationContext)
        {
            var properties = await validationContext.Cache.GetPropertiesAsync(bindingSourceInfo.ObjectType, sourceMetadata.UniqueId, sourceMetadata.ScreenUniqueId).ConfigureAwait(false) ?? PropertyInfoCollection.Empty;
            // Counts as solid only when the stored Type value exists and equals 1; a missing value
            // gives false.
            bool isSolidBrush = properties.TryGetPropertyValue(bindingSourceInfo.PropertyFullName + ".Type", out int type) && type == 1;
            bool isColorIndex = properties.TryGetPropertyValue(bindingSourceInfo.PropertyFullName + ".Color.ColorIndexEnabled",  out bool colorIndexEnabled) && colorIndexEnabled;
            return (isSolidBrush, isColorIndex);
        }

        /// <inheritdoc/>
        public async Task<TextScriptPreVariableCreationInfo> GetPreVariableCreationInfoAsync(string inputText, bool isLocal, Context context, CancellationToken cancellationToken)
        {
            // Tells the caller what an entered name already refers to before a variable is
            // created.
            if (context == null)
            {
                throw Exceptions.ArgumentNull(nameof(context));
            }

            // Empty or null text reports None without any lookup.
            if (string.IsNullOrEmpty(inputText))
            {
                return new TextScriptPreVariableCreationInfo { Type = TextScriptService.None };
            }

            // The local path looks only for a local variable with that name in this screen;
            // folders are not checked.
            if (isLocal)
            {
                var localVariableService = this._serviceFactory.GetService<ILocalVariableService>(context.StoreInfo, context.ScreenId);
                NameIdPair folderExist = await localVariableService.GetIdsByNamesAsync<LocalVariable>(new[] { inputText }, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
                return new TextScriptPreVariableCreationInfo { Type = folderExist != null ? TextScriptService.LocalVariable : TextScriptService.None };
            }

            // The global path checks folders first, so a name matching both a folder and a
            // variable reports Folder.
            var variableService = this._serviceFactory.GetService<IVariableService>(context.StoreInfo);
            NameIdPair folderCheck = await variableService.GetIdsByNamesAsync<VariableFolder>(new[] { inputText }, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            if (folderCheck != null)
            {
                return new TextScriptPreVariableCreationInfo { Type = TextScriptService.Folder };
            }

            // Matches FullName exactly; when nothing matches, FirstOrDefault yields Guid.Empty,
            // which is reported as None.
            var exists = await variableService.GetByFilterAsync<Variable, Guid>(x => x.FullName == inputText, x => x.UniqueId, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            return new TextScriptPreVariableCreationInfo { Type = exists != Guid.Empty ? TextScriptService.Variable : TextScriptService.None };
        }

        /// <inheritdoc/>
        public async Task<IDictionary<Guid, string>> GetObjectModifiedInfoAsync(BindingSourcesModifiedEventArgs bindingSourcesModifiedEventArgs, CancellationToken cancellationToken)
        {
            // Read once so every screen in this call uses the same mode.
            var isTextScriptMode = ScriptModeConfiguration.IsTextScriptMode;
            var modifiedInfo = new Dictionary<Guid, string>();
            // Only bindings whose target is a block are considered, grouped by target screen; a
            // null screen id falls under Guid.Empty.
            var entries = bindingSourcesModifiedEventArgs.ModifiedBindings.Where(b => b.BindingTarget.ObjectType == ObjectType.Block)
                .GroupBy(b => b.BindingTarget.ScreenId ?? Guid.Empty);
            foreach (var entry in entries)
            {
                var screenId = entry.Key;
                var scriptService = this._serviceFactory.GetService<IScriptService>(bindingSourcesModifiedEventArgs.StoreInfo, screenId);
                // Rename entries keyed by target block id, built from the sources of each binding
                // in this screen.
                IMultiValueDictionary<Guid, TextScriptRenameInfo> targetIds = GroupRenamingInfoByTargetIds(bindingSourcesModifiedEventArgs, entry);

                // Blocks are loaded so that each one can be mapped to its parent section.
                var scriptBlocks = await scriptService.GetByIdsAsync(targetIds.Keys.ToList(), cancellationToken).ConfigureAwait(true);
                // Keyed by section, so rename entries from several blocks in one section merge
                // into one set and duplicates collapse.
                var targetSections = new Dictionary<IScriptSection, HashSet<TextScriptRenameInfo>>();
                foreach (var scriptBlock in scriptBlocks)
                {
                    AddToTextScriptRenameInfo(scriptBlock, targetSections, targetIds);
                }

                if (targetSections.Count > 0)
                {
                    // Section indices are positions in the sequence returned here, counted over
                    // all sections, not only the affected ones.
                    var allSections = await scriptService.GetSectionsAsync(cancellationToken).ConfigureAwait(true);
                    var scriptSectionData = new ScriptSectionAdditionalData
                                            {
                                                SectionsToInclude = new HashSet<int>(),
                                                AdditionalDataName = RenameInfo,
                                                AdditionalData = new Dictionary<int, object>(),
                                            };
                    int index = 0;
                    foreach (var section in allSections)
                    {
                        if (targetSections.TryGetValue(section, out var renameItems))
                        {
                            // In text-script mode every affected section is included, even with an
                            // empty rename set; otherwise it needs at least one rename and a
                            // non-empty text script.
                            if (isTextScriptMode || (renameItems.Any() && !string.IsNullOrEmpty(section.ExtraInfo?.TextScript)))
                            {
                                scriptSectionData.SectionsToInclude.Add(index);
                                scriptSectionData.AdditionalData.Add(index, renameItems);
                            }
                        }

                        index++;
                    }

                    // Screens with no included section get no entry in the result.
                    if (scriptSectionData.SectionsToInclude.Any())
                    {
                        string json = await scriptService.GetSerializeAsStringAsync(scriptSectionData).ConfigureAwait(false);
                        modifiedInfo.Add(screenId, json);
                    }
                }
            }

            return modifiedInfo;
        }

        /// <inheritdoc/>
        public async Task<IDictionary<Guid, string>> GetLegacyObjectRenamedInfoAsync(AllLegacyTextScriptRenameInfo allLegacyTextScriptRenameInfo, StoreInfo storeInfo, CancellationToken cancellationToken)
        {
            // Legacy renames arrive already keyed by screen id and section index, so no binding
            // lookup is needed.
            var modifiedInfo = new Dictionary<Guid, string>();

            if (allLegacyTextScriptRenameInfo == null)
            {
                return modifiedInfo;
            }

            // The argument is enumerated through an explicit cast to a dictionary keyed by screen
            // id.
            foreach (KeyValuePair<Guid, LegacyTextScriptRenameInfo> screenRenameInfo in (Dictionary<Guid, LegacyTextScriptRenameInfo>)allLegacyTextScriptRenameInfo)
            {
                Guid screenId = screenRenameInfo.Key;
                var scriptService = this._serviceFactory.GetService<IScriptService>(storeInfo, screenId);
                LegacyTextScriptRenameInfo sectionRenameInfo = screenRenameInfo.Value;
                // Screens without rename entries are skipped before their sections are loaded.
                if (sectionRenameInfo.Count == 0)
                {
                    continue;
                }

                var allSections = await scriptService.GetSectionsAsync(cancellationToken).ConfigureAwait(true);
                var scriptSectionData = new ScriptSectionAdditionalData
                                        {
                                            SectionsToInclude = new HashSet<int>(),
                                            AdditionalDataName = RenameInfo,
                                            AdditionalData = new Dictionary<int, object>(),
                                        };
                int index = 0;
                foreach (var section in allSections)
                {
                    // Rename entries are matched to section positions; an index with no section at
                    // that position is never reached and is ignored.
                    if (sectionRenameInfo.TryGetValue(index, out var renameItems))
                    {
                        if (renameItems.Count > 0)
                        {
                            // A section is included only when it has rename items and a non-empty
                            // text script.
                            if (!string.IsNullOrEmpty(section.ExtraInfo?.TextScript))
                            {
                                scriptSectionData.SectionsToInclude.Add(index);
                                scriptSectionData.AdditionalData.Add(index, renameItems);
                            }
                        }
                    }

                    index++;
                }

                if (scriptSectionData.SectionsToInclude.Any())
                {
                    string json = await scriptService.GetSerializeAsStringAsync(scriptSectionData).ConfigureAwait(false);
                    modifiedInfo.Add(screenId, json);
                }
            }

            return modifiedInfo;
        }

        /// <inheritdoc/>
        public async Task<IDictionary<Guid, string>> GetSectionInfoByIndexAsync(TextScriptToBlockConversionInfo textScriptToBlockConversionInfo, StoreInfo storeInfo, CancellationToken cancellationToken)
        {
            // Returns, per screen, the JSON listing which requested section indices hold text
            // scripts.
            var sectionsInfo = new Dictionary<Guid, string>();

            if (textScriptToBlockConversionInfo == null)
            {
                return sectionsInfo;
            }

            foreach (var scriptIndex in textScriptToBlockConversionInfo)
            {
                var scriptService = this._serviceFactory.GetService<IScriptService>(storeInfo, scriptIndex.Key);
                // Converting to a set removes repeated indices before matching.
                var sectionIndices = scriptIndex.Value.ToHashedSet();

                if (sectionIndices.Count == 0)
                {
                    continue;
                }

                var allSections = await scriptService.GetSectionsAsync(cancellationToken).ConfigureAwait(true);
                // Only the index set is serialized here; no additional data name or payload is
                // attached.
                var scriptSectionData = new ScriptSectionAdditionalData
                                        {
                                            SectionsToInclude = new HashSet<int>(),
                                        };
                int index = 0;
                foreach (var section in allSections)
                {
                    if (sectionIndices.Contains(index))
                    {
                        // Requested indices whose sections have no text script are left out.
                        if (!string.IsNullOrEmpty(section.ExtraInfo?.TextScript))
                        {
                            scriptSectionData.SectionsToInclude.Add(index);
                        }
                    }

                    index++;
                }

                if (scriptSectionData.SectionsToInclude.Any())
                {
                    string json = await scriptService.GetSerializeAsStringAsync(scriptSectionData).ConfigureAwait(false);
                    sectionsInfo.Add(scriptIndex.Key, json);
                }
            }

            return sectionsInfo;
        }

        /// <summary>
        /// The first block of a section creates its entry even when that block has no renames, so a
        /// section can be keyed with an empty set; later blocks of the section add to the same set.
        /// </summary>
        private static void AddToTextScriptRenameInfo(ScriptBlock scriptBlock, Dictionary<IScriptSection, HashSet<TextScriptRenameInfo>> targetSections, IMultiValueDictionary<Guid, TextScriptRenameInfo> targetIds)
        {
            var section = scriptBlock.GetParentSection();
            // An empty set still counts: in text-script mode the caller includes that section
            // anyway.
            if (!targetSections.TryGetValue(section, out var renameItems))
            {
                renameItems = new HashSet<TextScriptRenameInfo>();
                if (targetIds.TryGetValue(scriptBlock.UniqueId, out var textScriptRenameInfos))
                {
                    renameItems.AddRange(textScriptRenameInfos);
                }

                targetSections.Add(section, renameItems);
            }
            else
            {
                if (targetIds.TryGetValue(scriptBlock.UniqueId, out var textScriptRenameInfos))
                {
                    renameItems.AddRange(textScriptRenameInfos);
                }
            }
        }

        /// <summary>
        /// For each binding, collects rename entries for its sources and stores them under the
        /// target block id, even when the list is empty.
        /// </summary>
        private static IMultiValueDictionary<Guid, TextScriptRenameInfo> GroupRenamingInfoByTargetIds(BindingSourcesModifiedEventArgs bindingSourcesModifiedEventArgs, IGrouping<Guid, Binding> entry)
        {
            var targetIds = new MultiValueDictionary<Guid, TextScriptRenameInfo>();
            foreach (var bindingInfo in entry)
            {
                var renameItems = new List<TextScriptRenameInfo>();
                foreach (var source in bindingInfo.BindingSources)
                {
                    // Sources without an object id are skipped. When a parent rename is found, the
                    // source's own name change is not checked, so a variable whose folder and own
                    // name both changed yields only the folder entry.
                    if ((!source.ObjectId.HasValue) || IsParentRename(bindingSourcesModifiedEventArgs, source, renameItems))
                    {
                        continue;
                    }

                    // A null result means this source was not renamed in this change.
                    var nameChangeInfo = bindingSourcesModifiedEventArgs.NameChangeInfo.GetNameChange(source.ObjectType, source.ObjectId.Value);
                    if (nameChangeInfo != null)
                    {
                        renameItems.Add(new TextScriptRenameInfo(source.ObjectType, nameChangeInfo.OldName, nameChangeInfo.NewName));
                    }
                }

                targetIds.AddRange(bindingInfo.BindingTarget.ObjectId, renameItems);
            }

            return targetIds;
        }

        /// <summary>
        /// Records renames of a variable's parents and returns true if any were found; only
        /// variables and local variables with at least one parent id qualify.
        /// </summary>
        private static bool IsParentRename(BindingSourcesModifiedEventArgs bindingSourcesModifiedEventArgs, BindingSource source, List<TextScriptRenameInfo> renameItems)
        {
            bool isParentRename = false;
            bool isLocalVariable = source.ObjectType == ObjectType.LocalVariable;
            if ((!isLocalVariable && source.ObjectType != ObjectType.Variable) || source.ParentIds == null || !source.ParentIds.Any())
            {
                return false;
            }

            // Global variables check parent folders first, and any renamed folder ends the check
            // with true; local variables skip this step.
            if (!isLocalVariable)
            {
                // Every renamed parent folder is added, not only the first one found.
                source.ParentIds.ForEach(parentId =>
                {
                    var nameChang = bindingSourcesModifiedEventArgs.NameChangeInfo.GetNameChange(ObjectType.VariableFolder, parentId);
                    if (nameChang == null)
                    {
                        return;
                    }

                    renameItems.Add(new TextScriptRenameInfo(ObjectType.VariableFolder, nameChang.OldName, nameChang.NewName));
                    isParentRename = true;
                });
            }

            if (isParentRename)
            {
                return isParentRename;
            }

            // Next, parents are checked as variables of the same kind, local or global, and every
            // renamed one is added.
            source.ParentIds.ForEach(parentId =>
            {
                var nameChang = bindingSourcesModifiedEventArgs.NameChangeInfo.GetNameChange(isLocalVariable ? ObjectType.LocalVariable : ObjectType.Variable, parentId);
                if (nameChang == null)
                {
                    return;
                }

                renameItems.Add(new TextScriptRenameInfo(isLocalVariable ? ObjectType.LocalVariable : ObjectType.Variable, nameChang.OldName, nameChang.NewName));
                isParentRename = true;
            });

            return isParentRename;
        }

        /// <inheritdoc/>
        public async Task<IMultiValueDictionary<int, TextScriptValidationItemInfo>> GetErrorsInfoAsync(ICollection<int> scriptIndices, Context context, CancellationToken cancellationToken)
        {
            if (context == null)
            {
                throw Exceptions.ArgumentNull(nameof(context));
            }

            // A validation service is created per call for the context's store.
            var service = this._validationServiceFactory.CreateValidationService(context.StoreInfo);
            var result = new MultiValueDictionary<int, TextScriptValidationItemInfo>();

            var validationModels = await service.GetTextScriptValidationErrorsAsync(scriptIndices, context.ScreenId, cancellationToken).ConfigureAwait(false);

            // Errors are grouped by script index, and models without an index are dropped.
            foreach (var validationModelByScriptIndex in validationModels.GroupBy(x => x.ScriptIndex))
            {
                if (validationModelByScriptIndex.Key.HasValue)
                {
                    var integer = validationModelByScriptIndex.Key.Value;

                    // Each model is converted by the message helper, and all errors for one index
                    // are stored under that key.
                    result.AddRange(integer, validationModelByScriptIndex.Select(TextScriptMessageHelper.GetErrorInfo).ToArray());
                }
            }

            return result;
        }
    }
}
