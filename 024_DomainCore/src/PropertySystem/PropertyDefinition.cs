using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using JetBrains.Annotations;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// This class defines the attributes of the property field that you create with a Manager Template Builder.
    /// </summary>
    [DebuggerDisplay("Name: {PropertyFullName}, Type:{PropertyType}")]
    public class PropertyDefinition : FreezableBase
    {
        /// <summary>
        /// The default value for <see cref="BindingMode"/>.
        /// </summary>
        public const BindingMode DefaultBindingMode = BindingMode.TwoWay;

        /// <summary>
        /// The default value <see cref="AllowAsBindingSource"/> => true.
        /// </summary>
        public const bool DefaultAllowAsBindingSource = true;

        /// <summary>
        /// The default value for <see cref="WriteMode"/> = <see cref="Domain.Core.BindingSystem.WriteMode.All"/>.
        /// </summary>
        public const WriteMode DefaultWriteMode = WriteMode.All;

        /// <summary>
        /// The default value for <see cref="ShowAtInstance"/> = true.
        /// </summary>
        public const bool DefaultShowAtInstance = true;

        /// <summary>
        /// The default value for <see cref="IsList"/> => false.
        /// </summary>
        public const bool DefaultIsList = false;

        /// <summary>
        /// The default value for <see cref="AffectsRender"/> => false.
        /// </summary>
        public const bool DefaultAffectsRender = false;

        /// <summary>
        /// The default value for <see cref="AffectsArrange"/> => false.
        /// </summary>
        public const bool DefaultAffectsArrange = false;

        /// <summary>
        /// Shared fallback returned by BindingMetadata only when this definition is frozen and
        /// neither it nor any base sets metadata. It is frozen so no caller can change the shared
        /// instance.
        /// </summary>
        private static readonly BindingMetadata DefaultMetadata = new BindingMetadata().AsFrozen();

        private Guid? _id;

        private string _basePropertyName;
        private string _propertyName;

        private string _propertyType;
        private bool? _isList;
        private int _listStartIndex;

        private BindingMode? _supportedBindingMode;
        private bool? _affectsRender;
        private bool? _affectsArrange;

        private WriteMode? _writeMode;
        private bool? _allowAsBindingSource;

        private bool? _showAtInstance;

        private object _defaultValue;
        private string _presentationType;
        private string _localizationKey;

        private FirstLevelCategory _firstLevelCategory;
        private SecondLevelCategory _secondLevelCategory;

        private string _description;
        private string _descriptionLocalizationKey;
        private string _altDescriptionLocalizationKey;

        private PropertyDefinition _basePropertyDefinition;

        private PropertyDefinition _parent;
        private bool _isAddedInCollection;

        private string _propertyFullName;

        private ValidationInfoCollection _validationInfo;
        private MultiConditionCollection _conditions;
        private bool _propertiesCopiedFromSibling;
        private BindingMetadata _bindingMetadata;

        /// <summary>
        /// Once set, the base drives PropertyType and IsList completely, and supplies every other
        /// attribute whose local value is null (or None for the categories).
        /// </summary>
        [IgnoreDataMember]
        internal PropertyDefinition BasePropertyDefinition
        {
            get => _basePropertyDefinition;
            set
            {
                if (IsAddedInCollection)
                {
                    throw new InvalidOperationException("Cannot change the BasePropertyDefinition once added to the collection.");
                }

                // When a base is given and the binding sources were not overridden locally, the
                // base's sources are appended. Setting the base again appends them again, and
                // clearing it to null leaves the copied sources in place.
                this.SetProperty(ref _basePropertyDefinition, value);

                if (value != null && !SupportedBindingSources.IsOverriden)
                {
                    SupportedBindingSources.AddRange(BasePropertyDefinition.SupportedBindingSources);
                }
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        [IgnoreDataMember]
        public PropertyDefinition Parent
        {
            get => _parent;
            internal set
            {
                // The cached full path depends on the parent chain, so it is cleared only when the
                // parent actually changes.
                if (SetProperty(ref _parent, value))
                {
                    _propertyFullName = null;
                }
            }
        }

        [IgnoreDataMember]
        internal bool IsAddedInCollection
        {
            get => _isAddedInCollection;
            set => SetProperty(ref _isAddedInCollection, value);
        }

        [SerializationOrder(1)]
        public Guid? Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        /// <summary>
        /// Gets or sets the name of the base property.
        /// </summary>
        /// <value>The name of the base property.</value>
        [SerializationOrder(2)]
        public string BasePropertyName
        {
            // A linked base definition takes precedence over the stored name, so the name follows
            // the base even when _basePropertyName differs.
            get => BasePropertyDefinition?.PropertyName ?? _basePropertyName;
            set
            {
                if (IsAddedInCollection)
                {
                    throw new InvalidOperationException("Cannot change the BasePropertyName once added to the collection.");
                }

                // The cached full path is cleared even if the name did not change, because
                // PropertyName can fall back to BasePropertyName.
                SetProperty(ref _basePropertyName, value);
                _propertyFullName = null;
            }
        }

        [SerializationOrder(3)]
        public string PropertyName
        {
            // When no own name is set, the base name is used. The collection key and the full path
            // therefore depend on both fields, which is why both setters are blocked once the
            // definition is in a collection.
            get => _propertyName ?? BasePropertyName;
            set
            {
                if (IsAddedInCollection)
                {
                    throw new InvalidOperationException("Cannot change the PropertyFullName once added to the collection.");
                }

                // Only the own cache is cleared. Children already added keep their cached full
                // paths, but since renaming is blocked while added, a name can only change before
                // the item enters a collection.
                SetProperty(ref _propertyName, value);
                _propertyFullName = null;
            }
        }

        /// <summary>
        /// Gets the absolute name of the property. This name is computed from the path of the property relative to the root property.
        /// </summary>
        [IgnoreDataMember]
        public string PropertyFullName => _propertyFullName ?? (_propertyFullName = GetFullPath());

        /// <summary>
        /// Gets or sets the type of the property.
        /// </summary>
        /// <value>The type of the property.</value>
        [SerializationOrder(4)]
        public string PropertyType
        {
            // The base type always wins. A local type is only used when there is no base
            // definition.
            get => BasePropertyDefinition?.PropertyType ?? _propertyType;
            set
            {
                // Values set while a base is linked are silently ignored rather than stored, so
                // they cannot contradict the base type.
                if (_basePropertyDefinition == null)
                {
                    // Note: The property type must be consistent with the Base Property definitions
                    //       data type
                    SetProperty(ref _propertyType, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the property is a list or not.
        /// </summary>
        [SerializationOrder(5)]
        public bool IsList
        {
            // The base decides list-ness when present. Otherwise the local value applies, falling
            // back to DefaultIsList.
            get => BasePropertyDefinition?.IsList ?? _isList ?? DefaultIsList;
            set
            {
                if (_basePropertyDefinition == null)
                {
                    SetProperty(ref _isList, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the default value of the property.
        /// </summary>
        [CanBeNull]
        [SerializationOrder(6)]
        public object DefaultValue
        {
            // A null local value means "inherit". A local value that is explicitly null cannot
            // hide a non-null base default.
            get => _defaultValue ?? BasePropertyDefinition?.DefaultValue;
            set
            {
                // NOTE: This is to avoid the default value being serialized explicitly when the
                //       inherited value is same as the local value.
                if (Equals(BasePropertyDefinition?.DefaultValue, value))
                {
                    // Storing null here keeps the local field empty, so later changes to the base
                    // default still flow through.
                    SetProperty(ref _defaultValue, null);
                    return;
                }

                SetProperty(ref _defaultValue, value);
            }
        }

        [SerializationOrder(7)]
        public WriteMode WriteMode
        {
            // The priority is local override, then base, then the class default. The same pattern
            // is used by the other nullable attributes below.
            get => _writeMode ?? BasePropertyDefinition?.WriteMode ?? DefaultWriteMode;
            set
            {
                // NOTE: This is to avoid the write mode being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.WriteMode == value)
                {
                    SetProperty(ref _writeMode, null);
                    return;
                }

                SetProperty(ref _writeMode, value);
            }
        }

        [SerializationOrder(8)]
        public BindingMode SupportedBindingMode
        {
            get => _supportedBindingMode ?? BasePropertyDefinition?.SupportedBindingMode ?? DefaultBindingMode;
            set
            {
                // NOTE: This is to avoid the supported binding mode being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.SupportedBindingMode == value)
                {
                    SetProperty(ref _supportedBindingMode, null);
                    return;
                }

                SetProperty(ref _supportedBindingMode, value);
            }
        }

        [SerializationOrder(9)]
        public bool AllowAsBindingSource
        {
            get => _allowAsBindingSource ?? BasePropertyDefinition?.AllowAsBindingSource ?? DefaultAllowAsBindingSource;
            set
            {
                // NOTE: This is to avoid the allow_as_binding_source being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.AllowAsBindingSource == value)
                {
                    SetProperty(ref _allowAsBindingSource, null);
                    return;
                }

                SetProperty(ref _allowAsBindingSource, value);
            }
        }

        [SerializationOrder(10)]
        public bool ShowAtInstance
        {
            get => _showAtInstance ?? BasePropertyDefinition?.ShowAtInstance ?? DefaultShowAtInstance;
            set
            {
                // NOTE: This is to avoid the show_at_instance being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.ShowAtInstance == value)
                {
                    SetProperty(ref _showAtInstance, null);
                    return;
                }

                SetProperty(ref _showAtInstance, value);
            }
        }

        [SerializationOrder(11)]
        public string PresentationType
        {
            get => _presentationType ?? BasePropertyDefinition?.PresentationType;
            set
            {
                // NOTE: This is to avoid the presentation_type being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.PresentationType == value)
                {
                    SetProperty(ref _presentationType, null);
                    return;
                }

                SetProperty(ref _presentationType, value);
            }
        }

        [SerializationOrder(12)]
        public string Description
        {
            get => _description ?? BasePropertyDefinition?.Description;
            set
            {
                // NOTE: This is to avoid the description being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.Description == value)
                {
                    SetProperty(ref _description, null);
                    return;
                }

                SetProperty(ref _description, value);
            }
        }

        [SerializationOrder(13)]
        public string LocalizationKey
        {
            get => _localizationKey ?? BasePropertyDefinition?.LocalizationKey;
            set
            {
                // NOTE: This is to avoid the localization_key being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.LocalizationKey == value)
                {
                    SetProperty(ref _localizationKey, null);
                    return;
                }

                SetProperty(ref _localizationKey, value);
            }
        }

        [SerializationOrder(14)]
        public string DescriptionLocalizationKey
        {
            get => _descriptionLocalizationKey ?? BasePropertyDefinition?.DescriptionLocalizationKey;
            set
            {
                // NOTE: This is to avoid the description_localization_key being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.DescriptionLocalizationKey == value)
                {
                    SetProperty(ref _descriptionLocalizationKey, null);
                    return;
                }

                SetProperty(ref _descriptionLocalizationKey, value);
            }
        }

        [SerializationOrder(15)]
        public FirstLevelCategory FirstLevelCategory
        {
            // None doubles as "not set", so a derived definition cannot override a base category
            // with None. The same applies to SecondLevelCategory.
            get => _firstLevelCategory == FirstLevelCategory.None && BasePropertyDefinition != null
                ? BasePropertyDefinition.FirstLevelCategory
                : _firstLevelCategory;
            set
            {
                // NOTE: This is to avoid the FirstLevelCategory being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.FirstLevelCategory == value)
                {
                    // Resetting to None makes the getter fall back to the base again.
                    SetProperty(ref _firstLevelCategory, FirstLevelCategory.None);
                    return;
                }

                SetProperty(ref _firstLevelCategory, value);
            }
        }

        [SerializationOrder(16)]
        public SecondLevelCategory SecondLevelCategory
        {
            get => _secondLevelCategory == SecondLevelCategory.None && BasePropertyDefinition != null
                    ? BasePropertyDefinition.SecondLevelCategory
                    : _secondLevelCategory;
            set
            {
                // NOTE: This is to avoid the SecondLevelCategory being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.SecondLevelCategory == value)
                {
                    SetProperty(ref _secondLevelCategory, SecondLevelCategory.None);
                    return;
                }

                SetProperty(ref _secondLevelCategory, value);
            }
        }

        [SerializationOrder(17)]
        public bool AffectsRender
        {
            get => _affectsRender ?? BasePropertyDefinition?.AffectsRender ?? DefaultAffectsRender;
            set
            {
                // NOTE: This is to avoid the affects_render being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.AffectsRender == value)
                {
                    SetProperty(ref _affectsRender, null);
                    return;
                }

                SetProperty(ref _affectsRender, value);
            }
        }

        [SerializationOrder(18)]
        public bool AffectsArrange
        {
            get => _affectsArrange ?? BasePropertyDefinition?.AffectsArrange ?? DefaultAffectsArrange;
            set
            {
                // NOTE: This is to avoid the affects_arrange being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.AffectsArrange == value)
                {
                    SetProperty(ref _affectsArrange, null);
                    return;
                }

                SetProperty(ref _affectsArrange, value);
            }
        }

        [SerializationOrder(19)]
        public string AltDescriptionLocalizationKey
        {
            get => _altDescriptionLocalizationKey ?? BasePropertyDefinition?.AltDescriptionLocalizationKey;
            set
            {
                // NOTE: This is to avoid the alt_description_localization_key being serialized explicitly when the
                //       inherited value is same as the local value.
                if (BasePropertyDefinition?.AltDescriptionLocalizationKey == value)
                {
                    SetProperty(ref _altDescriptionLocalizationKey, null);
                    return;
                }

                SetProperty(ref _altDescriptionLocalizationKey, value);
            }
        }

        [SerializationOrder(20)]
        public BindingMetadata BindingMetadata
        {
            // Returns null when unfrozen with no metadata anywhere. Callers that mutate metadata
            // before freezing must assign an instance first.
            get => _bindingMetadata ?? BasePropertyDefinition?.BindingMetadata ?? (IsFrozen ? DefaultMetadata : null);
            set => SetProperty(ref _bindingMetadata, value);
        }

        [SerializationOrder(21)]
        public BindingTypeCollection SupportedBindingSources { get; }

        [IgnoreDataMember]
        public FreezableCollection<string> ValidationImpactedProperties { get; }

        [IgnoreDataMember]
        public FreezableCollection<string> ConditionImpactedProperties { get; }

        [SerializationOrder(22)]
        public ValidationInfoCollection ValidationInfo
        {
            get
            {
                // The first access may swap the backing collections for those of a sibling list
                // element. Reading the fields directly before that would bypass the shared rules.
                UpdatePropertiesFromRootSibling();
                return _validationInfo;
            }
        }

        [SerializationOrder(23)]
        public MultiConditionCollection Conditions
        {
            get
            {
                UpdatePropertiesFromRootSibling();
                return _conditions;
            }
        }

        [SerializationOrder(24)]
        public PropertyDefinitionCollection Children { get; }

        /// <summary>
        /// Gets or sets the list start index.
        /// </summary>
        /// <value>The list start index.</value>
        [SerializationOrder(25)]
        public int ListStartIndex
        {
            get => _listStartIndex;
            set => SetProperty(ref _listStartIndex, value);
        }

        public PropertyDefinition()
        {
            // The owner is passed so that children added here get this definition as their Parent,
            // which the full-path and sibling lookups depend on.
            Children = new PropertyDefinitionCollection(this);
            SupportedBindingSources = new BindingTypeCollection();

            _validationInfo = new ValidationInfoCollection();
            _conditions = new MultiConditionCollection();

            ValidationImpactedProperties = new FreezableCollection<string>();
            ConditionImpactedProperties = new FreezableCollection<string>();
        }

        /// <summary>
        /// Freezes collections
        /// </summary>
        protected override void FreezeOverride()
        {
            // The backing fields are frozen directly. Going through ValidationInfo or Conditions
            // would trigger sibling sharing during freeze, and a collection already shared from a
            // frozen sibling would be frozen again.
            _validationInfo.Freeze();
            _bindingMetadata?.Freeze();

            SupportedBindingSources.Freeze();
            _conditions.Freeze();

            ConditionImpactedProperties.Freeze();
            ValidationImpactedProperties.Freeze();

            Children.Freeze();
        }

        /// <summary>
        /// Returns <c>true</c> if no attribute is overriden explictly refer to <see cref="PropertyDefinition"/>.
        /// </summary>
        public bool IsDefault()
        {
            // A definition without a base is never considered default, because every attribute it
            // has is its own.
            if (BasePropertyDefinition == null)
            {
                return false;
            }

            // Any local rule, condition, impact entry or binding source counts as an override.
            // This includes binding sources copied in from the base when BasePropertyDefinition
            // was set.
            if (ValidationInfo.Count > 0 ||
                Conditions.Count > 0 ||
                ValidationImpactedProperties.Count > 0 ||
                ConditionImpactedProperties.Count > 0 ||
                SupportedBindingSources.Count > 0)
            {
                return false;
            }

            if (!IsBasicPropertiesSameAsBase())
            {
                return false;
            }

            // Every descendant must also be default. An empty child list passes.
            return Children.All(c => c.IsDefault());
        }

        private bool IsBasicPropertiesSameAsBase()
        {
            // PropertyName is compared too, so a renamed derived definition is not default.
            return BasePropertyDefinition.AffectsArrange == AffectsArrange &&
                   BasePropertyDefinition.AffectsRender == AffectsRender &&
                   BasePropertyDefinition.AllowAsBindingSource == AllowAsBindingSource &&
                   BasePropertyDefinition.WriteMode == WriteMode &&
                   Equals(BasePropertyDefinition.DefaultValue, DefaultValue) &&
                   BasePropertyDefinition.FirstLevelCategory == FirstLevelCategory &&
                   BasePropertyDefinition.IsList == IsList &&
                   BasePropertyDefinition.ListStartIndex == ListStartIndex &&
                   BasePropertyDefinition.LocalizationKey == LocalizationKey &&
                   BasePropertyDefinition.PresentationType == PresentationType &&
                   BasePropertyDefinition.PropertyName == PropertyName &&
                   BasePropertyDefinition.PropertyType == PropertyType &&
                   BasePropertyDefinition.SecondLevelCategory == SecondLevelCategory &&
                   BasePropertyDefinition.ShowAtInstance == ShowAtInstance &&
                   BasePropertyDefinition.SupportedBindingMode == SupportedBindingMode &&
                   BasePropertyDefinition.Description == Description &&
                   BasePropertyDefinition.DescriptionLocalizationKey == DescriptionLocalizationKey &&
                   BasePropertyDefinition.AltDescriptionLocalizationKey == AltDescriptionLocalizationKey;
        }

        private string GetFullPath()
        {
            // Example: a parent named "A" and this definition named "B" give A's full path with B
            // appended via AppendPropertyName. The parent's cached value is reused.
            return Parent != null
                ? Parent.PropertyFullName.AppendPropertyName(PropertyName)
                : PropertyName;
        }

        private void UpdatePropertiesFromRootSibling()
        {
            // The sharing decision is made only once. Later tree changes, such as a new parent or
            // new siblings, do not re-run it.
            if (_propertiesCopiedFromSibling)
            {
                return;
            }

            var rootSibling = GetFirstRootSibling();
            if (rootSibling != null)
            {
                // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                _conditions = rootSibling._conditions;
                // ReSharper disable once PossiblyMistakenUseOfParamsMethod
                _validationInfo = rootSibling._validationInfo;
            }

            _propertiesCopiedFromSibling = true;
        }

        /// <summary>
        /// Gets the first sibling (recursive) which is not found inside a list. Returns null if such a sibling is not found.
        /// For example consider the following property definition hierarchy.
        /// - Property1
        /// - - SubProp1
        /// - - - Sep[List]
        /// - - - - Omi[List]
        /// - - - - - Sub A
        /// - - Item[list]
        /// - - - Sub A
        ///         In the above example, for the property definition 'SubProp1' the rootSibling would be Property1>>Item>>Sub A,
        /// but for the property definition 'Sep' with the hierarchy Property1>>SubProp1>>Sep, the root sibling is null,
        /// since it is inside a list.
        /// </summary>
        private PropertyDefinition GetFirstRootSibling()
        {
            // rootSiblingPath is built from the leaf upward, so it is walked in reverse below,
            // from the top-level child of the list down to the leaf.
            var parentList = GetParentList(out var rootSiblingPath);

            if (parentList == null)
            {
                return null;
            }

            PropertyDefinition rootSibling = null;
            for (var index = rootSiblingPath.Count - 1; index >= 0; index--)
            {
                // Any missing segment makes the next GetDirectItem lookup fail with a null
                // reference, rather than returning null.
                rootSibling = rootSibling == null
                        ? parentList.Children.GetDirectItem(rootSiblingPath[index])
                        : rootSibling.Children.GetDirectItem(rootSiblingPath[index]);
            }

            return rootSibling;
        }

        /// <summary>
        /// Gets the list reference.
        /// </summary>
        private PropertyDefinition GetParentList(out IList<string> rootSiblingPath)
        {
            var instance = this;
            var parent = Parent;
            PropertyDefinition parentList = null;
            rootSiblingPath = null;

            // This stays true only while every list element crossed on the way up is named "0". In
            // that case this definition is the element-0 template itself and has no sibling to
            // copy from.
            var all0 = true;

            while (parent != null)
            {
                if (rootSiblingPath == null)
                {
                    rootSiblingPath = new List<string>();
                }

                if (parent.IsList)
                {
                    // we need to get the root property the list is positioned under, so keep looping up until we reach the base property.
                    parentList = parent;

                    if (all0)
                    {
                        // Only the innermost list crossed is checked. Outer lists in the chain do
                        // not reset the flag.
                        all0 = instance.PropertyName == "0";
                    }

                    // Each list level maps to its element "0", so the path leads to the same
                    // position inside the first element.
                    rootSiblingPath.Add("0");
                }
                else
                {
                    rootSiblingPath.Add(instance.PropertyName);
                }

                instance = parent;
                parent = parent.Parent;
            }

            // Means it is alwaye index 0, which implies not part of list. Do not copy existing rules.
            if (all0)
            {
                return null;
            }

            // The outermost list in the ancestor chain is returned, because the loop keeps
            // overwriting parentList while it walks up.
            return parentList;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return $"Name: {PropertyName}, Type:{PropertyType}";
        }

        /// <summary>
        /// This is used to create a cachable copy of the propertydefinitions.
        /// </summary>
        /// <returns>Returns a copy of the propertydefinition which is safe to cache.</returns>
        internal PropertyDefinition CreateCopy()
        {
            // Local fields are copied rather than computed values, so the copy keeps the "inherit"
            // state. The base link and parent are not copied, and the copy is unfrozen.
            var copy = new PropertyDefinition
            {
                _affectsArrange = _affectsArrange,
                _affectsRender = _affectsRender,
                _allowAsBindingSource = _allowAsBindingSource,
                _writeMode = _writeMode,
                _basePropertyName = _basePropertyName,
                _defaultValue = _defaultValue,
                _description = _description,
                _descriptionLocalizationKey = _descriptionLocalizationKey,
                _firstLevelCategory = _firstLevelCategory,
                _id = _id,
                _isList = _isList,
                _listStartIndex = _listStartIndex,
                _localizationKey = _localizationKey,
                _presentationType = _presentationType,
                _propertyName = _propertyName,
                _propertyType = _propertyType,
                _secondLevelCategory = _secondLevelCategory,
                _showAtInstance = _showAtInstance,
                _supportedBindingMode = _supportedBindingMode,
                _bindingMetadata = _bindingMetadata,
                _altDescriptionLocalizationKey = _altDescriptionLocalizationKey
            };

            copy.Children.AddRange(Children.Select(c => c.CreateCopy()));
            copy.ConditionImpactedProperties.AddRange(ConditionImpactedProperties);
            copy.SupportedBindingSources.AddRange(SupportedBindingSources);
            copy.ValidationImpactedProperties.AddRange(ValidationImpactedProperties);
            // Copying through the Conditions and ValidationInfo getters first applies sibling
            // sharing on the source. On the new copy it resolves before the copy has a parent, so
            // the copy keeps its own collections.
            copy.Conditions.AddRange(Conditions.Select(CreateCopy));
            copy.ValidationInfo.AddRange(ValidationInfo.Select(CreateCopy));
            return copy;
        }

        private static MultiCondition CreateCopy(MultiCondition condition)
        {
            var copy = new MultiCondition();

            copy.Actions.AddRange(condition.Actions.Select(CreateCopy));
            copy.ElseActions.AddRange(condition.ElseActions.Select(CreateCopy));
            copy.Conditions.AddRange(condition.Conditions.Select(CreateCopy));

            return copy;
        }

        private static ValidationInfo CreateCopy(ValidationInfo validationInfo)
        {
            var copy = new ValidationInfo
            {
                ErrorLevel = validationInfo.ErrorLevel,
                ErrorMessageKey = validationInfo.ErrorMessageKey,
                Type = validationInfo.Type
            };

            foreach (var kvp in validationInfo.Parameters)
            {
                copy.Parameters.Add(kvp.Key, CreateCopy(kvp.Value));
            }

            copy.ValidationConditions.AddRange(validationInfo.ValidationConditions.Select(CreateCopy));

            return copy;
        }

        private static ConditionAction CreateCopy(ConditionAction action)
        {
            return new ConditionAction
            {
                ActionType = action.ActionType,
                Value = action.Value
            };
        }

        private static Condition CreateCopy(Condition condition)
        {
            return new Condition
            {
                Operator = condition.Operator,
                PropertyFullName = condition.PropertyFullName,
                Value = CreateCopy(condition.Value)
            };
        }

        private static ValueInfo CreateCopy(ValueInfo valueInfo)
        {
            return new ValueInfo
            {
                Type = valueInfo.Type,
                Value = valueInfo.Value
            };
        }
    }
}
