/*
 * Converts legacy binding descriptions, held as nested string-keyed dictionaries, into
 * BindingEntity records with BindingSourceEntity children and binding text in the new syntax.
 * ConvertToIntermediateBinding creates the entity with a fresh ID, target data, binding type and
 * first mode; ConvertToBinding then passes it with the raw dictionary to FillBindingSourceInfo.
 * That method normalizes the source data, dispatches on binding type to one Fill method that
 * writes BindingText and builds sources, then trims stray dots, downgrades unsupported two-way
 * modes and resolves converters. Most methods share the migration cache of legacy names and IDs,
 * the property definition store and the optional screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.ConverterManagement;
using Domain.Core.Intellisense.Internals;
using Domain.Core.PropertySystem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.Extensions.DependencyInjection;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    internal class LegacyBindingParser
    {
        /// <summary>
        /// Same object as the context's Cache; it looks up migrated items by legacy name or
        /// LegacyId, and callers read UniqueId and ParentIds from the results.
        /// </summary>
        private readonly MigrationBindingCache _legacyIdMappingCache;
        private readonly MigrationContext _migrationContext;
        private readonly PropertyObject _screen;
        private readonly IPropertyDefinitionStore _propertyDefinitionStore;
        /// <summary>
        /// Full property names defined for AlarmGroup objects; together with the group names below,
        /// they are handed to LegacyExpressionReWriter on every expression conversion.
        /// </summary>
        private readonly HashSet<string> _alarmGroupPropertyNames;
        private readonly HashSet<string> _alarmGroupNames;

        /// <summary>
        /// Both hash sets and the definition store are resolved once here, so the cache must
        /// already hold the migrated alarm groups before the parser is created. The screen may be
        /// omitted, but Screen and ScreenRunTime targets, graphic object bindings and expressions
        /// that refer to screen-like objects dereference it.
        /// </summary>
        public LegacyBindingParser(MigrationContext migrationContext, PropertyObject screen = null)
        {
            _migrationContext = migrationContext;
            _legacyIdMappingCache = migrationContext.Cache;
            _screen = screen;
            _propertyDefinitionStore = _migrationContext.ServiceDependencies.ServiceProvider
                .GetService<IPropertyDefinitionStore>();
            _alarmGroupNames = migrationContext.Cache.GetAllItems(ObjectType.AlarmGroup).Select(x => x.FullName)
                .ToHashedSet();
            _alarmGroupPropertyNames = _propertyDefinitionStore.GetPropertyDefinitions(ObjectType.AlarmGroup)
                .Select(x => x.PropertyFullName).ToHashedSet();
        }

        /// <summary>
        /// Produces the binding entity without sources: a new Guid, the target object and property,
        /// the parsed binding type and a first guess at the mode. ParseBindingType throws
        /// ArgumentException for unknown types, and Enum.Parse throws for a Mode value that names
        /// no BindingMode.
        /// </summary>
        public IntermediateBinding
            ConvertToIntermediateBinding(
                ObjectType targetType,
                Guid targetObjectId,
                string targetObjectFullName,
                string targetPropertyName,
                IDictionary<string, object> bindingDictionary,
                string subType = null,
                IEnumerable<Guid> targetParentIdList = null)
        {
            var bindingEntity = new BindingEntity();

            var bindingType = ParseBindingType(bindingDictionary.GetStringValueOrEmpty("BindingType"));

            string parentIds = null;

            // Screen targets take the screen's own ID as their single parent; other targets join
            // the given parent IDs with commas, e.g. two parents give "id1,id2", and with no list
            // ParentIds stays null.
            if (targetType == ObjectType.Screen || targetType == ObjectType.ScreenRunTime)
            {
                parentIds = _screen.UniqueId.ToDbString();
            }
            else if (targetParentIdList != null)
            {
                parentIds = string.Join(",", targetParentIdList.Select(parent => parent.ToDbString()));
            }

            var bindingMode = BindingMode.OneWay;

            // The Source and ScanRate properties of a data variable are forced to one-way whatever
            // Mode the legacy data holds; any target without a Mode key also stays one-way.
            if (targetType == ObjectType.DataVariable && targetPropertyName is "Source" or "ScanRate")
            {
                bindingMode = BindingMode.OneWay;
            }
            else if (bindingDictionary.TryGetValue("Mode", out var bindingResult))
            {
                // Mode is read through ToString, so either a mode name string or a boxed enum
                // value works; the parse is case-sensitive.
                bindingMode = (BindingMode)Enum.Parse(typeof(BindingMode), bindingResult.ToString());

                // TwoWay survives only when the target property's definition exists and declares
                // TwoWay support; any other parsed mode is kept as is. FillBindingSourceInfo later
                // repeats this check against each source property.
                if (bindingMode == BindingMode.TwoWay)
                {
                    var definition =
                        _propertyDefinitionStore.GetPropertyDefinition(targetType, subType, targetPropertyName);

                    if (definition == null || definition.SupportedBindingMode is not BindingMode.TwoWay)
                    {
                        bindingMode = BindingMode.OneWay;
                    }
                }
            }

            bindingEntity.Id = Guid.NewGuid();
            // Null when the parser was built without a screen.
            bindingEntity.ScreenId = _screen?.UniqueId;
            bindingEntity.ObjectType = targetType;
            bindingEntity.BindingMode = bindingMode;
            bindingEntity.BindingType = bindingType;
            bindingEntity.ObjectFullName = targetObjectFullName;
            bindingEntity.ObjectId = targetObjectId;
            bindingEntity.PropertyFullName = targetPropertyName;
            bindingEntity.SubType = subType;
            bindingEntity.ParentIds = parentIds;

            // The returned wrapper holds the same dictionary instance, so the second step reads
            // the data exactly as passed in.
            return new IntermediateBinding(bindingEntity, bindingDictionary, _screen);
        }

        /// <summary>
        /// Runs both steps in one call; the parentIds argument feeds the target parent list of the
        /// first step.
        /// </summary>
        public BindingEntity ConvertToBinding(
            ObjectType targetType,
            Guid targetObjectId,
            string targetObjectFullName,
            string targetPropertyName,
            IDictionary<string, object> bindingDictionary,
            string subType = null,
            IEnumerable<Guid> parentIds = null)
        {
            var intermediateBinding = ConvertToIntermediateBinding(targetType, targetObjectId, targetObjectFullName,
                targetPropertyName, bindingDictionary, subType, parentIds);
            return ConvertToBinding(intermediateBinding);
        }

        /// <summary>
        /// Assigns the sources to the entity held by the wrapper and returns that same instance;
        /// the fill step may also rewrite its BindingText, BindingType, BindingMode and converter
        /// fields.
        /// </summary>
        public BindingEntity ConvertToBinding(IntermediateBinding intermediateBinding)
        {
            intermediateBinding.BindingEntity.BindingSources = FillBindingSourceInfo(
                intermediateBinding.BindingEntity,
                intermediateBinding.BindingDictionary);
            return intermediateBinding.BindingEntity;
        }

        /// <summary>
        /// Three legacy names map onto differently named types; any other string must parse as a
        /// BindingType name or an ArgumentException is thrown.
        /// </summary>
        private static BindingType ParseBindingType(string bindingType)
        {
            switch (bindingType)
            {
                case "LanguageTable":
                    return BindingType.LanguageTableText;
                case "Driver":
                    return BindingType.DriverTableText;
                case "DataLogging":
                    return BindingType.LogData;
                default:
                    if (!StringExtensions.TryParseToEnum(bindingType, out BindingType type))
                    {
                        throw new ArgumentException("Invalid binding type");
                    }

                    return type;
            }
        }

        /// <summary>
        /// panelDictionary is read only for LogData bindings, where it supplies the property path.
        /// </summary>
        public IList<BindingSourceEntity> FillBindingSourceInfo(BindingEntity binding,
            IDictionary<string, object> bindingDictionary, IDictionary<string, object> panelDictionary = null)
        {
            IDictionary<string, object> tempSourceDictionary;

            // A nested Source dictionary is used unchanged; otherwise a source dictionary is
            // synthesized from the flat legacy keys, and only that synthesized form gets the
            // indirect and recipe entries below.
            if (bindingDictionary.TryGetValue("Source", out var dict) &&
                dict is IDictionary<string, object> sourceDictionary)
            {
                tempSourceDictionary = sourceDictionary;
            }
            else
            {
                // Name and VariableName both come from SelectedObjectName, so variable and
                // non-variable Fill methods each find the object under the key they read.
                tempSourceDictionary = new Dictionary<string, object>
                {
                    {
                        "Name",
                        bindingDictionary.GetValueOrNull("SelectedObjectName")
                    },
                    {
                        "Property",
                        bindingDictionary.TryGetValue("Property", out var val)
                            ? PrimitiveValueConverter.ConvertToString(val)
                            : string.Empty
                    },
                    {
                        "VariableName",
                        bindingDictionary.GetValueOrNull("SelectedObjectName")
                    }
                };

                // For indirect array bindings an Expression is composed so FillVariableBindingText
                // takes its expression path. Example: SelectedObjectName "Tank1" with no Property
                // yields "Tank1.Value"; with Property "Level" it yields "Tank1.Level". TargetNode
                // is copied along for the prefixing done in ConvertExpressionToNewFormat.
                if (bindingDictionary.TryGetValue("Indirect", out var indirectVal) &&
                    PrimitiveValueConverter.TryConvert(indirectVal, out bool isArrayIndirectBinding) &&
                    isArrayIndirectBinding)
                {
                    tempSourceDictionary.Add("IsArrayIndirect", true);

                    object propertyName = tempSourceDictionary["Property"].ToString() == string.Empty
                        ? "Value"
                        : tempSourceDictionary["Property"];

                    tempSourceDictionary.Add("Expression",
                        string.Format("{0}.{1}", tempSourceDictionary["VariableName"], propertyName));
                    tempSourceDictionary.Add("TargetNode",
                        bindingDictionary.GetValueOrNull("TargetNode"));
                }

                // An explicit RecipeBindingIdentifier wins; otherwise TargetType "RecipeControl"
                // maps to the RecipeDataControl name, any other non-null TargetType to
                // IngredientDataControl, and a missing or null one to an empty string.
                // FillRecipeBindingText returns no sources when this value does not parse as a
                // RecipeBindingType.
                if (binding.BindingType == BindingType.Recipe)
                {
                    tempSourceDictionary["RecipeBindingIdentifier"] =
                        bindingDictionary.TryGetValue("RecipeBindingIdentifier", out var recipeType)
                            ? recipeType
                            : bindingDictionary.TryGetValue("TargetType", out var targetType) &&
                              targetType != null
                                ? (targetType.ToString() == "RecipeControl"
                                    ? ObjectType.RecipeDataControl.ToString()
                                    : ObjectType.IngredientDataControl.ToString())
                                : string.Empty;
                }
            }

            IList<BindingSourceEntity> bindingSources;

            // Each Fill method returns the sources and, in most cases, sets BindingText; binding
            // types without a case throw NotImplementedException.
            switch (binding.BindingType)
            {
                case BindingType.Variable:
                    bindingSources = FillVariableBindingText(binding, tempSourceDictionary);
                    break;
                case BindingType.Recipe:
                    bindingSources = FillRecipeBindingText(binding, tempSourceDictionary);
                    break;
                case BindingType.Alarm:
                    bindingSources = FillAlarmBindingText(binding, tempSourceDictionary, bindingDictionary);
                    break;
                case BindingType.GraphicObject:
                    bindingSources = FillGraphicObjectBindingText(binding, tempSourceDictionary);
                    break;
                case BindingType.Target:
                    bindingSources = FillTargetBindingText(binding, tempSourceDictionary);
                    break;
                case BindingType.LanguageTableText:
                    bindingSources = FillLanguageTableTextBindingText(binding, tempSourceDictionary);
                    break;
                case BindingType.DriverTableText:
                    bindingSources = FillDriverTableTextBindingText(binding, tempSourceDictionary);
                    break;
                case BindingType.LogData:
                    bindingSources = FillLoggingBindingText(binding, tempSourceDictionary, panelDictionary);
                    break;
                case BindingType.Expression:
                    bindingSources = FillExpressionBindingText(binding, tempSourceDictionary);
                    break;
                case BindingType.AlarmSummary:
                    bindingSources = FillAlarmSummaryBindingText(binding, tempSourceDictionary);
                    break;
                default:
                    throw new NotImplementedException("Other Binding types need to implement");
            }

            // Fill methods join parts with "." even when a part is empty, so leading and trailing
            // dots are cut here, e.g. "Tank1." becomes "Tank1"; a null text stays null.
            TrimInvalidCharsInBindingText(binding);

            // Any single source whose property does not support two-way binding downgrades the
            // whole binding; sources with a null property, such as language texts, are not
            // checked.
            foreach (var entity in bindingSources)
            {
                if (entity.PropertyFullName != null)
                {
                    SwitchToOneWayBindingIfNotSupported(binding, entity.ObjectType, entity.SubType,
                        entity.PropertyFullName);
                }
            }

            // Runs last so a bi-state or three-state converter can still force one-way mode after
            // the per-source checks.
            AddConverterOnlyIfSupported(binding, bindingDictionary);

            return bindingSources;
        }

        /// <summary>
        /// BindingId links the source to its binding, so binding.Id must already be set, as
        /// ConvertToIntermediateBinding does.
        /// </summary>
        internal static BindingSourceEntity CreateNewSource(BindingEntity binding, ObjectType type)
        {
            return new BindingSourceEntity
            {
                Id = Guid.NewGuid(),
                BindingId = binding.Id,
                ObjectType = type
            };
        }

        /// <summary>
        /// Walks the whole tree depth-first. For every identifier that yields a prefix, the prefix
        /// is inserted before each whole-word occurrence of that identifier in bindingText. If an
        /// identifier appears more than once in the tree, occurrences already prefixed are skipped.
        /// </summary>
        private static void CheckTerminalNodeAndUpdateForScreen(ScriptNode node, ref string bindingText)
        {
            foreach (var childNode in node.Children)
            {
                if (childNode is IdentifierNameNode identifierNameNode)
                {
                    // An empty or null prefix leaves the text as it is; the recursive call below
                    // still visits this node's children.
                    var prefix = identifierNameNode.GetPrefixForGraphicObjectBinding();
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        bindingText =
                            InsertPrefixBeforeObjectName(bindingText, identifierNameNode.ToIdentifierString(), prefix);
                    }
                }

                CheckTerminalNodeAndUpdateForScreen(childNode.As<ScriptNode>(), ref bindingText);
            }
        }

        /// <summary>
        /// Matches are taken from the original text, so match.Index refers to original positions
        /// and offset adds the lengths already inserted. Example: text "A+A", name "A", prefix
        /// "$S." gives an insert at 0, offset 3, then an insert at 2 + 3 = 5, producing
        /// "$S.A+$S.A". An occurrence already preceded by the prefix in the original text is
        /// skipped.
        /// </summary>
        private static string InsertPrefixBeforeObjectName(string bindingText, string objectFullName,
            string prefixToInsert)
        {
            // Regex.Escape keeps dots in a full name literal, and the \b anchors stop "A" from
            // matching inside "AB".
            var objectName = @"\b" + Regex.Escape(objectFullName) + @"\b";
            var match = Regex.Match(bindingText, objectName);
            var updatedBindingText = bindingText;
            var offset = 0;
            while (match.Success)
            {
                if (!bindingText.Substring(0, match.Index).EndsWith(prefixToInsert, StringComparison.Ordinal))
                {
                    updatedBindingText = updatedBindingText.Insert(match.Index + offset, prefixToInsert);
                    offset += prefixToInsert.Length;
                }

                match = match.NextMatch();
            }

            return updatedBindingText;
        }

        /// <summary>
        /// Two paths: a non-empty Expression that is not a plain number is parsed as an expression;
        /// otherwise a single variable source is built. A numeric Expression such as "42" is taken
        /// as a legacy variable ID and used only as a fallback lookup; with no Expression the ID
        /// stays -1, meaning none.
        /// </summary>
        private IList<BindingSourceEntity> FillVariableBindingText(BindingEntity binding,
            IDictionary<string, object> sourceDictionary)
        {
            var variableId = -1L;

            IList<BindingSourceEntity> bindingSources = new List<BindingSourceEntity>();

            if (sourceDictionary.TryGetValue("Expression", out var expressionObj) &&
                !string.IsNullOrEmpty(expressionObj?.ToString()) &&
                !PrimitiveValueConverter.TryConvert(expressionObj, out variableId))
            {
                bool isArrayIndirect;
                object targetNodeObj = null;
                // TargetNode is forwarded only when IsArrayIndirect converts to true.
                if (sourceDictionary.TryGetValue("IsArrayIndirect", out var isArrayIndirectObj) &&
                    PrimitiveValueConverter.TryConvert(isArrayIndirectObj, out isArrayIndirect) &&
                    isArrayIndirect)
                {
                    if (sourceDictionary.TryGetValue("TargetNode", out var targetNodeobj))
                    {
                        targetNodeObj = targetNodeobj;
                    }
                }

                bindingSources = GetExpressionBindingSources(binding, expressionObj, targetNodeObj);
            }
            else
            {
                var propertyDefinitionStore =
                    _migrationContext.ServiceDependencies.ServiceProvider
                        .GetService<IPropertyDefinitionStore>();
                var propertyDefinition = propertyDefinitionStore.GetPropertyDefinition(binding.ObjectType,
                    binding.SubType, binding.PropertyFullName);
                // When the target property binds to the object itself, no property segment is
                // added to either the source or the binding text.
                var isBindingPropertyValueAString = propertyDefinition?.BindingMetadata?.BindToObject == true;

                var bindingSourceEntity =
                    CreateVariableBindingSourceEntity(binding, sourceDictionary, isBindingPropertyValueAString,
                        variableId);

                // Example: VariableName "Tank1" and Property "Level" give "Tank1.Level"; with
                // BindToObject the text is just "Tank1". An empty variable name leaves BindingText
                // unchanged, though the source is still added.
                if (!string.IsNullOrEmpty(bindingSourceEntity.ObjectFullName))
                {
                    binding.BindingText = string.IsNullOrEmpty(bindingSourceEntity.PropertyFullName) ||
                                          isBindingPropertyValueAString
                        ? bindingSourceEntity.ObjectFullName
                        : bindingSourceEntity.ObjectFullName + "." + bindingSourceEntity.PropertyFullName;
                }

                bindingSources.Add(bindingSourceEntity);
            }

            // The binding type switches to LanguageTableText after the variable sources are built,
            // so they stay variable sources; Convert.ToBoolean throws for a string that is not a
            // boolean.
            if (sourceDictionary.TryGetValue("IsLanguageTable", out var isLanguageTableObj) &&
                Convert.ToBoolean(isLanguageTableObj, CultureInfo.InvariantCulture))
            {
                binding.BindingType = BindingType.LanguageTableText;
            }

            return bindingSources;
        }

        /// <summary>
        /// The property defaults to "Value" when empty, except for object bindings, where it stays
        /// unset. The name lookup comes first, and the legacy ID lookup runs only when that fails
        /// and an ID was given; an unresolved variable gets no ObjectId or ParentIds.
        /// </summary>
        private BindingSourceEntity CreateVariableBindingSourceEntity(BindingEntity binding,
            IDictionary<string, object> sourceDictionary,
            bool isBindToObject, long variableId)
        {
            var bindingSourceEntity = CreateNewSource(binding, ObjectType.DataVariable);
            bindingSourceEntity.ObjectFullName = sourceDictionary.GetStringValueOrEmpty("VariableName");

            if (!isBindToObject)
            {
                bindingSourceEntity.PropertyFullName = sourceDictionary.GetStringValueOrEmpty("Property");
                if (string.IsNullOrEmpty(bindingSourceEntity.PropertyFullName))
                {
                    bindingSourceEntity.PropertyFullName = "Value";
                }
            }

            var item = _legacyIdMappingCache.GetItemIdByName(ObjectType.DataVariable,
                bindingSourceEntity.ObjectFullName, null);
            if (item == null && variableId != -1L)
            {
                item = _legacyIdMappingCache.GetItemById(ObjectType.DataVariable, new LegacyId(variableId), null);
            }

            if (item != null)
            {
                bindingSourceEntity.ObjectId = item.UniqueId;

                var parents = item.ParentIds.Select(parent => parent.ToDbString());
                // Parent IDs become one comma-separated string in database format.
                bindingSourceEntity.ParentIds = string.Join(",", parents);
            }

            return bindingSourceEntity;
        }

        /// <summary>
        /// A missing or empty Expression yields no sources and leaves BindingText unchanged.
        /// </summary>
        private IList<BindingSourceEntity> FillExpressionBindingText(BindingEntity binding,
            IDictionary<string, object> sourceDictionary)
        {
            if (!sourceDictionary.TryGetValue("Expression", out var expressionObj) ||
                string.IsNullOrEmpty(expressionObj?.ToString()))
            {
                return new List<BindingSourceEntity>();
            }

            return GetExpressionBindingSources(binding, expressionObj);
        }

        /// <summary>
        /// The converted text becomes BindingText before parsing; the parser then lists the sources
        /// it references, and their metadata is fetched in batches by type. Each parsed source
        /// becomes one entity, filled first from the screen tree for screen-like types and then
        /// from cache metadata when present.
        /// </summary>
        private IList<BindingSourceEntity> GetExpressionBindingSources(
            BindingEntity binding,
            object expressionObj,
            object targetNode = null)
        {
            var newExpression = ConvertExpressionToNewFormat(expressionObj.ToString(), targetNode);

            List<BindingSourceEntity> bindingSources = new List<BindingSourceEntity>();
            // May be null when ConvertExpressionToNewFormat returns null.
            binding.BindingText = newExpression;

            var bindingTextProcessor = _migrationContext.ServiceDependencies.ServiceProvider
                .GetService<IBindingTextParser>();
            var sourceInfos = bindingTextProcessor.ParseBindingExpression(binding.BindingType, binding.BindingText);
            var metaDataItems = GetBindingSourceMetaData(sourceInfos);

            bindingSources.AddRange(
                sourceInfos.Select(x =>
                {
                    var bindingSourceEntity = CreateNewSource(binding, x.ObjectType);
                    bindingSourceEntity.ObjectFullName = x.ObjectFullName;
                    bindingSourceEntity.PropertyFullName = x.PropertyFullName;

                    // Screen-like sources are matched by name against the screen and all its
                    // children, the first match winning, and take that object's actual type and
                    // subtype; ParentIds is the screen ID only for Screen-typed sources. This
                    // branch needs a screen.
                    if (x.ObjectType is ObjectType.Screen or ObjectType.MasterScreen or
                        ObjectType.MasterScreenRunTime or ObjectType.EmbeddedPanel)
                    {
                        var objectAndSubType = _screen.EnumerateSelfAndAllChildren()
                            .FirstOrDefault(o => o.Name == x.ObjectFullName);
                        if (objectAndSubType != null)
                        {
                            bindingSourceEntity.ObjectId = objectAndSubType.UniqueId;
                            bindingSourceEntity.SubType = objectAndSubType.SubType;
                            bindingSourceEntity.ObjectType = objectAndSubType.Type;
                            bindingSourceEntity.ScreenId = _screen.UniqueId;
                            bindingSourceEntity.ParentIds = x.ObjectType is ObjectType.Screen ? _screen.UniqueId.ToDbString() : null;
                        }
                    }

                    // Cache metadata, when found, overrides every field set above, including any
                    // screen-tree match; an empty parent list yields null ParentIds rather than an
                    // empty string.
                    if (!metaDataItems.TryGetValue(x, out var metaData))
                    {
                        return bindingSourceEntity;
                    }

                    bindingSourceEntity.ObjectType = metaData.ObjectType;
                    bindingSourceEntity.SubType = metaData.SubType;
                    bindingSourceEntity.ObjectId = metaData.UniqueId;
                    bindingSourceEntity.ObjectFullName = metaData.ObjectFullName;
                    bindingSourceEntity.ParentIds = metaData.ParentIds.Any()
                        ? string.Join(",", metaData.ParentIds)
                        : null;
                    bindingSourceEntity.ScreenId = metaData.ScreenUniqueId;

                    return bindingSourceEntity;
                }),
                0);

            return bindingSources;
        }

        /// <summary>
        /// Sources are grouped by object type so the cache is queried once per type, scoped to the
        /// current screen when there is one. Sources without metadata are left out of the result,
        /// so callers treat absence as unresolved.
        /// </summary>
        private IDictionary<BindingSourceInfo, ObjectMetadata> GetBindingSourceMetaData(
            ICollection<BindingSourceInfo> sourceInfos)
        {
            var bindingSourceInfos =
                new Dictionary<BindingSourceInfo, ObjectMetadata>(sourceInfos.Count);

            var groupedSourceInfosByType = ExpressionHelper.GroupSourceInfoByType(sourceInfos);
            foreach (var batch in groupedSourceInfosByType)
            {
                var sourceNames = ExpressionHelper.BuildSourceNamesFromLookup(batch.Key, batch.Value);

                var metaDataItems =
                    _migrationContext.Cache.GetObjectMetadataAsync(batch.Key, sourceNames, _screen?.UniqueId);

                foreach (var sourceInfo in batch.Value)
                {
                    var meta = ExpressionHelper.FindMetadata(metaDataItems, sourceInfo)?.Item2;
                    if (meta != null)
                    {
                        bindingSourceInfos[sourceInfo] = meta;
                    }
                }
            }

            return bindingSourceInfos;
        }

        /// <summary>
        /// An identifier that does not parse yields no sources and leaves BindingText unchanged;
        /// Ingredient maps to ingredient controls and every other recipe type to recipe controls.
        /// </summary>
        private IList<BindingSourceEntity> FillRecipeBindingText(BindingEntity binding,
            IDictionary<string, object> sourceDictionary)
        {
            if (!Enum.TryParse(sourceDictionary.GetStringValueOrEmpty("RecipeBindingIdentifier"),
                    out RecipeBindingType recipeType))
            {
                return new List<BindingSourceEntity>();
            }

            var sourceObjType = recipeType == RecipeBindingType.Ingredient
                ? ObjectType.IngredientDataControl
                : ObjectType.RecipeDataControl;

            var bindingSource = CreateNewSource(binding, sourceObjType);

            bindingSource.PropertyFullName = sourceDictionary.GetStringValueOrEmpty("Property");
            string expressionPrefix;

            if (bindingSource.ObjectType == ObjectType.IngredientDataControl)
            {
                expressionPrefix = BindingConstants.IngredientKey;
                // Ingredients are named "Family.Group.Ingredient". Convert.ToInt64 turns a missing
                // ID into 0, so the lookups below then run with ID 0.
                bindingSource.ObjectFullName =
                    sourceDictionary.GetStringValueOrEmpty("FamilyName") + "." +
                    sourceDictionary.GetStringValueOrEmpty("GroupName") + "." +
                    sourceDictionary.GetStringValueOrEmpty("IngredientName");
                var familyId = Convert.ToInt64(sourceDictionary.GetValueOrNull("FamilyId"),
                    CultureInfo.InvariantCulture);
                var groupId = Convert.ToInt64(sourceDictionary.GetValueOrNull("GroupId"),
                    CultureInfo.InvariantCulture);

                // The family is looked up by its own ID and the group by the (family, group) pair;
                // IDs not found are dropped, so a lone family ID gives a single value with no
                // comma.
                var ids = new List<string>(2);
                ids.Add(
                    _legacyIdMappingCache.GetItemById(ObjectType.IngredientFamily,
                        new LegacyId(familyId))?.UniqueId.ToDbString() ?? string.Empty);
                ids.Add(_legacyIdMappingCache.GetItemById(ObjectType.IngredientGroup, new LegacyId((familyId, groupId)))
                    ?.UniqueId.ToDbString() ?? string.Empty);

                bindingSource.ParentIds = string.Join(",", ids.Where(x => !string.IsNullOrEmpty(x)));

                // The ingredient's ID is found by its full name under the group's (family, group)
                // key.
                bindingSource.ObjectId = _legacyIdMappingCache.GetItemIdByChildName(bindingSource.ObjectType,
                    new LegacyId((familyId, groupId)), bindingSource.ObjectFullName);
            }
            else
            {
                expressionPrefix = BindingConstants.RecipeControlKey;
                bindingSource.ObjectFullName = sourceDictionary.GetStringValueOrEmpty("Name");
                bindingSource.ObjectId =
                    _legacyIdMappingCache.GetItemIdByName(ObjectType.RecipeDataControl, bindingSource.ObjectFullName)
                        ?.UniqueId;
            }

            // Example: ingredient "Fam.Grp.Salt" with property "Amount" gives IngredientKey
            // followed by "Fam.Grp.Salt.Amount".
            binding.BindingText = expressionPrefix + bindingSource.ObjectFullName + "." +
                                  bindingSource.PropertyFullName;
            return new List<BindingSourceEntity>(1) { bindingSource };
        }

        /// <summary>
        /// Walks nested Property dictionaries, joining each Name with dots. Example: {Name
        /// "Animation", Property {Name "Fill", Property {Name "Level"}}} gives
        /// "Animation.Fill.Level"; a Property that is not a dictionary ends the chain.
        /// </summary>
        private static string GetPropertyFullName(IDictionary<string, object> propVal)
        {
            var propertyName = propVal.GetStringValueOrEmpty("Name");
            if (propVal.TryGetValue("Property", out var innerProps) &&
                innerProps is IDictionary<string, object> inner)
            {
                propertyName += "." + GetPropertyFullName(inner);
            }

            return propertyName;
        }

        private IList<BindingSourceEntity> FillAlarmBindingText(BindingEntity binding,
            IDictionary<string, object> sourceDictionary,
            IDictionary<string, object> bindingDictionary)
        {
            // AlarmBindObjectType in the binding dictionary wins even when its value is null, then
            // the same key in the source dictionary, and finally TargetType.
            string GetAlarmBindObjectType()
            {
                if (bindingDictionary.TryGetValue("AlarmBindObjectType",
                        out var alarmBindObjectType))
                {
                    return alarmBindObjectType?.ToString();
                }

                return sourceDictionary.TryGetValue("AlarmBindObjectType",
                    out alarmBindObjectType)
                    ? alarmBindObjectType?.ToString()
                    : bindingDictionary.GetStringValueOrEmpty("TargetType");
            }

            var alarmBindingType = GetAlarmBindObjectType();

            var name = sourceDictionary.GetStringValueOrEmpty("Name");

            // An unparseable value throws NotSupportedException before any source is made.
            if (!PrimitiveValueConverter.TryConvert(alarmBindingType, out AlarmBindObjectType bindingType))
            {
                throw new NotSupportedException("Invalid alarm Binding type " + alarmBindingType);
            }

            // Group and Multiple both map to alarm groups, except a group named SystemErrorGroup
            // in any letter case, which maps to the system error object.
            ObjectType type = bindingType switch
            {
                AlarmBindObjectType.All => ObjectType.AllAlarm,
                AlarmBindObjectType.Event => ObjectType.OperationLog,
                AlarmBindObjectType.Group =>
                    name.Equals("SystemErrorGroup", StringComparison.OrdinalIgnoreCase)
                        ? ObjectType.SystemError
                        : ObjectType.AlarmGroup,
                AlarmBindObjectType.Logging => ObjectType.AlarmGroupLoggingSetting,
                AlarmBindObjectType.Multiple => ObjectType.AlarmGroup,
                _ => throw new NotSupportedException("Invalid alarm binding type " + alarmBindingType)
            };

            var bindingSourceEntity = CreateNewSource(binding, type);

            var definition = _migrationContext.ServiceDependencies.ServiceProvider
                .GetService<IPropertyDefinitionStore>()
                .GetPropertyDefinition(binding.ObjectType, binding.SubType, binding.PropertyFullName);
            // Trigger.AlarmOccurrence targets bind to the alarm object even without the
            // BindToObject flag; object bindings leave PropertyFullName null.
            var isBindToObject = definition?.BindingMetadata?.BindToObject == true ||
                                 binding.SubType == "Trigger.AlarmOccurrence";

            if (!isBindToObject)
            {
                // Only a nested Property dictionary yields a property path; a flat value gives an
                // empty string.
                bindingSourceEntity.PropertyFullName =
                    sourceDictionary.TryGetValue("Property", out var prop) &&
                    prop is IDictionary<string, object> inner
                        ? GetPropertyFullName(inner)
                        : string.Empty;
            }

            switch (bindingSourceEntity.ObjectType)
            {
                // AllAlarm, OperationLog and SystemError sources are fixed objects not looked up
                // in the cache here, so they get Guid.Empty as ObjectId.
                case ObjectType.AllAlarm:
                    bindingSourceEntity.ObjectFullName = ObjectType.AllAlarm.ToString();
                    binding.BindingText = BindingConstants.AllAlarmKey + bindingSourceEntity.PropertyFullName;
                    bindingSourceEntity.ObjectId = Guid.Empty;
                    break;
                case ObjectType.OperationLog:
                    bindingSourceEntity.ObjectFullName = ObjectType.OperationLog.ToString();
                    binding.BindingText = BindingConstants.OperationLogKey + bindingSourceEntity.PropertyFullName;
                    bindingSourceEntity.ObjectId = Guid.Empty;
                    break;
                case ObjectType.AlarmGroup:
                    // The alarm group ID comes from the cache by name and is null when the group
                    // is unknown.
                    bindingSourceEntity.ObjectFullName = sourceDictionary.GetStringValueOrEmpty("Name");
                    binding.BindingText = isBindToObject
                        ? (BindingConstants.AlarmGroupKey + bindingSourceEntity.ObjectFullName)
                        : (BindingConstants.AlarmGroupKey + bindingSourceEntity.ObjectFullName + "." +
                           bindingSourceEntity.PropertyFullName);
                    bindingSourceEntity.ObjectId = _legacyIdMappingCache
                        .GetItemIdByName(ObjectType.AlarmGroup, bindingSourceEntity.ObjectFullName)?.UniqueId;
                    break;
                case ObjectType.SystemError:
                    bindingSourceEntity.ObjectFullName = sourceDictionary.GetStringValueOrEmpty("Name");
                    binding.BindingText = isBindToObject
                        ? "$SystemErrorGroup"
                        : (BindingConstants.SystemErrorGroupKey + bindingSourceEntity.PropertyFullName);
                    bindingSourceEntity.ObjectId = Guid.Empty;
                    break;
                case ObjectType.AlarmGroupLoggingSetting:
                    // Logging settings are named "AlarmGroupName.VariableName.Level", e.g.
                    // "G1.Tank1.High"; the parent is the alarm group, and ID and subtype come from
                    // the setting's own cache entry when found.
                    var var = sourceDictionary.GetStringValueOrEmpty("VariableName") + "." +
                              sourceDictionary.GetStringValueOrEmpty("Level");
                    bindingSourceEntity.ObjectFullName = sourceDictionary.GetStringValueOrEmpty("AlarmGroupName") + "." + var;
                    binding.BindingText = BindingConstants.AlarmKey + bindingSourceEntity.ObjectFullName + "." +
                                          bindingSourceEntity.PropertyFullName;
                    var item = _legacyIdMappingCache
                        .GetItemIdByName(ObjectType.AlarmGroup,
                            sourceDictionary.GetStringValueOrEmpty("AlarmGroupName"));
                    bindingSourceEntity.ParentIds = item?.UniqueId.ToDbString();

                    var settingData = _legacyIdMappingCache
                        .GetItemIdByName(ObjectType.AlarmGroupLoggingSetting, bindingSourceEntity.ObjectFullName);
                    if (settingData != null)
                    {
                        bindingSourceEntity.ObjectId = settingData.UniqueId;
                        bindingSourceEntity.SubType = settingData.SubType;
                    }

                    break;
                default:
                    throw new NotSupportedException("Alarm type not supported");
            }

            return new List<BindingSourceEntity>(1) { bindingSourceEntity };
        }

        /// <summary>
        /// Reads a list under the Value key whose entries carry Name and Value. A SystemErrorGroup
        /// entry set to true adds the system error source; an AlarmGroups entry adds one alarm
        /// group source per item in Value.Source.Contents. Each source also appends a term to the
        /// comma-separated BindingText. With no list found, no sources are returned and BindingText
        /// stays unchanged.
        /// </summary>
        private IList<BindingSourceEntity> FillAlarmSummaryBindingText(BindingEntity binding,
            IDictionary<string, object> sourceDictionary)
        {
            List<BindingSourceEntity> bindingSources = new();

            if (!sourceDictionary.TryGetValue<List<object>>(Constants.Value, out var values))
            {
                return bindingSources;
            }

            var bindingExpressionBuilder = new StringBuilder();

            foreach (var kvp in values.OfType<IDictionary<string, object>>())
            {
                var name = kvp.GetStringValueOrEmpty(Constants.Name);
                if (name.Equals("SystemErrorGroup", StringComparison.OrdinalIgnoreCase) &&
                    kvp.GetStringValueOrEmpty(Constants.Value).TryParseToBoolean(out var result) && result)
                {
                    bindingExpressionBuilder.Append("$SystemErrorGroup").Append('.').Append("SystemErrorGroup")
                        .Append(',');
                    var bindingSource = CreateNewSource(binding, ObjectType.SystemError);
                    // A system error group missing from the cache still gets a fresh random ID,
                    // unlike the alarm groups below, whose ID stays null.
                    bindingSource.ObjectId = _legacyIdMappingCache
                        .GetItemIdByName(ObjectType.SystemError, "SystemErrorGroup")?.UniqueId
                                             ?? Guid.NewGuid();
                    bindingSource.ObjectFullName = "SystemErrorGroup";
                    bindingSources.Add(bindingSource);
                }
                else
                {
                    if (!name.Equals("AlarmGroups", StringComparison.OrdinalIgnoreCase) ||
                        !kvp.TryGetValue(Constants.Value, out var alarmGroups))
                    {
                        // Entries that are neither a true SystemErrorGroup nor an AlarmGroups
                        // entry with a Value are skipped.
                        continue;
                    }

                    if (alarmGroups is IDictionary<string, object> alarmGroupData &&
                        alarmGroupData.TryGetValue(Constants.Source, out var groupSource) &&
                        groupSource is IDictionary<string, object> groupSourceInfo &&
                        groupSourceInfo.TryGetValue("Contents", out var contents))
                    {
                        if (contents is not IList<object> alarmContents)
                        {
                            continue;
                        }

                        foreach (var content in alarmContents.OfType<IDictionary<string, object>>())
                        {
                            var alarmGroupName = content.GetStringValueOrEmpty(Constants.Name);
                            bindingExpressionBuilder
                                .Append(new[] { "$AlarmGroup", alarmGroupName }.CombinePropertyNames())
                                .Append(',');
                            var bindingSource = CreateNewSource(binding, ObjectType.AlarmGroup);
                            bindingSource.ObjectId =
                                _legacyIdMappingCache.GetItemIdByName(ObjectType.AlarmGroup, alarmGroupName)?.UniqueId;
                            bindingSource.ObjectFullName = alarmGroupName;
                            bindingSources.Add(bindingSource);
                        }
                    }
                }
            }

            // Every term is followed by a comma while building, so the trailing one is trimmed;
            // e.g. two groups give "term1,term2".
            binding.BindingText = bindingExpressionBuilder.ToString().Trim(',');

            return bindingSources;
        }

        /// <summary>
        /// The source type starts as Screen, becomes MasterScreen when TargetIsCurrentScreen is
        /// true, and becomes MasterScreenRunTime for properties starting with "Parent", overriding
        /// both.
        /// </summary>
        private IList<BindingSourceEntity> FillGraphicObjectBindingText(BindingEntity binding,
            IDictionary<string, object> sourceDictionary)
        {
            var type = ObjectType.Screen;

            if (sourceDictionary.TryGetValue("TargetIsCurrentScreen", out var value) &&
                PrimitiveValueConverter.TryConvert(value, out bool current) && current)
            {
                type = ObjectType.MasterScreen;
            }

            // The Property key is required here, because the indexer throws KeyNotFoundException
            // when it is absent.
            var property = sourceDictionary["Property"];
            string propertyFullName = property is IDictionary<string, object> propVal
                ? GetPropertyFullName(propVal)
                : sourceDictionary.GetStringValueOrEmpty("Property");

            if (propertyFullName.StartsWith("Parent", StringComparison.OrdinalIgnoreCase))
            {
                type = ObjectType.MasterScreenRunTime;
            }

            var bindingSourceEntity = CreateNewSource(binding, type);

            var sourceObjectName = sourceDictionary.GetStringValueOrEmpty("Name");
            bindingSourceEntity.ObjectFullName = sourceObjectName;

            // Two property renames: a BackColor color path drops its Constants.Color segment, and
            // a path starting with "Columns" is normalized; the second test reads the original
            // name, so it keeps the first result when it does not apply.
            bindingSourceEntity.PropertyFullName = propertyFullName.StartsWith("Animation.FillLevel.BackColor.Color",
                StringComparison.OrdinalIgnoreCase)
                ? UpdateBackColorProperty(propertyFullName)
                : propertyFullName;

            bindingSourceEntity.PropertyFullName = propertyFullName.StartsWith("Columns", StringComparison.OrdinalIgnoreCase)
                ? UpdateColumnsProperty(propertyFullName)
                : bindingSourceEntity.PropertyFullName;

            // The object is searched by name and computed type; when that fails and the legacy
            // Type is MasterScreen or EmbeddedPanel and differs from the computed type, the search
            // retries with the screen's own type. A found object supplies ID, subtype and its
            // actual type.
            var allGraphicObjects = _screen.EnumerateSelfAndAllChildren().ToList();
            var sourceObject =
                allGraphicObjects.FirstOrDefault(x =>
                    x.Name == sourceObjectName && x.Type == type);

            if (sourceObject == null && IsSourceObjectScreenOrMasterScreen(sourceDictionary, type))
            {
                sourceObject = allGraphicObjects.FirstOrDefault(x =>
                    x.Name == sourceObjectName && x.Type == _screen.Type);
            }

            bindingSourceEntity.ObjectId = sourceObject?.UniqueId;
            bindingSourceEntity.SubType = sourceObject?.SubType;

            if (sourceObject != null)
            {
                bindingSourceEntity.ObjectType = sourceObject.Type;
            }

            bindingSourceEntity.ScreenId = _screen.UniqueId;
            // This test uses the computed type, not the type taken from a found object.
            if (type == ObjectType.Screen)
            {
                bindingSourceEntity.ParentIds = _screen.UniqueId.ToDbString();
            }

            // Trend channel indices are shifted only for found trend objects of Screen type.
            if (bindingSourceEntity.ObjectType == ObjectType.Screen &&
                bindingSourceEntity.SubType is "BlockTrend" or "TrendGraph")
            {
                UpdateGraphChannelIndex(bindingSourceEntity);
            }

            // A found Screen-typed object gets the graphic object prefix; anything else, including
            // an unresolved object, gets the screen prefix.
            var bindingTextPrefix =
                sourceObject?.Type == ObjectType.Screen
                    ? BindingConstants.GraphicObjectKey
                    : BindingConstants.ScreenKey;

            binding.BindingText = bindingTextPrefix + sourceObjectName + "." +
                                  bindingSourceEntity.PropertyFullName;
            return new List<BindingSourceEntity>(1) { bindingSourceEntity };
        }

        /// <summary>
        /// True only when the legacy Type key converts to MasterScreen or EmbeddedPanel and differs
        /// from the type tried first.
        /// </summary>
        private static bool IsSourceObjectScreenOrMasterScreen(IDictionary<string, object> sourceDictionary,
            ObjectType type)
        {
            return sourceDictionary.TryGetValue("Type", out var sourceType) &&
                   PrimitiveValueConverter.TryConvert(sourceType, out ObjectType objectType) &&
                   objectType != type &&
                   (objectType == ObjectType.MasterScreen || objectType == ObjectType.EmbeddedPanel);
        }

        /// <summary>
        /// Shifts the channel index by one for trends recorded in ChannelIndexChangesWithScreenId
        /// under this screen. The number between the first "[" and the first "]" is read, 0 if it
        /// does not parse, e.g. "Channels[0].Pen" becomes "Channels[1].Pen"; Replace changes every
        /// "Channels[0]" in the name.
        /// </summary>
        private void UpdateGraphChannelIndex(BindingSourceEntity bindingSourceEntity)
        {
            if (!bindingSourceEntity.PropertyFullName.Contains("Channels["))
            {
                return;
            }

            var screenId = bindingSourceEntity.ScreenId;
            var isDataTrendWithInvalidChannelIndex = screenId.HasValue &&
                                                     _migrationContext.ChannelIndexChangesWithScreenId
                                                         .ContainsKey(screenId.Value) &&
                                                     _migrationContext.ChannelIndexChangesWithScreenId[screenId.Value]
                                                         .Contains(bindingSourceEntity.ObjectFullName);
            if (!isDataTrendWithInvalidChannelIndex)
            {
                return;
            }

            var indexOfBracket = bindingSourceEntity.PropertyFullName.IndexOf("[", StringComparison.InvariantCulture);
            var indexOfClosingBracket =
                bindingSourceEntity.PropertyFullName.IndexOf("]", StringComparison.InvariantCulture);
            var currentIndex = (bindingSourceEntity.PropertyFullName
                .Substring(indexOfBracket + 1, indexOfClosingBracket - indexOfBracket - 1)).TryParseToInt32(out var channelIndex) ? channelIndex : 0;
            var newIndex = currentIndex + 1;
            bindingSourceEntity.PropertyFullName = bindingSourceEntity.PropertyFullName.Replace(
            $"Channels[{currentIndex}]",
            $"Channels[{newIndex}]");
        }

        /// <summary>
        /// List.Remove drops only the first segment equal to Constants.Color and returns false when
        /// none matches, in which case the input is returned unchanged.
        /// </summary>
        private static string UpdateBackColorProperty(string propertyFullName)
        {
            var parts = propertyFullName.Split('.').ToList();
            var period = parts.Remove(Constants.Color);
            if (!period)
            {
                return propertyFullName;
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// Only a first segment starting with ColumnsActive or ColumnsHistorical and holding a "["
        /// is renamed, e.g. "ColumnsActive[2].Width" becomes "Columns[2].Width"; other names are
        /// rejoined unchanged.
        /// </summary>
        private static string UpdateColumnsProperty(string propertyFullName)
        {
            var parts = propertyFullName.Split('.').ToList();
            var columnName = parts.FirstOrDefault();
            if (columnName != null && columnName.Contains("[") && (columnName.StartsWith("ColumnsActive", StringComparison.OrdinalIgnoreCase) || columnName.StartsWith("ColumnsHistorical", StringComparison.OrdinalIgnoreCase)))
            {
                parts[0] = "Columns" + columnName.Substring(columnName.IndexOf("[", StringComparison.Ordinal));
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// Target bindings use Dummy objects, and the Property key is required, as in the graphic
        /// object case. Removing "Name." drops the object name from the path, e.g. Name "Btn1" and
        /// property "Btn1.Text" give "Text"; Replace removes every such occurrence, not only a
        /// leading one.
        /// </summary>
        private IList<BindingSourceEntity> FillTargetBindingText(BindingEntity binding,
            IDictionary<string, object> sourceDictionary)
        {
            var bindingSourceEntity = CreateNewSource(binding, ObjectType.Dummy);
            bindingSourceEntity.ObjectFullName = sourceDictionary.GetStringValueOrEmpty("Name");

            var property = sourceDictionary["Property"];
            bindingSourceEntity.PropertyFullName = property is IDictionary<string, object> propVal
                ? GetPropertyFullName(propVal)
                : sourceDictionary.GetStringValueOrEmpty("Property");

            bindingSourceEntity.PropertyFullName =
                bindingSourceEntity.PropertyFullName.Replace(
                    bindingSourceEntity.ObjectFullName + ".",
                    string.Empty);

            bindingSourceEntity.ObjectId =
                _legacyIdMappingCache.GetItemIdByName(ObjectType.Dummy, bindingSourceEntity.ObjectFullName)
                    ?.UniqueId;
            binding.BindingText = BindingConstants.TargetKey + bindingSourceEntity.ObjectFullName + "." +
                                  bindingSourceEntity.PropertyFullName;

            return new List<BindingSourceEntity>(1) { bindingSourceEntity };
        }

        /// <summary>
        /// Only downgrades: non-TwoWay bindings return at once, and the source's type, subtype and
        /// property decide, with a missing definition counting as unsupported.
        /// </summary>
        private void SwitchToOneWayBindingIfNotSupported(BindingEntity binding, ObjectType type, string subType,
            string propertyName)
        {
            if (binding.BindingMode != BindingMode.TwoWay)
            {
                return;
            }

            // Check if two way binding is supported for property, otherwise change to one way binding
            var definition = _propertyDefinitionStore.GetPropertyDefinition(type, subType, propertyName);
            if (definition == null || definition.SupportedBindingMode != BindingMode.TwoWay)
            {
                binding.BindingMode = BindingMode.OneWay;
            }
        }

        /// <summary>
        /// When the target property does not allow converters, ConverterId and ConverterName are
        /// left untouched. Otherwise both are overwritten, with nulls when the legacy data has no
        /// converter. The converter is found by name, then by the legacy numeric ID in its
        /// Expression; a found one supplies its migrated name, while an unfound name is kept with a
        /// null ID.
        /// </summary>
        private void AddConverterOnlyIfSupported(BindingEntity binding, IDictionary<string, object> bindingDictionary)
        {
            var definition =
                _propertyDefinitionStore.GetPropertyDefinition(binding.ObjectType, binding.SubType,
                    binding.PropertyFullName);
            if (definition?.BindingMetadata == null || !definition.BindingMetadata.AllowConverter)
            {
                return;
            }

            Guid? converterId = null;
            string foundConverterName = null;

            if (bindingDictionary.TryGetValue("Converter", out var converterVal) &&
                converterVal is IDictionary<string, object> converterDictionary &&
                converterDictionary.TryGetValue("ConverterName", out var converterNameVal))
            {
                var converterName = converterNameVal?.ToString();

                foundConverterName = converterName;

                if (!string.IsNullOrEmpty(converterName))
                {
                    var converterObject =
                        _legacyIdMappingCache.GetItemIdByName(ObjectType.Converter, converterName) as
                            ConverterMigratedItem;

                    if (converterObject == null &&
                        converterDictionary.TryGetValue("Expression", out var exprVal) &&
                        PrimitiveValueConverter.TryConvert(exprVal, out long converterId2))
                    {
                        converterObject =
                            _legacyIdMappingCache.GetItemById(ObjectType.Converter, new LegacyId(converterId2)) as
                                ConverterMigratedItem;
                    }

                    if (converterObject != null)
                    {
                        converterId = converterObject.UniqueId;
                        foundConverterName = converterObject.FullName;
                        // Bi-state and three-state converters force one-way mode.
                        if (converterObject.ConverterType is ConverterType.ThreeState
                            or ConverterType.BiState)
                        {
                            binding.BindingMode = BindingMode.OneWay;
                        }
                    }
                }
            }

            binding.ConverterId = converterId;
            binding.ConverterName = foundConverterName;
        }

        /// <summary>
        /// The property comes from the panel dictionary's Property string with its first segment
        /// dropped; with one segment or no panel data the property stays unset and BindingText is
        /// just DataLoggingKey plus the name.
        /// </summary>
        private IList<BindingSourceEntity> FillLoggingBindingText(BindingEntity binding,
            IDictionary<string, object> sourceDictionary,
            IDictionary<string, object> panelDictionary)
        {
            var bindingSourceEntity = CreateNewSource(binding, ObjectType.LoggingBuildTask);
            bindingSourceEntity.ObjectFullName = sourceDictionary.GetStringValueOrEmpty("Name");

            if (panelDictionary != null &&
                panelDictionary.TryGetValue<string>("Property", out var propertyFullName))
            {
                var propertyNames = propertyFullName.SplitPropertyNames();
                if (propertyNames.Length > 1)
                {
                    bindingSourceEntity.PropertyFullName = propertyNames.CombinePropertyNames(1);
                }
            }

            bindingSourceEntity.ObjectId =
                _legacyIdMappingCache.GetItemIdByName(ObjectType.LoggingBuildTask, bindingSourceEntity.ObjectFullName)
                    ?.UniqueId;
            binding.BindingText = string.IsNullOrEmpty(bindingSourceEntity.PropertyFullName)
                ? BindingConstants.DataLoggingKey + bindingSourceEntity.ObjectFullName
                : BindingConstants.DataLoggingKey + bindingSourceEntity.ObjectFullName + "." +
                  bindingSourceEntity.PropertyFullName;

            return new List<BindingSourceEntity>(1) { bindingSourceEntity };
        }

        private IList<BindingSourceEntity> FillLanguageTableTextBindingText(BindingEntity binding,
            IDictionary<string, object> sourceDictionary)
        {
            var bindingSourceEntity = CreateNewSource(binding, ObjectType.LanguageText);
            bindingSourceEntity.ObjectFullName = sourceDictionary.GetStringValueOrEmpty("Name");
            bindingSourceEntity.PropertyFullName = null;

            // Name must hold the numeric legacy text ID; Convert.ToInt64 throws FormatException
            // for any other string, including an empty one.
            var tableIds = _legacyIdMappingCache.GetAllItems(ObjectType.LanguageTable);
            var textItem = _legacyIdMappingCache.GetItemById(ObjectType.LanguageText,
                new LegacyId(Convert.ToInt64(bindingSourceEntity.ObjectFullName, CultureInfo.InvariantCulture))) as LanguageTextMigratedItem;
            if (textItem != null)
            {
                // With a default language table set (ID above -1), the table's position in the
                // full table list picks the matching text from LanguageTexts and that text becomes
                // BindingText; otherwise BindingText is the numeric ID string. When the text is
                // not found, BindingText and ObjectId are left unchanged.
                var tableId = _migrationContext.DefaultLanguageTableId > -1
                    ? PrimitiveValueConverter.TryConvertToNumber<int>(_migrationContext.DefaultLanguageTableId)
                    : null;

                if (tableId != null && tableIds.Count > 0)
                {
                    var legacyTable = _legacyIdMappingCache.GetItemById(ObjectType.LanguageTable, new LegacyId(tableId.Value));
                    var tableIndex = tableIds.IndexOf(legacyTable);
                    binding.BindingText = textItem.LanguageTexts.ElementAt(tableIndex);
                }
                else
                {
                    binding.BindingText = bindingSourceEntity.ObjectFullName;
                }

                bindingSourceEntity.ObjectId = textItem.UniqueId;
            }

            // A TwoWay mode, in the source dictionary or on the binding, is set to OneWay here.
            if (sourceDictionary.TryGetValue("Mode", out var modeObj) &&
                modeObj.ToString().Equals(BindingMode.TwoWay.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                // change to oneway as languagetableText supports only oneway binding
                sourceDictionary["Mode"] = BindingMode.OneWay.ToString();
            }

            if (binding.BindingMode == BindingMode.TwoWay)
            {
                binding.BindingMode = BindingMode.OneWay;
            }

            return new List<BindingSourceEntity>(1) { bindingSourceEntity };
        }

        /// <summary>
        /// The name is cleaned with RemoveInvalidCharacters before lookup; unlike graphic and
        /// target bindings, Property is optional here, and a null value leaves the property unset.
        /// </summary>
        private IList<BindingSourceEntity> FillDriverTableTextBindingText(BindingEntity binding,
            IDictionary<string, object> sourceDictionary)
        {
            var bindingSourceEntity = CreateNewSource(binding, ObjectType.Equipment);
            bindingSourceEntity.ObjectFullName =
                CompatibilityHelper.RemoveInvalidCharacters(sourceDictionary.GetStringValueOrEmpty("Name"));

            if (sourceDictionary.ContainsKey("Property"))
            {
                var value = sourceDictionary["Property"];
                if (value != null)
                {
                    bindingSourceEntity.PropertyFullName = value is IDictionary<string, object> propVal
                        ? GetPropertyFullName(propVal)
                        : PrimitiveValueConverter.ConvertToString(value);
                }
            }

            var equipmentLegacyItem =
                _legacyIdMappingCache.GetItemIdByName(ObjectType.Equipment, bindingSourceEntity.ObjectFullName) as
                    EquipmentMigratedItem;
            // Unknown equipment returns the source without ID or parents and leaves BindingText
            // unchanged.
            if (equipmentLegacyItem == null)
            {
                return new List<BindingSourceEntity>() { bindingSourceEntity };
            }

            // Only the first parent ID is kept.
            bindingSourceEntity.ParentIds = equipmentLegacyItem.ParentIds[0].ToDbString();
            bindingSourceEntity.ObjectId = equipmentLegacyItem.UniqueId;

            // A bare equipment name equal to the item's FullName, in any letter case, gets the
            // driver name prepended through CombinePropertyNames.
            if (bindingSourceEntity.ObjectFullName.Equals(equipmentLegacyItem.FullName, StringComparison.OrdinalIgnoreCase))
            {
                bindingSourceEntity.ObjectFullName =
                    new[] { equipmentLegacyItem.DriverName, equipmentLegacyItem.FullName }
                        .CombinePropertyNames();
            }
            bindingSourceEntity.SubType = equipmentLegacyItem.SubType;

            binding.BindingText =
                    string.IsNullOrEmpty(bindingSourceEntity.PropertyFullName)
                ? BindingConstants.DeviceKey + bindingSourceEntity.ObjectFullName
                : BindingConstants.DeviceKey + bindingSourceEntity.ObjectFullName + "." +
                  bindingSourceEntity.PropertyFullName;
            return new List<BindingSourceEntity>() { bindingSourceEntity };
        }

        private static void TrimInvalidCharsInBindingText(BindingEntity binding)
        {
            binding.BindingText = binding.BindingText?.Trim('.');
        }

        /// <summary>
        /// Order matters: TargetNode prefixes are applied to the raw text, then the text is parsed
        /// and rewritten with the alarm group sets, then plain string replacements finish the
        /// syntax. Returns null when the rewriter yields no tree.
        /// </summary>
        private string ConvertExpressionToNewFormat(string expression, object targetNode = null)
        {
            var expressionParser = ExpressionParser.CreateSingleLineParser(true);
            if (targetNode is IDictionary<string, object> targetNodeObject)
            {
                var scriptTree = expressionParser.Parse(targetNodeObject);
                CheckTerminalNodeAndUpdateForScreen(scriptTree, ref expression);
            }

            expressionParser.Parse(expression, out var node);
            var newSyntaxTree =
                new LegacyExpressionReWriter(_alarmGroupNames, _alarmGroupPropertyNames).Visit(
                    node.RootNode);
            var newExpression = newSyntaxTree?.ToString();
            if (newExpression == null)
            {
                return null;
            }

            // Collapses doubled object names produced by the rewrite, e.g. "$AllAlarm.Alarm.Count"
            // becomes "$AllAlarm.Count".
            newExpression = newExpression.Replace("$AllAlarm.Alarm.", "$AllAlarm.");
            newExpression = newExpression.Replace("$OperationLog.OperationLog.", "$OperationLog.");
            // Leading "=" signs are dropped, e.g. "=A+B" becomes "A+B".
            newExpression = newExpression.TrimStart('=');
            newExpression = newExpression.Replace("___FromData___", "[FromData]");
            newExpression = newExpression.Replace("___ToData___", "[ToData]");
            // "Math." is prefixed before the constant placeholders are expanded; in the reverse
            // order the inserted "$Math.PI()" would itself be matched and become "$$Math.PI()".
            newExpression = newExpression.Replace("Math.", "$Math.");
            newExpression = newExpression.Replace("_Math_PI", "$Math.PI()");
            newExpression = newExpression.Replace("_Math_Napier", "$Math.E()");
            newExpression = newExpression.Replace("_Math_Random", "$Math.random()");
            // The legacy "??" operator is written as ">>>".
            newExpression = newExpression.Replace("??", ">>>");

            return newExpression;
        }
    }
}
