/*
 * Loads complex type definitions from files under a configured folder. It resolves each property
 * against primitive, enum, struct, list and other complex types, then spreads validation rules and
 * conditions from base definitions into the properties that derive from them. The first call to
 * GetTypeDefinitions or GetTypeDefinition builds the whole map under a lock, resolves and freezes
 * every definition, and then publishes it to a volatile field. Each collection goes through two
 * passes in a fixed order. UpdateDefinitionForProperties links children to their base definitions
 * and converts defaults; CopyBaseDefinitions then clones base rules, rewrites local references to
 * full root paths and records which properties each one affects. The interface method runs the
 * same two passes on a collection supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem.Serialization;
using Domain.Core.ValidationSystem;

using static Bellero.Shared.Exceptions;

namespace Domain.Core.PropertySystem {
    /// <summary>
    /// Implements ITypeDefinitionStore. The type map is built lazily once, and after that it is
    /// only read.
    /// </summary>
    internal sealed class TypeDefinitionStore : ITypeDefinitionStore {

        /// <summary>
        /// Only files with this extension are read, searched recursively below the definition
        /// folder.
        /// </summary>
        private const string FileExtension = ".typedef";
        /// <summary>
        /// Guards the one-time load so that concurrent first callers build the dictionary only
        /// once.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly IAppEnvService _appEnvService;
        private readonly IEnumDefinitionStore _enumDefinitionStore;
        /// <summary>
        /// Null until the first load completes. It is volatile so the unlocked read in
        /// LoadTypeDefinitions sees a fully built, frozen dictionary once it is published. Keys use
        /// the default case-sensitive comparer that ToDictionary applies.
        /// </summary>
        private volatile Dictionary<string, TypeDefinition> _typeDefinitions;

        /// <summary>
        /// Both dependencies are required. The enum store is consulted for name clashes,
        /// single-valued checks and default value conversion.
        /// </summary>
        public TypeDefinitionStore(IAppEnvService appEnvService, IEnumDefinitionStore enumDefinitionStore) {
            _appEnvService = appEnvService ?? throw new ArgumentNullException(nameof(appEnvService));
            _enumDefinitionStore = enumDefinitionStore ?? throw new ArgumentNullException(nameof(enumDefinitionStore));
        }

        /// <summary>
        /// Returns the values of the cached dictionary, which forces the load on the first call.
        /// </summary>
        public ICollection<TypeDefinition> GetTypeDefinitions() => LoadTypeDefinitions().Values;

        /// <summary>
        /// A null or empty name throws, but an unknown name returns null, so callers such as
        /// UpdateDefinitionForProperty must check the result.
        /// </summary>
        public TypeDefinition GetTypeDefinition(string typeName) {
            if (string.IsNullOrEmpty(typeName)) { throw ArgumentCannotBeEmpty(nameof(typeName)); }
            return LoadTypeDefinitions().TryGetValue(typeName, out var typeDefinition) ? typeDefinition : null;

        }

        /// <summary>
        /// Resolves a caller-built collection in place and uses that collection as the root for
        /// impacted-property lookups. With no type map, nested complex types come from
        /// GetTypeDefinition, which loads and freezes the store first, so those definitions are not
        /// processed again.
        /// </summary>
        void ITypeDefinitionStore.UpdateTypeDefinitionForProperties(PropertyDefinitionCollection properties) {
            if (properties == null) { throw ArgumentNull(nameof(properties)); }
            UpdateDefinitionForProperties(properties, null, null, properties);
            // Must follow the update pass, because cloning relies on the BasePropertyDefinition
            // links set there.
            CopyBaseDefinitions(properties, properties);
        }

        /// <summary>
        /// Double-checked locking: the fast path skips the lock once the field is set. The second
        /// check inside the lock covers a thread that waited while another thread finished loading.
        /// </summary>
        private Dictionary<string, TypeDefinition> LoadTypeDefinitions() {
            if (_typeDefinitions != null) {
                return _typeDefinitions;
            }
            lock (_lockObject) {
                if (_typeDefinitions != null) {
                    return _typeDefinitions;
                }
                // All files are read here. ToDictionary throws if two definitions share exactly
                // the same name, even when they come from different files.
                var typeDefinitions = EnumerateDirectories().ToDictionary(t => t.Name);
                // Tracks types already resolved, ignoring case. Resolving one type can recursively
                // resolve the types it references before the outer loop reaches them.
                var processedTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                typeDefinitions.Values.ForEach(typeDefinition => {
                    if (processedTypes.Add(typeDefinition.Name)) {
                        // The type's own property collection acts as the root, so
                        // impacted-property paths recorded in it are relative to that type.
                        UpdateDefinitionForProperties(typeDefinition.Properties, typeDefinitions, processedTypes,
                            typeDefinition.Properties);
                        CopyBaseDefinitions(typeDefinition.Properties, typeDefinition.Properties);
                    }
                });
                // Freezing waits until every type has been resolved, because resolving one type
                // changes the definitions of the types it references.
                typeDefinitions.Values.ForEach(typeDefinition => typeDefinition.Freeze());
                // The field is assigned last so unlocked readers never see a partly resolved map.
                // If any step above throws, the field stays null and the next call retries the
                // whole load.
                _typeDefinitions = typeDefinitions;
                return typeDefinitions;
            }
        }

        /// <summary>
        /// Deferred: files are only listed and deserialized when the caller enumerates the result,
        /// which LoadTypeDefinitions does inside the lock.
        /// </summary>
        private IEnumerable<TypeDefinition> EnumerateDirectories() {
            var directory = _appEnvService.PropertyDefinitionPath;
            if (!Directory.Exists(directory)) { throw new DirectoryNotFoundException("Folder '" + directory + "'  does not exists."); }
            return Directory.EnumerateFiles(directory, "*" + FileExtension, SearchOption.AllDirectories).SelectMany(EnumerateDefinitionsFromFile);
        }

        /// <summary>
        /// Each file holds a list of definitions. Deserialization errors are wrapped with the file
        /// path, while validation errors surface only as the returned sequence is enumerated.
        /// </summary>
        private IEnumerable<TypeDefinition> EnumerateDefinitionsFromFile(string filePath) {
            IEnumerable<TypeDefinition> typeDefinitions;
            try {
                typeDefinitions = PropertyDefinitionSerializer.DeserializeFromFile<List<TypeDefinition>>(filePath);
            }
            catch (Exception e) {
                throw new FileLoadException("Unable to read type definitions from file '" + filePath + "'.", e);
            }
            return typeDefinitions.Select(t => ValidateTypeDefinition(t, filePath));
        }

        /// <summary>
        /// Rejects null entries, empty names, definitions with no properties, and names that match
        /// a predefined, struct or enum type name. This keeps the name lookups in IsSingleValued
        /// and UpdateDefinitionForProperty unambiguous.
        /// </summary>
        private TypeDefinition ValidateTypeDefinition(TypeDefinition typeDefinition, string file) {
            if (typeDefinition == null) { throw InvalidFormat("File '" + file + "' contains empty ComplexTypeDefinition."); }
            if (string.IsNullOrEmpty(typeDefinition.Name)) { throw InvalidFormat("File '" + file + "' contains ComplexTypeDefinition with empty name."); }
            if (typeDefinition.Properties.Count == 0) { throw InvalidFormat("File '" + file + "' contains ComplexTypeDefinition with no values."); }
            if (PropertyTypes.IsPredefinedType(typeDefinition.Name) || PropertyTypes.IsStruct(typeDefinition.Name) ||
                _enumDefinitionStore.GetEnumDefinition(typeDefinition.Name) != null) {
                throw NotSupported("Found duplicate type name for type in file '" + file + "'. " +
                                               "Type cannot have use name of primitive type names, struct and names of enums.");
            }
            return typeDefinition;
        }

        /// <summary>
        /// A null collection throws; otherwise each property is resolved in order. typeMap and
        /// processedTypes are both set during the initial load and both null on the interface path.
        /// </summary>
        private void UpdateDefinitionForProperties(PropertyDefinitionCollection propertyDefinitions,
            Dictionary<string, TypeDefinition> typeMap, HashSet<string> processedTypes,
            PropertyDefinitionCollection rootCollection) {
            if (propertyDefinitions == null) { throw ArgumentNull(nameof(propertyDefinitions)); }
            propertyDefinitions.ForEach(propertyDefinition =>
                UpdateDefinitionForProperty(propertyDefinition, typeMap, processedTypes, rootCollection));
        }

        /// <summary>
        /// Classifies the property type in this order: single-valued (predefined or enum), then
        /// list or struct, then named complex type. For example, a list of an enum type gets
        /// element information copied and stops; a struct recurses into its own children; any other
        /// name must resolve to a complex type definition.
        /// </summary>
        private void UpdateDefinitionForProperty(PropertyDefinition propertyDefinition,
            Dictionary<string, TypeDefinition> typeMap, HashSet<string> processedTypes,
            PropertyDefinitionCollection rootCollection) {
            if (string.IsNullOrEmpty(propertyDefinition.PropertyType)) { throw InvalidFormat("PropertyType cannot be empty."); }
            var isSingleValued = IsSingleValued(propertyDefinition.PropertyType);
            // Lists are prepared before classification so that their element children exist and
            // carry the element type.
            if (propertyDefinition.IsList) { CopyRelevantInformationToListElement(propertyDefinition, isSingleValued); }
            if (isSingleValued) {
                // List elements had their defaults converted while they were prepared, so only
                // scalar properties are converted here.
                if (!propertyDefinition.IsList) { UpdateDefaultValue(propertyDefinition); }
                return;
            }
            var isStruct = PropertyTypes.IsStruct(propertyDefinition.PropertyType);
            // Lists and structs have no shared definition to inherit from, so their inline
            // children are resolved with the same root collection.
            if (propertyDefinition.IsList | isStruct) {
                UpdateDefinitionForProperties(propertyDefinition.Children, typeMap, processedTypes, rootCollection);
                return;
            }
            // During the initial load the store is not yet published, so the type map under
            // construction is used; otherwise the loaded store is queried.
            var complexDefinition = typeMap == null
                ? GetTypeDefinition(propertyDefinition.PropertyType)
                : (typeMap.TryGetValue(propertyDefinition.PropertyType, out var typeDefinition) ? typeDefinition : null);
            if (complexDefinition == null) { throw new TypeNotFoundException(propertyDefinition.PropertyType); }
            // Fully resolves a referenced type before its properties become the base for this
            // property. The set prevents repeated work and endless recursion between types that
            // reference each other.
            if (typeMap != null && processedTypes != null && processedTypes.Add(complexDefinition.Name)) {
                UpdateDefinitionForProperties(complexDefinition.Properties, typeMap, processedTypes, rootCollection);
                CopyBaseDefinitions(complexDefinition.Properties, complexDefinition.Properties);
            }
            // Rebuilds the property's children so they mirror the complex type's properties.
            UpdateChildrenFromBase(propertyDefinition, complexDefinition.Properties);
        }

        /// <summary>
        /// A list with no explicit children gets one element named "0", and every element takes the
        /// list's PropertyType. For single-valued lists, each element also gets the list's
        /// categories, binding settings and layout flags, and its default is converted. Binding
        /// sources are appended, so an element keeps any it already had.
        /// </summary>
        private void CopyRelevantInformationToListElement(PropertyDefinition listDefinition, bool isSingleValued) {
            if (listDefinition.Children.Count == 0) { listDefinition.Children.Add(new PropertyDefinition {PropertyName = "0"}); }
            listDefinition.Children.ForEach(element => {
                element.PropertyType = listDefinition.PropertyType;
                if (!isSingleValued) { return; }
                element.FirstLevelCategory = listDefinition.FirstLevelCategory;
                element.SecondLevelCategory = listDefinition.SecondLevelCategory;
                element.SupportedBindingSources.AddRange(listDefinition.SupportedBindingSources);
                element.SupportedBindingMode = listDefinition.SupportedBindingMode;
                element.AffectsArrange = listDefinition.AffectsArrange;
                element.AffectsRender = listDefinition.AffectsRender;
                element.AllowAsBindingSource = listDefinition.AllowAsBindingSource;
                UpdateDefaultValue(element);
            });
        }

        /// <summary>
        /// A null default is left alone. If conversion to the primitive or enum type fails, the
        /// original default is kept.
        /// </summary>
        private void UpdateDefaultValue(PropertyDefinition propertyDefinition) {
            if (propertyDefinition.DefaultValue == null) { return; }
            var result = PrimitiveValueConverter.ConvertToPrimitiveOrEnum(propertyDefinition.PropertyType, _enumDefinitionStore, propertyDefinition.DefaultValue);
            propertyDefinition.DefaultValue = result.IsConverted ? result.ConvertedValue : propertyDefinition.DefaultValue;
        }

        /// <summary>
        /// Local children are matched to base children by BasePropertyName. Children without one,
        /// or naming no base child, are dropped when the list is rebuilt. Example: local children A
        /// (base "x") and B (no base) against base children x and y give [A linked to x, a new
        /// empty definition linked to y]. Duplicate BasePropertyName values make ToDictionary
        /// throw.
        /// </summary>
        private void UpdateChildrenFromBase(PropertyDefinition propertyDefinition, PropertyDefinitionCollection baseChildren) {
            var baseMap = propertyDefinition.Children.Where(p => !string.IsNullOrEmpty(p.BasePropertyName)).ToDictionary(p => p.BasePropertyName);
            propertyDefinition.Children.Clear();
            foreach (var baseChild in baseChildren) {
                if (!baseMap.TryGetValue(baseChild.PropertyName, out var child)) { child = new PropertyDefinition(); }
                child.BasePropertyDefinition = baseChild;
                // Nested base children recurse so the whole subtree is linked. Leaf children that
                // are single-valued and not lists get their default converted.
                if (baseChild.Children.Count > 0) { UpdateChildrenFromBase(child, baseChild.Children); }
                else if (!child.IsList && IsSingleValued(child.PropertyType)) { UpdateDefaultValue(child); }
                propertyDefinition.Children.Add(child);
            }
        }

        /// <summary>
        /// Entry point of the second pass; it starts at the collection's top level with no parent
        /// path.
        /// </summary>
        private void CopyBaseDefinitions(PropertyDefinitionCollection propertyDefinitions, PropertyDefinitionCollection rootCollection) {
            if (propertyDefinitions == null) { throw ArgumentNull(nameof(propertyDefinitions)); }
            CopyBaseDefinitions(propertyDefinitions, null, rootCollection);
        }

        /// <summary>
        /// Single-valued properties only register the properties their own rules reference.
        /// Everything else goes through CopyBaseDefinition, which builds the parent path used to
        /// rewrite inherited references.
        /// </summary>
        private void CopyBaseDefinitions(IEnumerable<PropertyDefinition> rootProperties, string parentName, PropertyDefinitionCollection rootCollection) {
            rootProperties.ForEach(property => {
                if (IsSingleValued(property.PropertyType)) { AddImpactedPropertiesFromLocal(property, rootCollection); }
                else { CopyBaseDefinition(property, parentName, rootCollection); }
            });
        }

        /// <summary>
        /// Predefined types and enum names count as single-valued; struct and complex type names do
        /// not.
        /// </summary>
        private bool IsSingleValued(string propertyType) =>
            PropertyTypes.IsPredefinedType(propertyType) || (_enumDefinitionStore.GetEnumDefinition(propertyType) != null);

        /// <summary>
        /// Builds this property's dotted path from the parent path. A list registers its own local
        /// references and then continues with its first element only, with index 0 appended to the
        /// path; an empty list stops there. Structs recurse through their children with the
        /// extended path, and complex properties go on to copying from base definitions.
        /// </summary>
        private void CopyBaseDefinition(PropertyDefinition property, string parentName, PropertyDefinitionCollection rootCollection) {
            var nullIfEmpty = parentName == null ? null : PropertyExtensions.AppendPropertyName(parentName, property.PropertyName);
            var newParentName = nullIfEmpty ?? property.PropertyName;
            if (property.IsList) {
                AddImpactedPropertiesFromLocal(property, rootCollection);
                if (property.Children.Count == 0) { return; }
                property = property.Children.First();
                newParentName = PropertyExtensions.AppendPropertyName(newParentName, 0);
            }
            if (PropertyTypes.IsStruct(property.PropertyType)) {
                AddImpactedPropertiesFromLocal(property, rootCollection);
                CopyBaseDefinitions(property.Children, newParentName, rootCollection);
                return;
            }
            CopyBaseDefinitions(property, property, newParentName, rootCollection);
        }

        /// <summary>
        /// Walks a complex property and all its descendants. The root and parent path stay fixed
        /// for the whole subtree, so every cloned reference is resolved relative to the complex
        /// property where the walk began.
        /// </summary>
        private static void CopyBaseDefinitions(PropertyDefinition root, PropertyDefinition property, string parentName,
            PropertyDefinitionCollection rootCollection) {
            // Registers dependencies of the property's own rules first; inherited rules appended
            // below record theirs while they are being cloned.
            AddImpactedPropertiesFromLocal(property, rootCollection);
            // Only properties linked to a base in UpdateChildrenFromBase inherit rules.
            if (property.BasePropertyDefinition != null) {
                var copyContext = new CopyContext {
                    CurrentProperty = property,
                    RootProperty = root,
                    RootCollection = rootCollection,
                    ParentName = parentName
                };
                AddValidationInfoFromBase(copyContext);
                AddMultiConditionsFromBase(copyContext);
            }
            property.Children.ForEach(child => CopyBaseDefinitions(root, child, parentName, rootCollection));
        }

        /// <summary>
        /// For each local property name referenced by validation parameters, validation types,
        /// validation conditions, condition checks or expression actions, adds this property's full
        /// name to the referenced property's impacted set in the root collection. A referenced name
        /// missing from the root collection throws. Expression actions are also reformatted in
        /// place along the way.
        /// </summary>
        private static void AddImpactedPropertiesFromLocal(PropertyDefinition property, PropertyDefinitionCollection rootCollection) {
            property.ValidationInfo.SelectMany(EnumerateLocalPropertyNames)
                .ForEach(propertyName => FindPropertyDefinition(propertyName).ValidationImpactedProperties.Add(property.PropertyFullName));
            property.Conditions.SelectMany(c => c.Conditions).SelectMany(EnumerateLocalPropertyNames)
                .ForEach(propertyName => FindPropertyDefinition(propertyName).ConditionImpactedProperties.Add(property.PropertyFullName));
            property.Conditions.SelectMany(c => c.Actions.Union(c.ElseActions)).SelectMany(UpdateValueAndEnumerateLocalPropertyNames)
                .ForEach(propertyName => FindPropertyDefinition(propertyName).ConditionImpactedProperties.Add(property.PropertyFullName));
            // The root collection's indexer returning null is treated as not found.
            PropertyDefinition FindPropertyDefinition(string propertyName) {
                var propertyDefinition = rootCollection[propertyName];
                if (propertyDefinition == null) { throw new PropertyDefinitionNotFoundException("Property '" + propertyName + "' not found in the collection."); }
                return propertyDefinition;
            }
        }

        /// <summary>
        /// Collects names from every parameter value, from the type itself when it is not a
        /// built-in Validator name (it is then parsed as a function expression), and from each
        /// validation condition. The empty-type check runs before the lazily built parameter
        /// sequence is enumerated.
        /// </summary>
        private static IEnumerable<string> EnumerateLocalPropertyNames(ValidationInfo validationInfo) {
            var propertyNames = validationInfo.Parameters.Values.SelectMany(EnumerateLocalPropertyNames);
            if (string.IsNullOrEmpty(validationInfo.Type)) { throw InvalidFormat("ValidationInfo must have a ValidationType."); }
            if (!validationInfo.Type.TryParseToEnum<Validator>(out _)) {
                var expression = FunctionExpression.Create(validationInfo.Type);
                propertyNames = propertyNames.Concat(expression.GetLocalPropertyNames());
            }
            propertyNames = propertyNames.Concat(validationInfo.ValidationConditions.SelectMany(EnumerateLocalPropertyNames));
            return propertyNames;
        }

        /// <summary>
        /// Null or None yields nothing, while Property and Expression kinds need a non-empty string
        /// value. A property value contributes its name only if it parses as a local parameter; any
        /// other value is parsed as an expression and contributes all of its local names.
        /// </summary>
        private static IEnumerable<string> EnumerateLocalPropertyNames(ValueInfo valueInfo) {
            var propertyNames = Enumerable.Empty<string>();
            if (valueInfo == null || valueInfo.Type == ValueInfoType.None) { return propertyNames; }
            if (!(valueInfo.Value is string value) ||  string.IsNullOrEmpty(value)) {
                throw InvalidFormat("The ValueInfo of type Property or Expression must have a valid value.");
            }
            if (valueInfo.Type == ValueInfoType.Property) {
                if (FunctionExpression.ToFunctionExpressionParameter(value) is FunctionExpressionParameter parameter &&
                    parameter.IsLocalParameter) { propertyNames = propertyNames.Concat(parameter.PropertyName); }
            }
            else {
                var expression = FunctionExpression.Create(value);
                propertyNames = expression.GetLocalPropertyNames();
            }
            return propertyNames;
        }

        /// <summary>
        /// Only expression-setting actions count. Their value is reformatted and written back, and
        /// names are extracted only when formatting reports a function expression.
        /// </summary>
        private static IEnumerable<string> UpdateValueAndEnumerateLocalPropertyNames(ConditionAction action) {
            if (action.ActionType != ConditionActionType.SetPropertyValueFromExpression) { return Enumerable.Empty<string>(); }
            var value = FunctionExpression.FormatValue(action.Value, out var isFunctionExpression);
            action.Value = value;
            return isFunctionExpression ? FunctionExpression.Create(value).GetLocalPropertyNames() : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Combines the names referenced by the compared value with the compared property itself,
        /// when that property is a local parameter.
        /// </summary>
        private static IEnumerable<string> EnumerateLocalPropertyNames(Condition condition) {
            var propertyNames = EnumerateLocalPropertyNames(condition.Value);
            if (condition.PropertyFullName != null && FunctionExpression.ToFunctionExpressionParameter(condition.PropertyFullName) is FunctionExpressionParameter parameter && parameter.IsLocalParameter) {
                propertyNames = propertyNames.Concat(parameter.PropertyName);
            }
            return propertyNames;
        }

        /// <summary>
        /// Inherited rules are appended after the property's own. CloneValidationInfoFromBase
        /// returns the base instance itself when nothing needed rewriting.
        /// </summary>
        private static void AddValidationInfoFromBase(CopyContext copyContext) {
            copyContext.CurrentProperty.ValidationInfo.AddRange(copyContext.CurrentProperty.BasePropertyDefinition.ValidationInfo
                .Select(baseValidationInfo => CloneValidationInfoFromBase(baseValidationInfo, copyContext)));
        }

        /// <summary>
        /// Inherited multi-conditions are appended the same way, sharing the base instance when
        /// nothing in it changed.
        /// </summary>
        private static void AddMultiConditionsFromBase(CopyContext copyContext) {
            copyContext.CurrentProperty.Conditions.AddRange(copyContext.CurrentProperty.BasePropertyDefinition.Conditions
                .Select(multiCondition => CloneMultiConditionFromBase(multiCondition,copyContext)));
        }

        /// <summary>
        /// Rewrites local references in parameters, conditions and an expression type to full paths
        /// under the current parent, and records them as validation-impacted. Parameters and
        /// conditions are materialized eagerly so isAnyCloned has its final value before it is
        /// tested. A new ValidationInfo is built only if something was rewritten.
        /// </summary>
        private static ValidationInfo CloneValidationInfoFromBase(ValidationInfo baseValidationInfo, CopyContext copyContext) {
            if (string.IsNullOrEmpty(baseValidationInfo.Type)) { throw InvalidFormat("PropertyDefinition contains empty ValidationType."); }
            var isAnyCloned = false;
            var parameters = baseValidationInfo.Parameters.ToDictionary(p => p.Key, p => {
                var value = CloneValueInfoFromBase(p.Value, copyContext, true, out var isCloned);
                if (isCloned) { isAnyCloned = true; } 
                return value;
            });
            var conditions = baseValidationInfo.ValidationConditions.Select(c => {
                var condition = CloneConditionFromBase(c, copyContext, true, out var isCloned);
                if (isCloned) { isAnyCloned = true; }
                return condition;
            }).ToList();

            var type = baseValidationInfo.Type;
            if (string.IsNullOrEmpty(type)) { throw InvalidFormat("ValidationInfo must have a ValidationType."); }
            // Built-in validator names hold no property references; any other type is treated as a
            // function expression.
            if (!baseValidationInfo.Type.TryParseToEnum<Validator>(out _)) {
                var expression = CloneFunctionExpression(baseValidationInfo.Type, copyContext, true);
                if (expression != null) {
                    isAnyCloned = true;
                    type = expression;
                }
            }
            // Nothing was rewritten, so the base rule is shared unchanged.
            if (!isAnyCloned) { return baseValidationInfo; }
            var info = new ValidationInfo { ErrorLevel = baseValidationInfo.ErrorLevel, ErrorMessageKey = baseValidationInfo.ErrorMessageKey, Type = type };
            info.Parameters.AddRange(parameters);
            info.ValidationConditions.AddRange(conditions);
            return info;
        }

        /// <summary>
        /// Condition references are recorded as condition-impacted, and actions and else actions go
        /// through CloneActionFromBase. Each list is materialized before the flag is read, and a
        /// new MultiCondition is built only if any part changed.
        /// </summary>
        private static MultiCondition CloneMultiConditionFromBase(MultiCondition multiCondition, CopyContext copyContext) {
            var isAnyCloned = false;
            var conditions = multiCondition.Conditions.Select(c => {
                var condition = CloneConditionFromBase(c, copyContext, false, out var isCloned);
                if (isCloned) { isAnyCloned = true; }
                return condition;
            }).ToList();
            var actions = multiCondition.Actions.Select(a => {
                var action = CloneActionFromBase(a, copyContext, out var isCloned);
                if (isCloned) { isAnyCloned = true; }
                return action;
            }).ToList();
            var elseActions = multiCondition.ElseActions.Select(a => {
                var condition = CloneActionFromBase(a, copyContext, out var isCloned);
                if (isCloned) { isAnyCloned = true; }
                return condition;
            }).ToList();
            if (!isAnyCloned) { return multiCondition; }
            var multi = new MultiCondition();
            multi.Conditions.AddRange(conditions);
            multi.Actions.AddRange(actions);
            multi.ElseActions.AddRange(elseActions);
            return multi;
        }

        /// <summary>
        /// Actions that are not expression-setting are returned unchanged and uncloned. A value
        /// that formats to a non-expression counts as cloned only when formatting changed it beyond
        /// letter case. An expression counts as cloned only when it had local parameters to
        /// rewrite.
        /// </summary>
        private static ConditionAction CloneActionFromBase(ConditionAction action, CopyContext copyContext, out bool isCloned) {
            isCloned = false;
            if (action.ActionType != ConditionActionType.SetPropertyValueFromExpression) { return action; }
            var value = FunctionExpression.FormatValue(action.Value, out var isFunctionExpression);
            if (!isFunctionExpression) { isCloned = !string.Equals(action.Value, value, StringComparison.OrdinalIgnoreCase); } 
            else {
                value = CloneFunctionExpression(value, copyContext, false);
                if (value != null) { isCloned = true; }
            }
            return new ConditionAction { ActionType = action.ActionType, Value = value };
        }

        /// <summary>
        /// Values of kind None are returned as is; other kinds need a non-empty value. Expressions
        /// are rewritten when they contain local parameters. A property value is rewritten only
        /// when it is a local parameter: it becomes its full path under the parent, and that target
        /// gets this property added to its impacted set.
        /// </summary>
        private static ValueInfo CloneValueInfoFromBase(ValueInfo valueInfo, CopyContext copyContext, bool validationImpacted, 
            out bool isCloned) {
            isCloned = false;
            if (valueInfo.Type == ValueInfoType.None) { return valueInfo; }
            var value = PrimitiveValueConverter.ConvertToString(valueInfo.Value);
            if (string.IsNullOrEmpty(value)) { throw InvalidFormat("ValueInfo with ValueInfoType as Property or Expression must have a value."); }
            if (valueInfo.Type == ValueInfoType.Expression) {
                value = CloneFunctionExpression(value, copyContext, validationImpacted);
                if (value == null) { return valueInfo; }
            }
            else {
                if (!IsLocalPropertyName(value, out var localPropertyName)) { return valueInfo; }
                value = FindPathInRoot(copyContext, localPropertyName);
                FindAndAddImpactedProperty(copyContext, validationImpacted, value);
            }
            isCloned = true;
            return new ValueInfo {Type = valueInfo.Type, Value = value};
        }

        /// <summary>
        /// Returns null when the expression has no local parameters, which callers read as "no
        /// rewrite". Otherwise it rebuilds the expression with the same name: local property
        /// parameters become full root paths with impact registered, other property parameters keep
        /// their identifier, and constants are copied.
        /// </summary>
        private static string CloneFunctionExpression(string expression, CopyContext copyContext, bool validationImpacted) {
            var originalExpression = FunctionExpression.Create(expression);
            if (!originalExpression.HasLocalParameters) { return null; }
            var builder = FunctionExpression.CreateExpressionBuilder();
            builder.Name = originalExpression.Name;
            foreach (var parameter in originalExpression.Parameters) {
                if (parameter is FunctionExpressionParameter expressionParameter) {
                    var propertyName = expressionParameter.PropertyName;
                    if (expressionParameter.IsLocalParameter) {
                        propertyName = FindPathInRoot(copyContext, propertyName);
                        FindAndAddImpactedProperty(copyContext, validationImpacted, propertyName);
                    }
                    builder.AddPropertyParameter(propertyName, expressionParameter.ObjectIdentifier);
                }
                else { builder.AddConstantParameter(parameter); }
            }
            return builder.ToString();
        }

        /// <summary>
        /// The compared value and the compared property are rewritten independently, and either one
        /// sets isCloned. A new Condition is created only when at least one of them changed.
        /// </summary>
        private static Condition CloneConditionFromBase(Condition condition, CopyContext copyContext, bool validationCondition, 
            out bool isCloned) {
            isCloned = false;
            ValueInfo valueInfo = null;
            if (condition.Value != null) { valueInfo = CloneValueInfoFromBase(condition.Value, copyContext, validationCondition, out isCloned); }
            string propertyName = condition.PropertyFullName;
            if (!string.IsNullOrEmpty(condition.PropertyFullName) && IsLocalPropertyName(condition.PropertyFullName, out var localPropertyName)) {
                propertyName = FindPathInRoot(copyContext, localPropertyName);
                FindAndAddImpactedProperty(copyContext, validationCondition, propertyName);
                isCloned = true;
            }
            if (!isCloned) { return condition; }
            return new Condition { Operator = condition.Operator, PropertyFullName = propertyName, Value = valueInfo };
        }

        /// <summary>
        /// Throws if the rewritten path is not in the root collection, which is how a base
        /// reference with no counterpart under the derived property fails.
        /// </summary>
        private static void FindAndAddImpactedProperty(CopyContext copyContext, bool validationImpacted, string dependentPropertyFullPath) {
            var property = copyContext.RootCollection[dependentPropertyFullPath];
            if (property == null) {
                throw new PropertyDefinitionNotFoundException(dependentPropertyFullPath,
                    "Property '" + dependentPropertyFullPath + "' not found in the root collection.");
            }
            if (validationImpacted) { property.ValidationImpactedProperties.Add(copyContext.CurrentProperty.PropertyFullName); }
            else { property.ConditionImpactedProperties.Add(copyContext.CurrentProperty.PropertyFullName); }
        }

        /// <summary>
        /// Turns a name relative to the base definition into a path relative to the root
        /// collection. Each segment is matched to the child whose BasePropertyName equals it, and
        /// that child's own PropertyName is appended. Example: ParentName "Header" and one segment
        /// "Caption" whose matching child is named "Title" give "Header.Title". An unmatched
        /// segment throws.
        /// </summary>
        private static string FindPathInRoot(CopyContext copyContext, string conditionPropertyName) {
            var rootProperty = copyContext.RootProperty;
            var builder = StringBuilderCache.Acquire(copyContext.ParentName.Length);
            builder.Append(copyContext.ParentName);
            foreach (var property in conditionPropertyName.EnumeratePropertyNames()) {
                rootProperty = rootProperty.Children.FirstOrDefault(c => c.BasePropertyName == property);
                if (rootProperty == null) { throw new PropertyDefinitionNotFoundException(conditionPropertyName); }
                builder.Append('.').Append(rootProperty.PropertyName);
            }
            return StringBuilderCache.GetStringAndRelease(builder);
        }

        /// <summary>
        /// True only when the text parses as a FunctionExpressionParameter marked local; its
        /// PropertyName is then returned through the out parameter.
        /// </summary>
        private static bool IsLocalPropertyName(string propertyName, out string localPropertyName) {
            if (FunctionExpression.ToFunctionExpressionParameter(propertyName) is FunctionExpressionParameter expressionParameter &&
                expressionParameter.IsLocalParameter) {
                localPropertyName = expressionParameter.PropertyName;
                return true;
            }
            localPropertyName = null;
            return false;
        }

        /// <summary>
        /// Holds the state for cloning rules onto one property: the property receiving the copies,
        /// the complex property where path lookup starts, the collection searched for impacted
        /// properties, and that root's dotted path.
        /// </summary>
        private sealed class CopyContext {

            /// <summary>
            /// Receives the appended rules, and its full name is what gets recorded in the impacted
            /// sets.
            /// </summary>
            public PropertyDefinition CurrentProperty { get; set; }

            public PropertyDefinition RootProperty { get; set; }

            public PropertyDefinitionCollection RootCollection { get; set; }

            public string ParentName { get; set; }

        }
    }
}
