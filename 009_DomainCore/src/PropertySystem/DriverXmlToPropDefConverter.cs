/*
 * Builds property definition collections for a driver and for its equipment from a driver XML
 * document, and adds the enum types it needs to a shared dictionary. The constructor reads the
 * scan-off and string-encoding flags and the module name once. ConvertDriver starts from UILayout
 * fields, while ConvertEquipment starts from Group elements, each turned into a struct property.
 * Both then merge in PropertyInfo entries, which supply defaults, validation rules and nested
 * Condition trees that enable, disable or set child properties from a parent's value. Finally they
 * drop SetValue actions that only restore the default and append fixed read-only properties.
 */
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Domain.Core.PropertySystem
{
    internal class DriverXmlToPropDefConverter
    {
        /// <summary>
        /// Names whose instance visibility is switched off in IsPropertyVisible, unless the name is
        /// one of the string-encoding names handled before this set is consulted.
        /// </summary>
        private static readonly HashSet<string> HiddenProperties = new HashSet<string>
        {
            "Frames"
        };
        /// <summary>
        /// Internal equipment names whose "Security" group gets the extra show/hide condition from
        /// AddConditionForSecurityStruct.
        /// </summary>
        private static readonly HashSet<string> EquipmentName = new HashSet<string>
        {
            "PacDriveEquipment"
        };
        private readonly XContainer _driverDocument;
        /// <summary>
        /// Shared enum registry supplied by the caller. It is mutated here: module-prefixed choice
        /// enums and numbered serial enums are added, and existing entries are reused when they
        /// match.
        /// </summary>
        private readonly IDictionary<string, EnumDefinition> _enumDefinitions;
        /// <summary>
        /// Prefix for choice enum names, so the same field name in different modules gives distinct
        /// enum types.
        /// </summary>
        private readonly string _moduleName;
        /// <summary>
        /// When false, ScanOffControl entries are skipped during PropertyInfo merging and no
        /// ScanOffStatus property is appended to equipment.
        /// </summary>
        private readonly bool _isSupportScanOff;
        /// <summary>
        /// Decides whether StringEncode and StringMode are shown at instance level.
        /// </summary>
        private readonly bool _isSupportStringEncoding;

        public DriverXmlToPropDefConverter(XContainer driverDocument, IDictionary<string, EnumDefinition> enumDefinitions)
        {
            _driverDocument = driverDocument;
            _enumDefinitions = enumDefinitions;

            // Reads the flag from an Information/Property element with ID "SupportsScanOff" under
            // the first root element; a missing element or a value that does not convert to true
            // leaves the flag false. First() throws if the document has no elements.
            _isSupportScanOff = PrimitiveValueConverter.TryConvertToBool(driverDocument.Elements().First().Elements("Information")
                                                                            .Elements("Property").FirstOrDefault(x => x.Attribute("ID")?.Value == "SupportsScanOff")?.Value) == true;

            _isSupportStringEncoding = PrimitiveValueConverter.TryConvertToBool(driverDocument.Elements().First().Elements("Information")
                                                                            .Elements("Property").FirstOrDefault(x => x.Attribute("ID")?.Value == "EnableStringEncoding")?.Value) == true;

            // First() throws InvalidOperationException when no PropertyInfo Property named
            // "ModuleName" exists, so constructing the converter fails for such documents.
            _moduleName = driverDocument.Descendants("PropertyInfo").Descendants("Property")
                                        .First(x => (string)x.Attribute("Name") == "ModuleName").Value;
        }

        /// <summary>
        /// Order matters: struct groups must exist before PropertyInfo merging so entries can be
        /// matched to them, and the SetValue pruning must run after all conditions are built but
        /// before the fixed properties are appended.
        /// </summary>
        public PropertyDefinitionCollection ConvertEquipment(XContainer equipmentElement)
        {
            var propDefs = new PropertyDefinitionCollection();
            // Groups that yield no Field children are dropped, so empty groups never appear as
            // struct properties.
            propDefs.AddRange(equipmentElement.Descendants("Group").Select(x => CreateStructPropertyDefinition(x,equipmentElement))
                                              .Where(x => x.Children.Count > 0));

            CreatePropertiesFromPropertyInfoElement(propDefs, equipmentElement);
            // Runs after all conditions have been created, because the nested conditions added
            // during PropertyInfo merging are what produce the SetValue actions it inspects.
            RemoveSetValueConditionsIfSameAsDefaultValue(propDefs);
            propDefs.AddRange(CreateInformationProperties(equipmentElement));
            propDefs.AddRange(CreateErrorStatusProperties());
            propDefs.AddRange(CreateScanOffControlProperties());
            return propDefs;
        }

        /// <summary>
        /// Driver conversion mirrors ConvertEquipment, but the base set comes from UILayout Field
        /// elements and the appended fixed property is PortName rather than the error and scan-off
        /// properties.
        /// </summary>
        public PropertyDefinitionCollection ConvertDriver()
        {
            var propDefs = new PropertyDefinitionCollection();
            var driverElement = _driverDocument.Elements("Driver").First();
            var uiLayoutElements = driverElement.Elements("UILayout");
            // Each UILayout Field becomes a top-level property definition here. Later PropertyInfo
            // entries with the same name then enrich these definitions instead of creating new
            // ones.
            propDefs.AddRange(uiLayoutElements.Descendants("Field").Select(CreatePropertyDefinition));

            CreatePropertiesFromPropertyInfoElement(propDefs, driverElement);
            RemoveSetValueConditionsIfSameAsDefaultValue(propDefs);
            propDefs.AddRange(CreateInformationProperties(driverElement));
            propDefs.AddRange(CreatePortNameProperties());
            return propDefs;
        }

        /// <summary>
        /// Each child of the first Information element becomes a hidden, read-only string property
        /// named by its ID attribute, with the element text as default. First() throws if no
        /// Information element exists.
        /// </summary>
        private static IEnumerable<PropertyDefinition> CreateInformationProperties(XContainer parentElement)
        {
            return parentElement.Elements("Information").First().Elements().Select(info => new PropertyDefinition
            {
                PropertyName = info.Attribute("ID")?.Value,
                PropertyType = "String",
                DefaultValue = info.Value,
                WriteMode = WriteMode.None,
                SupportedBindingMode = BindingMode.None,
                AllowAsBindingSource = false,
                ShowAtInstance = false
            });
        }

        /// <summary>
        /// Adds one PortName placeholder with an empty default. Its existence is what the Exists
        /// conditions built by AddSpeedTypeValidation and AddSioTypeValidation test for.
        /// </summary>
        private static IEnumerable<PropertyDefinition> CreatePortNameProperties()
        {
            yield return new PropertyDefinition
            {
                PropertyName = "PortName",
                PropertyType = "String",
                DefaultValue = "",
                WriteMode = WriteMode.None,
                SupportedBindingMode = BindingMode.None,
                FirstLevelCategory = FirstLevelCategory.None,
                AllowAsBindingSource = false,
                ShowAtInstance = false
            };
        }

        /// <summary>
        /// Yields ErrorFlag, then ErrorStatus, which is limited to the range 0 to 2 through a Range
        /// validation.
        /// </summary>
        private static IEnumerable<PropertyDefinition> CreateErrorStatusProperties()
        {
            yield return new PropertyDefinition
            {
                PropertyName = "ErrorFlag",
                PropertyType = "Boolean",
                DefaultValue = false,
                SupportedBindingMode = BindingMode.ReadOnly,
                AllowAsBindingSource = true,
                ShowAtInstance = false
            };

            var errorStatus = new PropertyDefinition
            {
                PropertyName = "ErrorStatus",
                PropertyType = "Int32",
                DefaultValue = 0,
                WriteMode = WriteMode.None,
                SupportedBindingMode = BindingMode.OneWay,
                AllowAsBindingSource = true,
                ShowAtInstance = false
            };
            // Validation is added before the yield, so consumers only ever see ErrorStatus with
            // its range rule attached.
            errorStatus.ValidationInfo.Add(CreateRangeValidation(0, 2));
            yield return errorStatus;
        }

        /// <summary>
        /// Lazy iterator that yields nothing when scan-off support is off, so AddRange adds zero
        /// items in that case.
        /// </summary>
        private IEnumerable<PropertyDefinition> CreateScanOffControlProperties()
        {
            if (_isSupportScanOff)
            {
                yield return new PropertyDefinition
                {
                    PropertyName = "ScanOffStatus",
                    PropertyType = "Boolean",
                    DefaultValue = false,
                    WriteMode = WriteMode.None,
                    SupportedBindingMode = BindingMode.OneWay,
                    AllowAsBindingSource = true,
                    ShowAtInstance = false
                };
            }
        }

        /// <summary>
        /// Walks the tree recursively through Children. If every SetValue action on a property sets
        /// the property's own default, all of those actions are stripped. Example: with default 5
        /// and two SetValue actions with value "5", both go; if one action had "7", all are kept.
        /// </summary>
        private static void RemoveSetValueConditionsIfSameAsDefaultValue(PropertyDefinitionCollection propDefItems)
        {
            foreach (var propDefItem in propDefItems)
            {
                var setActionCount = 0;
                var sameSetActionCount = 0;
                foreach (var conditionAction in propDefItem.Conditions.SelectMany(x => x.Actions).Where(x => x.ActionType == ConditionActionType.SetValue))
                {
                    setActionCount++;
                    // The default is converted to a string before comparing, since action values
                    // are created from XML text; object Equals therefore compares the two strings.
                    if (Equals(conditionAction.Value, PrimitiveValueConverter.ConvertToString(propDefItem.DefaultValue)))
                    {
                        sameSetActionCount++;
                    }
                }

                // Requiring setActionCount > 0 skips properties with no SetValue actions, where
                // both counters are zero.
                if (setActionCount > 0 && setActionCount == sameSetActionCount)
                {
                    RemoveSetValueConditions(propDefItem);
                }
                RemoveSetValueConditionsIfSameAsDefaultValue(propDefItem.Children);
            }
        }

        /// <summary>
        /// Removes every SetValue action and then deletes conditions left with neither actions nor
        /// else-actions; conditions still holding other actions, such as Enable, stay in place.
        /// </summary>
        private static void RemoveSetValueConditions(PropertyDefinition propDefItem)
        {
            // The index advances only when nothing was removed, because RemoveAt shifts the next
            // condition into slot i.
            for (var i = 0; i < propDefItem.Conditions.Count;)
            {
                var condition = propDefItem.Conditions[i];
                condition.Actions.RemoveAll(x => x.ActionType == ConditionActionType.SetValue);
                if (condition.Actions.Count == 0 && condition.ElseActions.Count == 0)
                {
                    propDefItem.Conditions.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Builds a struct property for one Group. Its default and localization key come from the
        /// first String element found one level below the group, and its children come from every
        /// Field nested under the group's child elements.
        /// </summary>
        private PropertyDefinition CreateStructPropertyDefinition(XElement group, XContainer equipmentElement)
        {
            var name = (string)group.Attribute("Name");
            var propertyDefinition = new PropertyDefinition
            {
                PropertyName = name,
                PropertyType = "Struct",
                DefaultValue = group.Elements().Elements("String").FirstOrDefault()?.Value,
                LocalizationKey = group.Elements().Elements("String").Attributes("StringID").FirstOrDefault()?.Value,
                WriteMode = WriteMode.None,
                SupportedBindingMode = BindingMode.None,
                AllowAsBindingSource = false
            };

            group.Elements().Descendants("Field").ToList().ForEach(
                field => {
                    var prop = CreatePropertyDefinition(field);
                    propertyDefinition.Children.Add(prop);
                });

            // The security condition is added only when the equipment's internal name is in
            // EquipmentName and the group is named exactly "Security".
            if (EquipmentName.Contains(DriverPropertyDefinitionReader.GetInternalName(equipmentElement)) &&
                "Security" == propertyDefinition.PropertyName)
            {
                AddConditionForSecurityStruct(propertyDefinition);
            }
            return propertyDefinition;
        }

        /// <summary>
        /// Adds one MultiCondition that shows the struct when EquipmentConfig.DeviceType equals "1"
        /// and hides it otherwise.
        /// </summary>
        private static void AddConditionForSecurityStruct(PropertyDefinition propertyDefinition)
        {
            var multiCondition = new MultiCondition();
            var deviceTypeCondition = CreateNewCondition("EquipmentConfig.DeviceType", "Equal", "1");
            multiCondition.Conditions.Add(deviceTypeCondition);
            multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.Show));
            multiCondition.ElseActions.Add(CreateConditionAction(ConditionActionType.Hide));
            propertyDefinition.Conditions.Add(multiCondition);
        }

        /// <summary>
        /// Shared factory for UILayout fields, group fields and PropertyInfo properties, so it
        /// reads only attributes that those elements have in common: Name, UIPath, Type and Hidden.
        /// </summary>
        private PropertyDefinition CreatePropertyDefinition(XElement field)
        {
            var name = GetMappedPropertyName((string)field.Attribute("Name"));
            // Without a UIPath, the mapped name is used as the path, which is what
            // GetPresentationType and AddPredefinedValidationFunctions then match against.
            var uiPath = GetMappedUiPath((string)field.Attribute("UIPath")) ?? name;
            var fieldType = (string)field.Attribute("Type");
            // The mapped name is passed rather than the raw attribute, so name-based type
            // overrides such as "Deadband" apply to the mapped name.
            var propertyType = GetOrCreatePropertyType(name, (string)field.Attribute("Type"), field);
            // This value is true when the Hidden attribute is anything other than "True",
            // including when it is absent. True gives the Settings category, Actual write mode and
            // possible instance visibility.
            var isHidden = ((string) field.Attribute("Hidden")) != "True";
            var propertyDefinition = new PropertyDefinition
            {
                PropertyName = name,
                PropertyType = propertyType,
                IsList = fieldType == "List" || fieldType == "Spreadsheet",
                LocalizationKey = field.Elements().Elements("String").Attributes("StringID").FirstOrDefault()?.Value
                                  ?? GetPredefinedLocalizationKey(name),
                SupportedBindingMode = GetSupportedBindingMode(name),
                FirstLevelCategory = isHidden ? FirstLevelCategory.Settings : FirstLevelCategory.None,
                WriteMode = isHidden ? WriteMode.Actual : WriteMode.None,
                AllowAsBindingSource = IsAllowedAsBindingSource(name),
                ShowAtInstance = isHidden && IsPropertyVisible(name),
                PresentationType = GetPresentationType(uiPath, fieldType)
            };
            // Needs PresentationType to be set first, because an IpAddress presentation type takes
            // priority over the path-based rules.
            AddPredefinedValidationFunctions(propertyDefinition, uiPath);

            return propertyDefinition;
        }

        /// <summary>
        /// The string-encoding names are checked before the HiddenProperties set, so their
        /// visibility depends only on the driver's encoding flag.
        /// </summary>
        private bool IsPropertyVisible(string name)
        {
            if (name == "StringEncode" || name == "StringMode")
            {
                return _isSupportStringEncoding;
            }

            return !HiddenProperties.Contains(name);
        }

        /// <summary>
        /// Merges each Property of the first PropertyInfo element into the collection, creating
        /// definitions that are missing. Values already set, for example from UILayout, are kept:
        /// presentation type and default are only filled when null.
        /// </summary>
        private void CreatePropertiesFromPropertyInfoElement(PropertyDefinitionCollection allPropDefinitions, XContainer element)
        {
            foreach (var propertyElement in element.Descendants("PropertyInfo").First().Elements("Property"))
            {
                // A mapped UIPath takes precedence; without one, the mapped Name is used, e.g.
                // UIPath "EquipmentConfig.UnitId" becomes "EquipmentConfig.UnitIdNumeric".
                var propName = GetMappedUiPath((string)propertyElement.Attribute("UIPath")) ?? GetMappedPropertyName((string)propertyElement.Attribute("Name"));
                if (IsNotSupportedProperty(propName, propertyElement)) { continue; }

                // The indexer result is treated as null when no definition with that name exists,
                // which triggers creation below.
                var prop = allPropDefinitions[propName];
                if (prop == null)
                {
                    prop = CreatePropertyDefinition(propertyElement);
                    allPropDefinitions.Add(prop);
                }
                else if ((string) propertyElement.Attribute("Hidden") == "True")
                {
                    prop.ShowAtInstance = false;
                }

                prop.PresentationType = prop.PresentationType ?? GetPresentationType(propName, (string)propertyElement.Attribute("Type"));
                // The default is chosen in order: existing value, then the XML Default element,
                // then the built-in table in GetPredefinedDefaultValue.
                prop.DefaultValue = prop.DefaultValue ??
                                    (propertyElement.Elements("Default").FirstOrDefault()?.Value ??
                                     GetPredefinedDefaultValue(prop.PropertyName));

                // A Choice rule fills this MultiCondition with a ChangeChoiceRange action instead
                // of returning a ValidationInfo, so it is attached only when an action was added.
                var multiCondition = new MultiCondition();
                var propValidationInfo = CreateValidationRules(prop, propertyElement, multiCondition);
                if (propValidationInfo != null)
                {
                    prop.ValidationInfo.Add(propValidationInfo);
                }
                if (multiCondition.Actions.Any())
                {
                    prop.Conditions.Add(multiCondition);
                }

                // Nested Condition elements are processed after this property's own rules, so the
                // child conditions can copy the Enable conditions this property already holds.
                AddConditionalProperties(prop, allPropDefinitions, propertyElement);
                AddCurrentValueAndOverWriteValuesIfSupported(allPropDefinitions, propertyElement);
            }
        }

        private void AddConditionalProperties(PropertyDefinition parentPropDef, PropertyDefinitionCollection allPropDefinitions,
            XContainer element)
        {
            // For each Condition element, its operator and value apply to every Property inside
            // it, with the current property acting as parent.
            element.Elements("Condition").ForEach(xmlCondition =>
            {
                var propertyElements = xmlCondition.Elements("Property");
                var conditionOperator = xmlCondition.Attribute("Operator")?.Value;
                var conditionValue = xmlCondition.Attribute("Value")?.Value;
                foreach (var propertyElement in propertyElements)
                {
                    ApplyNestedConditions(parentPropDef, allPropDefinitions, propertyElement, conditionOperator, conditionValue);
                }
            });
        }

        /// <summary>
        /// Creates or finds the child property controlled by a parent's value, gives it a base
        /// Disable condition plus Enable conditions tied to the parent, adds validation and
        /// SetValue conditions, and then recurses for deeper Condition elements.
        /// </summary>
        private void ApplyNestedConditions(PropertyDefinition parentPropDef, PropertyDefinitionCollection allPropDefinitions,
            XElement propertyElement, string conditionOperator, string conditionValue)
        {
            var allConditionPropName = (string)propertyElement.Attribute("Name");
            // The name is resolved in this order: a UIPath attribute, a path recovered from a
            // struct that has a child of this name, then the mapped Name. GetMappedUiPath returns
            // null for a null path, which lets the ?? fallback apply.
            var propName = GetCorrectUiPathIfItMissedInXml(propertyElement, allPropDefinitions);
            propName = GetMappedUiPath(propName) ?? GetMappedPropertyName(allConditionPropName);
            // Unlike the PropertyInfo loop, the support check here uses the raw Name attribute,
            // not the resolved path.
            if (IsNotSupportedProperty(allConditionPropName, propertyElement)) { return; }
            var propDef = allPropDefinitions[propName];
            var currentPropertyDefaultValue = propertyElement.Elements("Default").FirstOrDefault()?.Value;
            if (propDef == null)
            {
                propDef = CreatePropertyDefinition(propertyElement);
                allPropDefinitions.Add(propDef);
            }
            // A Disable action with no conditions is added only once, when the property has none
            // yet, so repeated references to the same child do not stack extra Disable conditions.
            if (propDef.Conditions.Count == 0)
            {
                propDef.Conditions.Add(new MultiCondition { Actions = { new ConditionAction { ActionType = ConditionActionType.Disable } } });
            }
            propDef.DefaultValue = propDef.DefaultValue ?? currentPropertyDefaultValue ?? GetPredefinedDefaultValue(propDef.PropertyName);

            MergeOrAddEnableDisableCondition(propDef, parentPropDef, conditionOperator, conditionValue);

            var multiCondition = new MultiCondition();
            var propValidationInfo = CreateValidationRules(propDef, propertyElement, multiCondition);
            if (propValidationInfo != null)
            {
                // The parent condition is attached to the validation itself, so the rule applies
                // only while the parent matches the condition value.
                propValidationInfo.ValidationConditions.Add(CreateNewCondition(parentPropDef.PropertyFullName, conditionOperator,
                    conditionValue));
                propDef.ValidationInfo.Add(propValidationInfo);
            }
            if (multiCondition.Actions.Any())
            {
                var validationCondition = CreateNewCondition(parentPropDef.PropertyFullName, conditionOperator, conditionValue);
                multiCondition.Conditions.Add(validationCondition);
                propDef.Conditions.Add(multiCondition);
            }

            // Only a Default given inside the Condition element triggers a SetValue condition;
            // inherited or predefined defaults do not, and list properties are excluded.
            if (!propDef.IsList && currentPropertyDefaultValue != null) { AddSetValueCondition(propDef, parentPropDef, conditionOperator, conditionValue, currentPropertyDefaultValue); }

            // Recursion: this child becomes the parent for its own Condition elements, so deeper
            // levels inherit its Enable conditions.
            AddConditionalProperties(propDef, allPropDefinitions, propertyElement);
        }

        /// <summary>
        /// Only the first Rule element counts. Choice rules write into the passed MultiCondition
        /// and return null; Range, MultiValue and Length return a ValidationInfo; any other type
        /// returns null.
        /// </summary>
        private static ValidationInfo CreateValidationRules(PropertyDefinition propDef, XContainer element, MultiCondition multiCondition)
        {
            var validation = element.Elements("Rule").FirstOrDefault();
            if (validation == null) { return null; }

            var type = (string)validation.Attribute("Type");
            ValidationInfo returnValidationInfo = null;
            switch (type)
            {
                case "Choice":
                    if (!PropertyTypes.IsPredefinedType(propDef.PropertyType))
                    {
                        // Only for non-predefined, that is enum, types. Pipe separators become
                        // commas, e.g. "A|B|C" gives the choice range "A,B,C".
                        multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.ChangeChoiceRange,validation.Value.Replace('|', ',')));
                    }
                    break;
                case "Range":
                    // The full path "Login.Password" gets the password validator function instead
                    // of a numeric range.
                    if (propDef.PropertyFullName == "Login.Password")
                    {
                        returnValidationInfo = new ValidationInfo {Type = $"$DriverFunctions.{nameof(DriverFunctions.ValidatePassword)}()"};
                    }
                    else
                    {
                        returnValidationInfo = new ValidationInfo {Type = type};
                        // Range text is expected as "min..max": "0..65535" splits into ["0", "",
                        // "65535"], so index 0 gives Min 0 and index 2 gives Max 65535.
                        var splits = validation.Value.Split('.');
                        splits[0].TryParseToInt32(out var minRange);
                        splits[2].TryParseToInt32(out var maxRange);
                        returnValidationInfo.Parameters.Add("Min", new ValueInfo {Type = ValueInfoType.Constant, Value = minRange});
                        returnValidationInfo.Parameters.Add("Max", new ValueInfo { Type = ValueInfoType.Constant, Value = maxRange });
                        // Relies on PresentationType already being set, which happens in
                        // CreatePropertyDefinition or earlier in the PropertyInfo loop.
                        if (propDef.PresentationType == "HexEditor")
                        {
                            returnValidationInfo.Parameters.Add("Format", new ValueInfo { Type = ValueInfoType.Constant, Value = "Hex" });
                        }
                    }
                    break;
                case "MultiValue":
                    returnValidationInfo = new ValidationInfo { Type = type };
                    returnValidationInfo.Type = Validator.MultipleRanges.ToString();
                    // The raw rule text is passed unparsed as the MultiRange parameter.
                    var multiValue = new ValueInfo { Value = validation.Value };
                    returnValidationInfo.Parameters.Add("MultiRange",multiValue);
                    break;

                case "Length":
                    returnValidationInfo = new ValidationInfo { Type = type };
                    returnValidationInfo.Type = Validator.StringLength.ToString();
                    // Uses the same "min..max" layout as Range, e.g. "1..32", but keeps Min and
                    // Max as strings rather than parsed integers.
                    var lengths = validation.Value.Split('.');
                    var minLength = new ValueInfo { Type = ValueInfoType.Constant, Value = lengths[0] };
                    returnValidationInfo.Parameters.Add("Min", minLength);
                    var maxLength = new ValueInfo { Type = ValueInfoType.Constant, Value = lengths[2] };
                    returnValidationInfo.Parameters.Add("Max", maxLength);
                    break;
            }

            return returnValidationInfo;
        }

        /// <summary>
        /// Makes the child enabled when the parent matches. If the parent has its own Enable
        /// conditions, one Enable MultiCondition is added per parent Enable condition, combining
        /// the parent's conditions with the new one, so enabling follows the chain of ancestors. If
        /// the parent has none, a single Enable MultiCondition with just the new condition is
        /// added.
        /// </summary>
        private static void MergeOrAddEnableDisableCondition(PropertyDefinition propDef, PropertyDefinition parentPropDef, string conditionOperator, string conditionValue)
        {
            var newCondition = CreateNewCondition(parentPropDef.PropertyFullName, conditionOperator, conditionValue);
            var isEnableConditionAdded = false;
            foreach (var conditionThatMustBeEnabled in
                parentPropDef.Conditions.Where(
                    x => x.Actions.Any(action => action.ActionType == ConditionActionType.Enable)))
            {
                isEnableConditionAdded = true;
                var multiConditionForEnabling = new MultiCondition();
                if (conditionThatMustBeEnabled != null) { multiConditionForEnabling.Conditions.AddRange(conditionThatMustBeEnabled.Conditions); }
                multiConditionForEnabling.Conditions.Add(newCondition);
                multiConditionForEnabling.Actions.Add(CreateConditionAction(ConditionActionType.Enable));
                propDef.Conditions.Add(multiConditionForEnabling);
            }

            if (!isEnableConditionAdded)
            {
                var multiConditionForEnabling = new MultiCondition();
                multiConditionForEnabling.Conditions.Add(newCondition);
                multiConditionForEnabling.Actions.Add(CreateConditionAction(ConditionActionType.Enable));
                propDef.Conditions.Add(multiConditionForEnabling);
            }
        }

        /// <summary>
        /// Builds a Range validation with constant Min and Max. It is used for fixed ranges such as
        /// 0 to 2, 1 to 60 and 0 to 255.
        /// </summary>
        private static ValidationInfo CreateRangeValidation(object min, object max)
        {
            var returnValidationInfo = new ValidationInfo { Type = "Range" };
            returnValidationInfo.Parameters.Add("Min", new ValueInfo { Type = ValueInfoType.Constant, Value = min });
            returnValidationInfo.Parameters.Add("Max", new ValueInfo { Type = ValueInfoType.Constant, Value = max });
            return returnValidationInfo;
        }

        /// <summary>
        /// Only when both ConfigName and ConfigType are present, adds a struct named after
        /// ConfigName with CurrentValue and OverwriteValue children typed from ConfigType.
        /// </summary>
        private void AddCurrentValueAndOverWriteValuesIfSupported(PropertyDefinitionCollection allPropDefinitions, XElement propertyElement)
        {
            var configName = (string)propertyElement.Attribute("ConfigName");
            var configType = (string)propertyElement.Attribute("ConfigType");
            if (String.IsNullOrEmpty(configName) || String.IsNullOrEmpty(configType)) { return; }
            var propDef = new PropertyDefinition
            {
                PropertyName = configName,
                PropertyType = "Struct",
                WriteMode = WriteMode.None,
                SupportedBindingMode = BindingMode.OneWay,
                AllowAsBindingSource = true,
                ShowAtInstance = false
            };
            var currentValueProp = new PropertyDefinition
            {
                PropertyName = "CurrentValue",
                PropertyType = GetOrCreatePropertyType("CurrentValue", configType, propertyElement),
                DefaultValue = configName == "UnitId" ? 0 : 1,
                WriteMode = WriteMode.Disabled,
                SupportedBindingMode = BindingMode.OneWay,
                AllowAsBindingSource = true,
                ShowAtInstance = false
            };
            currentValueProp.ValidationInfo.Add(configName == "UnitId" ? CreateRangeValidation(0, 255) : CreateRangeValidation(1, uint.MaxValue));
            var overWriteValueProp = new PropertyDefinition
            {
                PropertyName = "OverwriteValue",
                PropertyType = GetOrCreatePropertyType("OverwriteValue", configType, propertyElement),
                DefaultValue = configName == "UnitId" ? 0 : 1,
                SupportedBindingMode = BindingMode.ReadOnly,
                AllowAsBindingSource = true,
                ShowAtInstance = false
            };
            overWriteValueProp.ValidationInfo.Add(configName == "UnitId" ? CreateRangeValidation(0, 255) : CreateRangeValidation(1, uint.MaxValue));
            propDef.Children.Add(currentValueProp);
            propDef.Children.Add(overWriteValueProp);

            allPropDefinitions.Add(propDef);
        }

        /*
         * Some driver ucm xml files are having issues in upstream where the UIPath attribute is missing
         * when creating properties from PropertyInfo element, Since UIPath is used as path to identify parent struct property for conditional properties,
         * properties are treated as root level properties.
         * To fix this issue we can compare the whole structure of UiLayout elements and find the correct parent struct property
         */
        private static string GetCorrectUiPathIfItMissedInXml(XElement propertyElement, PropertyDefinitionCollection allPropDefinitions)
        {
            // A non-empty UIPath is returned unchanged; the struct search below runs only when the
            // attribute is missing or empty.
            var uiPath = (string)propertyElement.Attribute("UIPath");
            if (!String.IsNullOrEmpty(uiPath)) { return uiPath; }

            var propertyDefName = (string)propertyElement.Attribute("Name");
            // The first struct with a direct child of that name wins. A child "Port" under struct
            // "TCPIPConfig" gives "TCPIPConfig.Port".
            foreach (var structPropDef in allPropDefinitions.Where(x => x.PropertyType == "Struct"))
            {
                if (structPropDef.Children[propertyDefName] != null)
                {
                    return FormattableString.Invariant($"{structPropDef.PropertyFullName}.{propertyDefName}");
                }
            }
            return null;
        }
        private static Condition CreateNewCondition(string propertyName, string conditionOperator, string conditionValue)
        {
            // Any operator text other than "NotEqual", including null, becomes EqualTo.
            Operator op = conditionOperator == "NotEqual" ? Operator.NotEqualTo : Operator.EqualTo;
            return new Condition { Operator = op, PropertyFullName = propertyName, Value = new ValueInfo { Type = ValueInfoType.Constant, Value = conditionValue } };
        }

        /// <summary>
        /// Adds a SetValue action with the default, tied to the parent's condition and to every
        /// condition of the parent's Enable MultiConditions. The MultiCondition is added before
        /// those are copied in, but the same object is being filled, so the copies still reach it.
        /// </summary>
        private static void AddSetValueCondition(PropertyDefinition propDef, PropertyDefinition parentProperty, string conditionOperator, string conditionValue, string defaultValue)
        {
            var multiCondition = new MultiCondition();
            multiCondition.Conditions.Add(CreateNewCondition(parentProperty.PropertyFullName, conditionOperator, conditionValue));
            multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.SetValue, defaultValue));
            propDef.Conditions.Add(multiCondition);

            foreach (var parentCondition in parentProperty.Conditions.Where(parentCondition => parentCondition.Actions.Any(x => x.ActionType == ConditionActionType.Enable)))
            {
                multiCondition.Conditions.AddRange(parentCondition.Conditions);
            }
        }

        /// <summary>
        /// The value stays at its default unless a non-null value is passed, so Show, Hide, Enable
        /// and Disable actions carry no value.
        /// </summary>
        private static ConditionAction CreateConditionAction(ConditionActionType conditionActionType, string value = null)
        {
            var returnConditionAction = new ConditionAction { ActionType = conditionActionType };
            if (value != null) { returnConditionAction.Value = value; }
            return returnConditionAction;
        }

        /// <summary>
        /// Fallback defaults used only when neither an existing definition nor the XML supplies
        /// one; unlisted names give null.
        /// </summary>
        private static object GetPredefinedDefaultValue(string propertyName)
        {
            switch (propertyName)
            {
                case "IPAddressString":
                    return "127.0.0.1";
                case "GatewayIpAddress":
                    return "0.0.0.0";
                case "ServerIP":
                    return "0.0.0.0";
                case "ScanOffControl":
                    return false;
                case "Frames":
                    return 0;
                default:
                    return null;
            }
        }

        private bool IsNotSupportedProperty(string propertyName, XElement propertyElement)
        {
            // ScanOffControl is dropped when scan-off is unsupported, and any property nested
            // inside a "Frames" property is always dropped.
            return (!_isSupportScanOff && propertyName == "ScanOffControl") || IsFrameChildProperties(propertyElement);
        }

        private static bool IsFrameChildProperties(XNode propertyElement)
        {
            // Only the nearest Property ancestor is checked, so a property two levels below Frames
            // is not caught when another Property lies in between.
            return propertyElement.Ancestors("Property").FirstOrDefault()?.Attribute("Name")?.Value == "Frames";
        }

        /// <summary>
        /// ScanOffControl is the only name that is bindable (read-only) and allowed as a binding
        /// source; everything created through CreatePropertyDefinition is not.
        /// </summary>
        private static BindingMode GetSupportedBindingMode(string propertyName)
        {
            return propertyName == "ScanOffControl" ? BindingMode.ReadOnly : BindingMode.None;
        }

        private static bool IsAllowedAsBindingSource(string propertyName)
        {
            return propertyName == "ScanOffControl";
        }

        private static string GetPredefinedLocalizationKey(string propertyName)
        {
            switch (propertyName)
            {
                case "StringEncode":
                    return "PI_STRINGENCODE";
                case "StringMode":
                    return "PI_STRINGMODE";
                case "ScanOffControl":
                    return "IDS_EQ_SCANOFFCONTROL";
                case "Deadband":
                    return "PI_DEADBAND";
                default:
                    return null;
            }
        }

        /// <summary>
        /// A Hex field type wins over any name match; otherwise the name or path selects the
        /// editor, and null is returned when nothing matches.
        /// </summary>
        private static string GetPresentationType(String propertyName, String fieldType)
        {
            if (fieldType == "Hex")
            {
                return "HexEditor";
            }

            switch (propertyName)
            {
                case "IPAddressString":
                    return "IpAddress";
                case "ServerIP":
                    return "IpAddress";
                case "GatewayIpAddress":
                    return "IpAddress";
                case "Password":
                    return "Password";
                case "CustomSetting":
                    return "FramesEditor";
                case "Username":
                    return "EquipmentUserName";
                case "TCPIPConfig.Type":
                    return "DeviceConfigSeries";
                default:
                    return null;
            }
        }

        /// <summary>
        /// The first matching rule applies and returns, so an IpAddress presentation type blocks
        /// the path checks below. Matching uses the UI path or the name given by the caller.
        /// </summary>
        private void AddPredefinedValidationFunctions(PropertyDefinition propDef, string propertyFullName)
        {
            if (propDef.PresentationType == "IpAddress")
            {
                propDef.ValidationInfo.Add(new ValidationInfo { Type = $"$DriverFunctions.{nameof(DriverFunctions.ValidateIpAddress)}()"});
                return;
            }

            if (propertyFullName == "Deadband")
            {
                propDef.ValidationInfo.Add(CreateRangeValidation(1, 60));
                return;
            }

            if (propertyFullName == "SioType")
            {
                AddSioTypeValidation(propDef);
                return;
            }

            if (propertyFullName == "Speed")
            {
                AddSpeedTypeValidation(propDef);
                return;
            }

            if (propertyFullName == "Flow")
            {
                AddFlowValidation(propDef);
                return;
            }

            if (propertyFullName == "VCC")
            {
                AddVccValidation(propDef);
                return;
            }
        }

        /// <summary>
        /// When SioType equals "RS232C", the VCC choices become "RI,VCC"; otherwise the only choice
        /// is "NONE".
        /// </summary>
        private static void AddVccValidation(PropertyDefinition propDef)
        {
            var multiCondition = new MultiCondition();
            multiCondition.Conditions.Add(new Condition
            {
                PropertyFullName = "SioType",
                Operator = Operator.Equal,
                Value = new ValueInfo
                {
                    Type = ValueInfoType.Constant,
                    Value = "RS232C"
                }
            });
            multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.ChangeChoiceRange, "RI,VCC"));
            multiCondition.ElseActions.Add(CreateConditionAction(ConditionActionType.ChangeChoiceRange, "NONE"));
            propDef.Conditions.Add(multiCondition);
        }

        /// <summary>
        /// Adds one condition per Interface of the first COMPort. Each restricts Flow choices
        /// through a driver function, given the COM_Flow enum built from that interface's
        /// pipe-separated Flow text. First() throws when there is no COMPort or an Interface lacks
        /// a Flow element.
        /// </summary>
        private void AddFlowValidation(PropertyDefinition propDef)
        {
            _driverDocument.Descendants("COMPort").First().Descendants("Interface").ForEach(inter =>
            {
                var multiCondition = new MultiCondition();
                multiCondition.Conditions.Add(new Condition
                {
                    PropertyFullName = "SioType",
                    Operator = Operator.Equal,
                    Value = new ValueInfo { Type = ValueInfoType.Constant, Value = (string)inter.Attribute("Type") }
                });
                string flowValues = inter.Elements("Flow").First().Value;
                EnumDefinition enumDefinition = GetOrCreateEnumDefinition("COM_Flow", flowValues);
                multiCondition.Actions.Add(
                    CreateConditionAction(
                        ConditionActionType.ChangeChoiceRange,
                        FormattableString.Invariant($"$DriverFunctions.GetAllowedFlowTypes($Target.TargetInfo.FlowTypes,'{enumDefinition.Name}')")));
                propDef.Conditions.Add(multiCondition);
            });
        }

        private static void AddSpeedTypeValidation(PropertyDefinition propDef)
        {
            var multiCondition = new MultiCondition();
            // The condition only tests that PortName exists, so the speed choice range is applied
            // whenever a port name property is present.
            multiCondition.Conditions.Add(new Condition { PropertyFullName = "PortName", Operator = Operator.Exists });
            multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.ChangeChoiceRange, "$DriverFunctions.GetAllowedSpeedTypes($Target.TargetInfo.SpeedTypes)"));
            propDef.Conditions.Add(multiCondition);
        }

        private static void AddSioTypeValidation(PropertyDefinition propDef)
        {
            // Adds both a serial-type validator and a choice range limited to the serial types the
            // target supports, guarded by the same PortName existence check.
            propDef.ValidationInfo.Add(new ValidationInfo {Type = $"$DriverFunctions.{nameof(DriverFunctions.IsValidSerialType)}()"});
            var multiCondition = new MultiCondition();
            multiCondition.Conditions.Add(new Condition { PropertyFullName = "PortName", Operator = Operator.Exists });
            multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.ChangeChoiceRange, "$DriverFunctions.GetAllowedSerialTypes($Target.TargetInfo.SioTypes)"));
            propDef.Conditions.Add(multiCondition);
        }

        /// <summary>
        /// Renames a few raw XML names to property names, e.g. "UnitId" becomes "UnitIdNumeric";
        /// other names, including null, pass through unchanged.
        /// </summary>
        private static string GetMappedPropertyName(string propertyName)
        {
            switch (propertyName)
            {
                case "IpAddress":
                    return "IPAddressString";
                case "UnitId":
                    return "UnitIdNumeric";
                default:
                    return propertyName;
            }
        }

        /// <summary>
        /// Same mapping for full UI paths; unmatched paths and null are returned unchanged, which
        /// lets callers fall back with ??.
        /// </summary>
        private static string GetMappedUiPath(string uiPath)
        {
            switch (uiPath)
            {
                case "EquipmentConfig.IpAddress":
                    return "EquipmentConfig.IPAddressString";
                case "ProtocolConfig.IpAddress":
                    return "ProtocolConfig.IpAddressString";
                case "TCPIPConfig.IpAddress":
                    return "TCPIPConfig.IpAddressString";
                case "NetAddress.IpAddress":
                    return "NetAddress.IpAddressString";
                case "EquipmentConfig.UnitId":
                    return "EquipmentConfig.UnitIdNumeric";
                default:
                    return uiPath;
            }
        }

        /// <summary>
        /// Enum names are "&lt;module&gt;_&lt;property&gt;". An existing entry is reused without
        /// comparing its items, so the first field seen under a given name defines the values.
        /// </summary>
        private string GetOrCreateEnumFromFieldItems(string propertyName, XElement field)
        {
            var enumName = FormattableString.Invariant($"{_moduleName}_{propertyName}");
            if (!_enumDefinitions.TryGetValue(enumName, out var enumDef))
            {
                enumDef = new EnumDefinition { Name = enumName };
                foreach (var item in field.Descendants("Item"))
                {
                    var id = item.Descendants("Identity").FirstOrDefault()?.Value;
                    var value = item.Attribute("Value")?.Value;
                    var enumValueDef = new EnumValueDefinition
                    {
                        Name = PrimitiveValueConverter.TryConvertToNumber<long>(id).HasValue ? value : id,
                        LocalizationKey = item.Elements().Elements("String").Attributes("StringID").FirstOrDefault()?.Value, 
                        Value = value
                    };
                    enumDef.ValueDefinitions.Add(enumValueDef);
                }
                _enumDefinitions.Add(enumName, enumDef);
            }

            return enumName;
        }

        /// <summary>
        /// Splits pipe-separated text into values whose names equal the values, e.g. "NONE|XON"
        /// gives two entries, and then reuses or registers the enum under the prefix.
        /// </summary>
        private EnumDefinition GetOrCreateEnumDefinition(string enumNamePrefix, string enumValues)
        {
            var newEnum = new EnumDefinition();
            foreach (var value in enumValues.Split('|'))
            {
                newEnum.ValueDefinitions.Add(new EnumValueDefinition { Value = value, Name = value });
            }

            return GetOrAddMatchingEnumDefinition(enumNamePrefix, newEnum);
        }

        /// <summary>
        /// Numbering starts at 1 and skips taken names: with "COM_Speed1" registered, prefix
        /// "COM_Speed" returns "COM_Speed2".
        /// </summary>
        private string GetNextEnumName(string enumNamePrefix)
        {
            var i = 0;
            string newEnumName;
            do
            {
                newEnumName = $"{enumNamePrefix}{++i}";
            } while (_enumDefinitions.ContainsKey(newEnumName));

            return newEnumName;
        }

        /// <summary>
        /// Names in the first switch override the XML type; everything else is typed from the field
        /// type. Choice and serial types create or reuse enums as a side effect, and an unknown
        /// field type throws NotSupportedException.
        /// </summary>
        private string GetOrCreatePropertyType(string propertyName, string fieldType, XElement field)
        {
            switch (propertyName)
            {
                case "StringEncode":
                    return "StringEncode";
                case "StringMode":
                    return "StringMode";
                case "Deadband":
                    return "Int32";
                case "StationNo":
                    return "Int32";
                case "ScanOffControl":
                    return "Boolean";
                case "Frames":
                    return "Frame";
            }

            return GetTypeBasedOnFieldType();

            string GetTypeBasedOnFieldType()
            {
                switch (fieldType)
                {
                    case "Choice":
                        return GetOrCreateEnumFromFieldItems(propertyName, field);
                    case "SerialType":
                        return CreateSerialType();
                    case "SerialSpeed":
                        return CreateSerialSpeedType();
                    case "SerialFlow":
                        return "COM_Flow";
                    case "SerialPower":
                        return "COM_Power";
                    case "UpDown":
                        return "Int64";
                    case "Integer":
                        return "Int64";
                    case "Hex":
                        return "Int64";
                    case "Check":
                        return "Boolean";
                    case "Username":
                        return "String";
                    case "Password":
                        return "String";
                    case "String":
                        return "String";
                    case "string":
                        return "String";
                    case "IPControl":
                        return "String";
                    case "DeviceIP":
                        return "String";
                    case "Spreadsheet":
                        return "String";
                    case "UINT":
                        return "UInt32";
                    case "DWORD":
                        return "UInt32";
                    default:
                        throw new NotSupportedException(fieldType + " is not supported");
                }
            }
        }

        private string CreateSerialSpeedType()
        {
            // Takes the first Speed element found under any COMPort, and throws when there is no
            // COMPort or no Speed value.
            var comPorts = _driverDocument.Descendants("COMPort").ToList();
            var speedValues = comPorts.Descendants("Speed").FirstOrDefault()?.Value;

            if (speedValues != null && comPorts.Count > 0)
            {
                return GetOrCreateEnumDefinition("COM_Speed", speedValues).Name;
            }

            throw new NotSupportedException("Speed is missing in driver xml");
        }

        private string CreateSerialType()
        {
            // Collects Interface elements nested under the COMPort children and builds one enum
            // value per interface, using its Type attribute as both name and value.
            var comPorts = _driverDocument.Descendants("COMPort").ToList().Elements().Descendants("Interface").ToList();
            var newEnum = new EnumDefinition();
            foreach (var enumValueDefinition in comPorts.Select(comPort =>
                new EnumValueDefinition { Value = (string)comPort.Attribute("Type"), Name = (string)comPort.Attribute("Type"), LocalizationKey = comPort.Elements().Elements("String").Attributes("StringID").FirstOrDefault()?.Value}))
            {
                newEnum.ValueDefinitions.Add(enumValueDefinition);
            }

            return GetOrAddMatchingEnumDefinition("COM_SerialType", newEnum).Name;
        }

        /// <summary>
        /// Reuses the first registered enum whose name starts with the prefix and whose values
        /// match in count and order under EnumValueComparer; otherwise the new enum gets the next
        /// numbered name and is registered. The prefix test is ordinal, so "COM_Speed" also matches
        /// "COM_Speed12".
        /// </summary>
        private EnumDefinition GetOrAddMatchingEnumDefinition(string enumNamePrefix, EnumDefinition newEnum)
        {
            foreach (var key in _enumDefinitions.Keys.Where(x => x.StartsWith(enumNamePrefix, StringComparison.Ordinal)))
            {
                var targetEnum = _enumDefinitions[key];
                if (targetEnum.ValueDefinitions.Count == newEnum.ValueDefinitions.Count &&
                    targetEnum.ValueDefinitions.SequenceEqual(newEnum.ValueDefinitions, new EnumValueComparer()))
                {
                    return targetEnum;
                }
            }

            var current = GetNextEnumName(enumNamePrefix);
            newEnum.Name = current;
            _enumDefinitions.Add(current, newEnum);
            return newEnum;
        }
    }
}
