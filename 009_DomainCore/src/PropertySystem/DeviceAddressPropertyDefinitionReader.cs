/*
 * Turns the address-configuration XML that the driver manager returns for one piece of equipment
 * into property definition collections, one per variable data type, and caches them by equipment
 * id. Parsing runs through ReadFromFile and then CreateDeviceAddressDefinition. That step first
 * makes a hidden placeholder definition for every Field. It then updates the definition for each
 * Property element, attaching show/hide conditions, validation rules and conditional defaults, and
 * finally hides any Field no Property referenced. The same cache serves the explicit per-equipment
 * lookup and the IPropertyDefinitionStore lookups, which name a collection by an
 * "equipmentGuid,variableType" subtype string and only read what is already cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Serves device-address property definitions through its own lookup and as a property
    /// definition store limited to ObjectType.DeviceAddress.
    /// </summary>
    internal class DeviceAddressPropertyDefinitionReader : IDeviceAddressPropertyDefinitionReader, IPropertyDefinitionStore
    {
        private readonly IDriverManagerInterface _driverManagerInterface;
        /// <summary>
        /// Presentation type given to properties whose UI field is a Choice;
        /// UpdatePropertyDefinition also checks it to keep such properties typed as String.
        /// </summary>
        private const string DeviceAddressChoice = "DeviceAddressChoice";
        /// <summary>
        /// Keyed by equipment unique id; each value maps a variable data type name such as "INT" to
        /// its collection, and several type names can point at the same collection instance.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IDictionary<string, PropertyDefinitionCollection>> _propertyDefinitions =
            new ConcurrentDictionary<Guid, IDictionary<string, PropertyDefinitionCollection>>();

        public DeviceAddressPropertyDefinitionReader(IDriverManagerInterface driverManagerInterface)
        {
            _driverManagerInterface = driverManagerInterface ?? throw Exceptions.ArgumentNull(nameof(driverManagerInterface));
        }

        /// <summary>
        /// Reads and parses the driver's address configuration only on the first request for an
        /// equipment id. The key ignores module, driver and language, so later calls get that first
        /// parse until UpdateDeviceAddressList drops it. Returns null when the parsed configuration
        /// has no entry for variableType or maps it to null.
        /// </summary>
        public PropertyDefinitionCollection GetDeviceAddressPropertyDefinition(string driverModuleName, long driverId, 
            long equipmentId, Guid equipmentUniqueId, string variableType, string currentLanguage)
        {
            if (string.IsNullOrEmpty(driverModuleName))
            {
                throw Exceptions.ArgumentNull(nameof(driverModuleName));
            }

            // driverId and equipmentId are narrowed by a cast, which in an unchecked context turns
            // 65537 into 1. On concurrent first calls GetOrAdd may run the factory more than once,
            // but only one result is stored.
            return GetDefinitionFromCache(_propertyDefinitions.GetOrAdd(equipmentUniqueId, 
                _ => ReadFromFile(_driverManagerInterface.GetAddressConfig(driverModuleName, (ushort)driverId,
                (ushort)equipmentId, IntPtr.Zero, currentLanguage))), variableType);
        }

        /// <summary>
        /// Returns null rather than throwing when the type name is absent.
        /// </summary>
        private static PropertyDefinitionCollection GetDefinitionFromCache(IDictionary<string, PropertyDefinitionCollection> collections, string variableType)
        {
            collections.TryGetValue(variableType, out var propertyDefinitions);
            return propertyDefinitions;
        }

        /// <summary>
        /// Drops one equipment's cached collections so the next GetDeviceAddressPropertyDefinition
        /// call rereads the configuration; store lookups for that equipment return null until then.
        /// </summary>
        public void UpdateDeviceAddressList(Guid equipmentUniqueId)
        {
            _propertyDefinitions.TryRemove(equipmentUniqueId, out _);
        }

        /// <summary>
        /// Every Configuration element anywhere in the XML becomes one collection, shared by all
        /// data types listed in its Type attribute.
        /// </summary>
        static IDictionary<string, PropertyDefinitionCollection> ReadFromFile(string file)
        {
            var configurations = XDocument.Parse(file).Descendants("Configuration");
            var configsByType = new Dictionary<string, PropertyDefinitionCollection>();
            foreach (var configuration in configurations)
            {
                // Each collection starts with the hidden String property DeviceAddressDataType,
                // which every generated condition compares against the configuration's type list.
                var propertyDefinitions = new PropertyDefinitionCollection
                {
                    new PropertyDefinition
                    {
                        PropertyName = "DeviceAddressDataType",
                        PropertyType = "String",
                        ShowAtInstance = false
                    }
                };
                // Example: Type="INT|DINT" becomes "INT,DINT". That joined string is the value the
                // conditions test, while the split below registers the collection under both "INT"
                // and "DINT".
                var variableDataType = ((string)configuration.Attribute("Type")).Replace('|', ',');
                CreateDeviceAddressDefinition(configuration, propertyDefinitions, variableDataType);
                // A data type listed by a later Configuration replaces the earlier mapping for
                // that type.
                variableDataType.Split('|', ',').ForEach(d => configsByType[d] = propertyDefinitions);

                // Choice selectors only exist after CreateDeviceAddressDefinition has run, so this
                // loop must follow it; each selector also gets DINT's default choices.
                foreach (var choiceSelector in propertyDefinitions.Where(x => x.DefaultValue is DeviceAddressChoiceSelector)
                    .Select(x => (DeviceAddressChoiceSelector)x.DefaultValue))
                {
                    choiceSelector.AddDefaultChoices("DINT");
                }
            }
            // Runs once after all configurations, so "DINT" is found whichever Configuration
            // declared it.
            FillDefaultValueForMissingDataTypes(configsByType);
            return configsByType;
        }
        /// <summary>
        /// Every VariableTypes name without a Configuration of its own falls back to the DINT
        /// collection. If nothing declared DINT, those names map to null and lookups for them
        /// return null.
        /// </summary>
        private static void FillDefaultValueForMissingDataTypes(Dictionary<string, PropertyDefinitionCollection> configsByType)
        {
            configsByType.TryGetValue("DINT", out var defaultConfig);
            foreach (var dataType in Enum.GetNames(typeof(VariableTypes)))
            {
                if (!configsByType.ContainsKey(dataType))
                {
                    configsByType[dataType] = defaultConfig;
                }
            }
        }

        /// <summary>
        /// The order matters. Placeholders for every Field must exist before Property elements are
        /// handled, because CreateOrUpdatePropertyDefinition fetches definitions by name. The
        /// hiding pass runs last so it only sees Fields that no Property made visible.
        /// </summary>
        private static void CreateDeviceAddressDefinition(XElement configuration, PropertyDefinitionCollection propertyDefinitions, string variableDataType)
        {
            var fieldList = configuration.Elements().Descendants("Field").ToList();
            CreateAllPropertiesIfNotExists(fieldList, propertyDefinitions);

            configuration.Elements().Descendants("Property")
                .Select(property => CreateOrUpdatePropertyDefinition(property, fieldList, propertyDefinitions, variableDataType))
                .ForEach(x =>
                {
                    // For each Property element, visibility conditions and validations are
                    // attached before the conditional default, so the Show multiconditions added
                    // here are already on the definition when SetDefaultValueBasedOnCondition
                    // calls CreateConditions.
                    CreateConditionsAndValidations(x.Item1, x.Item2, variableDataType);
                    SetDefaultValueBasedOnCondition(x.Item1, x.Item2, variableDataType);
                });
            DisablePropertiesIfNotReferencedInThePropertyInfoElements(propertyDefinitions, variableDataType);
        }

        /// <summary>
        /// Fields that no Property element made visible stay in the collection. They are marked
        /// visible but given a condition that hides them whenever DeviceAddressDataType equals this
        /// configuration's type list, so they are hidden for this configuration.
        /// </summary>
        private static void DisablePropertiesIfNotReferencedInThePropertyInfoElements(PropertyDefinitionCollection propertyDefinitions, string variableDataType)
        {
            // DeviceAddressDataType is left out so the data-type property stays hidden without
            // needing a condition.
            var properties = propertyDefinitions.Where(x => x.ShowAtInstance == false && x.PropertyName != "DeviceAddressDataType");
            foreach (var propertyDefinition in properties)
            {
                propertyDefinition.ShowAtInstance = true;

                var multiCondition = new MultiCondition();
                var condition = CreateCondition(Operator.Equal,  "DeviceAddressDataType", CreateValueInfo(ValueInfoType.DefaultValue, variableDataType));
                multiCondition.Conditions.Add(condition);
                multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.Hide, null));
                propertyDefinition.Conditions.Add(multiCondition);
            }
        }

        /// <summary>
        /// The first Field with a given Name wins; later duplicates and names already present are
        /// skipped. New definitions start hidden and are shown only if a Property element names
        /// them.
        /// </summary>
        private static void CreateAllPropertiesIfNotExists(IList<XElement> fieldList, PropertyDefinitionCollection propDefCollection)
        {
            fieldList.ForEach(field =>
            {
                var fieldName = (string) field.Attribute("Name");
                // The collection's name indexer returns null for an unknown name here, which makes
                // this line a presence test.
                if (propDefCollection[fieldName] != null)
                {
                    return;
                }

                var propertyDefinition = new PropertyDefinition
                {
                    PropertyName = fieldName,
                    LocalizationKey = (string) field.Elements().Elements("String").Attributes("StringID").FirstOrDefault(),
                    ShowAtInstance = false
                };

                SetDefaultAndTypeBasedOnFieldDefinition((string) field.Attribute("Type"), propertyDefinition);
                propDefCollection.Add(propertyDefinition);
            });
        }

        /// <summary>
        /// UpDown and Integer map to Int32 with default "0", and Check maps to Boolean with default
        /// "False". Anything else, including a missing Type, becomes a String with the
        /// device-address string editor and no default.
        /// </summary>
        private static void SetDefaultAndTypeBasedOnFieldDefinition(string fieldType, PropertyDefinition propertyDefinition)
        {
            switch (fieldType)
            {
                case "UpDown":
                case "Integer":
                    propertyDefinition.DefaultValue = "0";
                    propertyDefinition.PropertyType = "Int32";
                    break;
                case "Check":
                    propertyDefinition.DefaultValue = "False";
                    propertyDefinition.PropertyType = "Boolean";
                    break;
                default:
                    propertyDefinition.PropertyType = "String";
                    propertyDefinition.PresentationType = "DeviceAddressStringEditor";
                    break;
            }
        }

        /// <summary>
        /// A Property nested inside a Condition element becomes visible only under that condition
        /// chain. A Property outside any Condition only gets its validation rules, each guarded by
        /// the data-type condition.
        /// </summary>
        private static void CreateConditionsAndValidations(PropertyDefinition propertyDefinition, XElement property, string variableDataType)
        {
            if (property.Parent?.Name.LocalName == "Condition")
            {
                var multiCondition = new MultiCondition();
                var validationCondition = new MultiCondition();

                // The first conditional Property for a definition adds an unconditioned Hide, so
                // the property stays hidden unless one of the Show conditions matches.
                if (propertyDefinition.Conditions.Count == 0)
                {
                    propertyDefinition.Conditions.Add(new MultiCondition
                    {
                        Actions = { new ConditionAction{ActionType = ConditionActionType.Hide}}
                    });
                }
                CreateConditions(variableDataType, property, multiCondition, propertyDefinition);
                // The validation guard is a separate copy with the values turned into strings, so
                // the validations keep this Condition's own values even if an existing visibility
                // condition is widened below.
                multiCondition.Conditions.ForEach(c => validationCondition.Conditions.Add(
                    new Condition { Operator = c.Operator, PropertyFullName = c.PropertyFullName, Value = new ValueInfo { Type = c.Value.Type, Value = c.Value.Value?.ToString() } }));

                // Looks for an existing multicondition with a Show action that already tests the
                // element enclosing this Condition, matched by that element's Name attribute.
                var condition = (from x in propertyDefinition.Conditions.Select(x => new { x, cond = x.Conditions.FirstOrDefault(y => y.PropertyFullName == property.Parent?.Parent?.Attribute("Name")?.Value) })
                                 where x.cond != null &&
                                                      (from action in x.x.Actions
                                                       where action.ActionType == ConditionActionType.Show
                                                       select action).FirstOrDefault() != null
                                 select x.cond).FirstOrDefault();
                if (condition != null)
                {
                    // Widens the existing test instead of adding a second one: a condition holding
                    // "1", merged with a Condition whose Value is "2", now holds "1,2". Only the
                    // innermost Condition's value is merged, and the new multiCondition is not
                    // added.
                    condition.Value.Value = String.Join(",", condition.Value.Value, multiCondition.Conditions.First().Value.Value);
                }
                else
                {
                    propertyDefinition.Conditions.Add(multiCondition);
                }

                // Only rule types accepted by IsValidAddressValidationType become validations.
                foreach (var rule in property.Elements("Rule").Where(x => IsValidAddressValidationType((string) x.Attribute("Type"))))
                {
                    AddValidationInfoToPropertyDefinition(propertyDefinition, rule, validationCondition);
                }
            }
            else
            {
                // Outside a Condition, the rules apply whenever the data type matches. The
                // multicondition added here has no actions and only serves as the guard copied
                // into each validation.
                var rule = property.Elements("Rule").Where(x => IsValidAddressValidationType((string) x.Attribute("Type"))).ToList();
                if (rule.Any())
                {
                    var multiCondition = new MultiCondition();
                    var condition = CreateCondition(Operator.Equal, "DeviceAddressDataType",
                        CreateValueInfo(ValueInfoType.DefaultValue, variableDataType));
                    multiCondition.Conditions.Add(condition);
                    propertyDefinition.Conditions.Add(multiCondition);

                    foreach (var ruleElement in rule)
                    {
                        AddValidationInfoToPropertyDefinition(propertyDefinition, ruleElement, multiCondition);
                    }
                }
            }
        }

        /// <summary>
        /// Rule type names recognized in the XML. Multiple is handled by
        /// AddValidationInfoToPropertyDefinition but is not in SupportedTypes, so it only passes
        /// the filter if it also parses as a Validator name.
        /// </summary>
        static class AddressValidationTypes
        {
            public const string Range = "Range";
            public const string Multiple = "Multiple";
            public const string MultiValue = "MultiValue";
            public const string Length = "Length";

            public static readonly string[] SupportedTypes = {Range, Length, MultiValue};
        }

        /// <summary>
        /// Only Property elements inside a Condition that carry a Default descendant get a
        /// conditional default. The resulting multicondition applies the default, plus any Format
        /// and Choice actions, when the condition chain and the data type match.
        /// </summary>
        private static void SetDefaultValueBasedOnCondition(PropertyDefinition propertyDefinition, XElement property, string variableDataType)
        {
            if (property.Parent?.Name.LocalName != "Condition")
            {
                return;
            }

            var multiCondition = new MultiCondition();
            var defaultValue = property.Descendants("Default").FirstOrDefault()?.Value;
            if (defaultValue == null)
            {
                return;
            }
            CreateConditions(variableDataType, property, multiCondition, propertyDefinition);
            var type = (string) property.Attribute("Type");
            if (NumberFormats.IsValidFormat(type))
            {
                multiCondition.Actions.Add(new SetPropertyAttributeValueAction("Format", type));
            }

            foreach (var rule in property.Descendants("Rule").Where(x => (string) x.Attribute("Type") == "Choice"))
            {
                // Choice lists written with '|' separators are stored with ',' separators, as is
                // done for the Type attribute.
                multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.Choice, rule.Value.Replace('|', ',')));
            }

            multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.DefaultValue, defaultValue.ToString()));
            propertyDefinition.Conditions.Add(multiCondition);

        }

        /// <summary>
        /// Encodes one Choice item as "value|text|stringId": Value="1", text "Auto" and StringID
        /// "S1" give "1|Auto|S1", and without a String element the result ends in "|". item.Value
        /// is the joined text of all its descendants.
        /// </summary>
        private static string CreateChoiceConditions(XElement item)
        {
            var value = (string)item.Attribute("Value");
            var stringId = item.Elements().Elements("String").Attributes("StringID").FirstOrDefault()?.Value;
            return value + "|" + item.Value + "|" + stringId;
        }

        /// <summary>
        /// Builds one ValidationInfo from a Rule element, guarded by the given multicondition's
        /// conditions. A rule whose Type is some other Validator name keeps that Type unchanged and
        /// gets no parameters.
        /// </summary>
        private static void AddValidationInfoToPropertyDefinition(PropertyDefinition propertyDefinition, XElement ruleType, MultiCondition multiCondition)
        {
            var validationInfo = new ValidationInfo { Type = (string)ruleType.Attribute("Type") };
            string[] rangeParts;
            switch (validationInfo.Type)
            {
                case AddressValidationTypes.Range:
                {
                    // Range text is expected as "min..max": "0..255" splits into "0", "" and
                    // "255", so parts 0 and 2 are the bounds. Text with fewer than two dots makes
                    // rangeParts[2] throw IndexOutOfRangeException.
                    rangeParts = ruleType.Value.Split('.');
                    rangeParts[0].TryParseToInt32(out var min);
                    rangeParts[2].TryParseToInt32(out var max);
                    var minInfo = new ValueInfo() {Type = ValueInfoType.DefaultValue, Value = min};
                    validationInfo.Parameters.Add("Min", minInfo);
                    var maxInfo = new ValueInfo() {Type = ValueInfoType.DefaultValue, Value = max};
                    validationInfo.Parameters.Add("Max", maxInfo);
                    // The Format parameter is added only for Hex or Oct presentation types.
                    if (propertyDefinition.PresentationType != "Hex" && propertyDefinition.PresentationType != "Oct")
                    {
                        break;
                    }

                    validationInfo.Parameters.Add("Format", new ValueInfo()
                    {
                        Type = ValueInfoType.DefaultValue,
                        Value = propertyDefinition.PresentationType
                    });
                    break;
                }
                case AddressValidationTypes.MultiValue:
                {
                    // The rule is renamed to the MultiRange validator, and its text is passed on
                    // unparsed.
                    validationInfo.Type = Validator.MultiRange.ToString();
                    var multiRangeInfo = new ValueInfo()
                    {
                        Type = ValueInfoType.DefaultValue,
                        Value = ruleType.Value
                    };
                    validationInfo.Parameters.Add("MultiRange", multiRangeInfo);
                    break;
                }
                case AddressValidationTypes.Multiple:
                    // Multiple becomes an expression rather than a validator name: for property
                    // Offset and rule text 4 it is
                    // "$VariableFunctions.IsMultipleOf(@self.Offset,4)".
                    validationInfo.Type =
                        "$VariableFunctions.IsMultipleOf(@self." + propertyDefinition.PropertyName + "," +
                        ruleType.Value + ")";
                    break;
                case AddressValidationTypes.Length:
                {
                    // Uses the same "min..max" layout as Range, but the bounds stay strings
                    // instead of being parsed to integers.
                    validationInfo.Type = Validator.StringLength.ToString();
                    rangeParts = ruleType.Value.Split('.');
                    var minInfo = new ValueInfo()
                    {
                        Type = ValueInfoType.DefaultValue,
                        Value = rangeParts[0],
                    };
                    validationInfo.Parameters.Add("Min", minInfo);
                    var maxInfo = new ValueInfo()
                    {
                        Type = ValueInfoType.DefaultValue,
                        Value = rangeParts[2],
                    };
                    validationInfo.Parameters.Add("Max", maxInfo);
                    break;
                }
            }

            // Conditions are added by reference, so outside a Condition the guard is the same
            // Condition object that sits in the property's Conditions.
            validationInfo.ValidationConditions.AddRange(multiCondition.Conditions);

            propertyDefinition.ValidationInfo.Add(validationInfo);
        }

        /// <summary>
        /// Null or empty types are rejected. Otherwise the type must be in SupportedTypes or parse
        /// as a Validator name; Enum.TryParse does this case-sensitively and also accepts numeric
        /// strings.
        /// </summary>
        private static bool IsValidAddressValidationType(string type)
        {
            if (string.IsNullOrEmpty(type))
            {
                return false;
            }
            return AddressValidationTypes.SupportedTypes.Contains(type) || Enum.TryParse(type, out Validator _);
        }

        private static Condition CreateCondition(Operator operatorEnum, string propertyFullName, ValueInfo valueInfo)
        {
            return new Condition {Operator = operatorEnum, PropertyFullName = propertyFullName, Value = valueInfo};
        }
        private static ValueInfo CreateValueInfo(ValueInfoType type, object value)
        {
            return new ValueInfo {Type = type, Value = value};
        }

        /// <summary>
        /// Walks outward from the Property through nested Condition elements, adding one test per
        /// level that the enclosing element's Name equals the Condition's Value, then adds the
        /// data-type test last. Example: a Property inside &lt;Condition Value="2"&gt; under an
        /// element named Mode yields Mode == "2" plus DeviceAddressDataType == the type list.
        /// </summary>
        private static void CreateConditions(string variableDataType, XElement property, MultiCondition multiCondition, PropertyDefinition propertyDefinition)
        {
            var conditionElement = property.Parent;

            while (conditionElement?.Name.LocalName == "Condition")
            {
                var conditionToAdd = CreateCondition(Operator.Equal,  conditionElement.Parent?.Attribute("Name")?.Value,
                    CreateValueInfo(ValueInfoType.DefaultValue, conditionElement.Attribute("Value")?.Value));
                
                var conditionsExists = false;
               
                // The current test and a Show action are added once for each Show multicondition
                // already on the definition, or once when there is none.
                foreach (var multiconditionItem in propertyDefinition.Conditions.Where(x=>x.Actions.Any(action=>action.ActionType == ConditionActionType.Show)).ToList())
                {
                    conditionsExists = true;
                    multiCondition.Conditions.Add(conditionToAdd);
                    multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.Show));
                }

                if (!conditionsExists)
                {
                    multiCondition.Conditions.Add(conditionToAdd);
                    multiCondition.Actions.Add(CreateConditionAction(ConditionActionType.Show));
                }
                // Skips the enclosing element to reach the next Condition level; the loop stops at
                // the first ancestor that is not a Condition.
                conditionElement = conditionElement.Parent?.Parent;
            }

            var condition = CreateCondition(Operator.Equal,"DeviceAddressDataType",
                CreateValueInfo(ValueInfoType.DefaultValue, variableDataType));
            
            multiCondition.Conditions.Add(condition);
        }

        /// <summary>
        /// Value is left untouched when none is given, so actions without a value keep the
        /// ConditionAction default.
        /// </summary>
        private static ConditionAction CreateConditionAction(ConditionActionType conditionActionType, string value = null)
        {
            var conditionAction = new ConditionAction { ActionType = conditionActionType };
            if (value != null)
            {
                conditionAction.Value = value;
            }

          return conditionAction;
        }

        /// <summary>
        /// Updates a definition that a Field already created. Name must match a Field name, or the
        /// indexer yields null and setting ShowAtInstance throws. UIPath picks the Field whose
        /// description drives presentation and localization.
        /// </summary>
        private static (PropertyDefinition, XElement, XElement ) CreateOrUpdatePropertyDefinition(XElement propertyElement,
            IList<XElement> fieldList, PropertyDefinitionCollection propertyDefinitions, string variableDataType)
        {
            var type = (string)propertyElement.Attribute("Type");
            var name = (string)propertyElement.Attribute("Name");
            var uiPath = (string)propertyElement.Attribute("UIPath");
            var selectedProperty = fieldList.FirstOrDefault(x => (string)x.Attribute("Name") == uiPath);

            var propertyDefinition = propertyDefinitions[name];
            propertyDefinition.ShowAtInstance = true;

            string presentationType = null;
            var defaultValue = propertyElement.Element("Default")?.Value;
            // A Choice field takes precedence, then a Check field turns an Integer property into a
            // Boolean; otherwise a number-format type becomes the presentation type.
            if (selectedProperty?.Attribute("Type")?.Value == "Choice")
            {
                presentationType = DeviceAddressChoice;

                // One selector per definition is shared by all Property elements in this
                // configuration that name it, each adding its choices under its own data-type
                // list.
                if (!(propertyDefinition.DefaultValue is DeviceAddressChoiceSelector choiceSelector))
                {
                    choiceSelector = new DeviceAddressChoiceSelector();
                    propertyDefinition.DefaultValue = choiceSelector;
                }

                choiceSelector.AddChoices(variableDataType, selectedProperty.Descendants("Item").Select(CreateChoiceConditions),
                    defaultValue?.ToString());
            }
            else if (selectedProperty?.Attribute("Type")?.Value == "Check" && type == "Integer")
            {
                propertyDefinition.PropertyType = "Boolean";
            }
            else if (NumberFormats.IsValidFormat(type))
            {
                presentationType = type;
            }
            return UpdatePropertyDefinition(propertyDefinition, presentationType, defaultValue, propertyElement, selectedProperty, type);
        }

        private static (PropertyDefinition, XElement, XElement) UpdatePropertyDefinition(PropertyDefinition propertyDefinition,
            string presentationType, object defaultValue, XElement propertyElement, XElement selectedProperty,string type)
        {
            // A choice selector is never replaced; any other default is overwritten, even with
            // null when this Property has no Default element.
            if (!(propertyDefinition.DefaultValue is DeviceAddressChoiceSelector))
            {
                propertyDefinition.DefaultValue = defaultValue;
            }
            // presentationType may be null here, which clears the Field's editor until the check
            // below restores it for String properties.
            propertyDefinition.PresentationType = presentationType;
            if (propertyDefinition.PropertyType != "Boolean")
            {
                // A Boolean set by the Field or by the Check/Integer case is kept. Other
                // properties become Int32 for number formats and String otherwise, including
                // choices.
                propertyDefinition.PropertyType = presentationType != DeviceAddressChoice &&  NumberFormats.IsValidFormat(type) 
                    ? "Int32" : "String";
            }

            if (string.IsNullOrEmpty(presentationType) && propertyDefinition.PropertyType == "String")
            {
                propertyDefinition.PresentationType = "DeviceAddressStringEditor";
            }

            // Overwritten from the selected Field, so it becomes null when UIPath matches no
            // Field.
            propertyDefinition.LocalizationKey = selectedProperty?.Elements().Elements("String").Attributes("StringID")
                .FirstOrDefault()?.Value;
            return (propertyDefinition, propertyElement, selectedProperty);
        }

        /// <summary>
        /// Throws PropertyNotFoundException instead of returning null when the subtype or property
        /// is not cached.
        /// </summary>
        public object GetDefaultValue(ObjectType objectType, string subTypeName, string propertyFullName, StoreInfo storeInfo = null)
        {
            var propDef = GetPropertyDefinition(objectType, subTypeName, propertyFullName);
            if (propDef == null)
            {
                throw new PropertyNotFoundException(subTypeName, propertyFullName);
            }
            return propDef.DefaultValue;
        }

        /// <summary>
        /// objectType is not checked here, unlike in GetPropertyDefinitions. Returns null when the
        /// subtype is not cached or has no such property.
        /// </summary>
        public PropertyDefinition GetPropertyDefinition(ObjectType objectType, string subTypeName, string propertyFullName, StoreInfo storeInfo = null)
        {
            if (string.IsNullOrEmpty(subTypeName))
            {
                throw Exceptions.ArgumentNull(nameof(subTypeName));
            }

            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            return GetPropertyDefinitionFromCache(subTypeName)?[propertyFullName];
        }

        /// <summary>
        /// Only DeviceAddress is served, and a subtype that is not cached raises
        /// PropertyDefinitionNotFoundException.
        /// </summary>
        public PropertyDefinitionCollection GetPropertyDefinitions(ObjectType objectType, string subTypeName = null, StoreInfo storeInfo = null)
        {
            if (objectType != ObjectType.DeviceAddress)
            {
                throw new InvalidOperationException($"{objectType} not supported in Device address reader, Expected object type is {nameof(ObjectType.DeviceAddress)}");
            }
            
            var definitionCollection = GetPropertyDefinitionFromCache(subTypeName);

            if (definitionCollection == null)
            {
                throw new PropertyDefinitionNotFoundException(objectType, subTypeName, string.Empty);
            }

            return definitionCollection;
        }

        /// <summary>
        /// subTypeName must be "equipmentGuid,variableType". A null value throws on Split and text
        /// without a comma makes subTypeArray[1] throw; an unparsable id or uncached equipment
        /// returns null. Only the first two parts are used.
        /// </summary>
        private PropertyDefinitionCollection GetPropertyDefinitionFromCache(string subTypeName)
        {
            var subTypeArray = subTypeName.Split(',');
            var equipmentUniqueId = subTypeArray[0];
            var variableType = subTypeArray[1];
            if (PrimitiveValueConverter.TryConvert(equipmentUniqueId,out Guid parsedGuid) 
                && _propertyDefinitions.TryGetValue(parsedGuid, out var collections))
            {
                return GetDefinitionFromCache(collections, variableType);
            }
            return null;
        }

        /// <summary>
        /// There are no defaults to refresh; cached entries are replaced only through
        /// UpdateDeviceAddressList.
        /// </summary>
        [ExcludeFromCodeCoverage]
        void IPropertyDefinitionStore.RefreshDefaults()
        {
        }
    }
}
