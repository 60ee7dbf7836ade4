/*
 * Converts one legacy action, held as a raw dictionary keyed by names such as Type, into a new
 * ScriptBlock and links it to other blocks. CreateAction tries a chain of recognizers in a fixed
 * order. Each recognizer creates a block through the section migrator, copies simple settings and
 * records pairs of a legacy key and a new property for values that point at other blocks.
 * CreateConnectionBlocks later walks those pairs: Guids are stored directly, while nested
 * dictionaries and lists are migrated recursively and chained through their Actions property.
 * Object bindings and the regenerate-from-text flag go back to the shared ISectionMigrator.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common.Compatibility
{
    /// <summary>
    /// Keeps no per-action state. Each call reads only the dictionary it is given plus the two
    /// fields set at construction, so one instance can migrate many actions one after another.
    /// </summary>
    internal class ActionMigrator
    {
        /// <summary>
        /// Pairs that are checked when their legacy key is missing from an action. Instead of being
        /// skipped quietly, such a pair raises RegenerateFromTextScript on the section migrator.
        /// Both names must match: an IfElse action without Statements1 triggers it, but an If
        /// action without Statements does not.
        /// </summary>
        private static readonly HashSet<(string, string)> BlocksToRegenerateFromTextScript = new HashSet<(string, string)>
        {
            ("Statements1", "IfActions"),
        };

        /// <summary>
        /// Numeric operation names that TryMigrateValueChangeBlock turns into ChangeValue. They are
        /// matched ignoring case, so addto counts as AddTo.
        /// </summary>
        private static readonly string[] OperationTypes = { "Set", "AddTo", "SubTo", "MulTo", "DivTo", "AndTo", "OrTo", "XorTo", "NandTo", "NorTo" };

        /// <summary>
        /// Maps old bool operation names to the Operator of ChangeBoolValue, for example BoolToggle
        /// becomes Toggle. Lookups use the dictionary's default case-sensitive comparer, so
        /// booltoggle is not matched here.
        /// </summary>
        private static readonly Dictionary<string, string> BoolOperationTypesOldNameNewNameMap = new Dictionary<string, string>() { { "BoolSet", "Set" }, { "BoolReset", "Reset" }, { "BoolToggle", "Toggle" } };

        /// <summary>
        /// Same scheme for ChangeStringValue: StringAddTo becomes AddTo. Keys are case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, string> StringOperationTypesOldNameNewNameMap = new Dictionary<string, string>() { { "StringSet", "Set" }, { "StringAddTo", "AddTo" } };

        /// <summary>
        /// Maps legacy constant type names to new DataType values: Long becomes Int and Double
        /// becomes Float, and every other key keeps its name. The keys also decide which Type
        /// values TryDynamicAndOthers treats as literal constants.
        /// </summary>
        private static readonly Dictionary<string, string> ConstantTypeOldNameNewNameMap = new Dictionary<string, string>() { { "Long", "Int" }, { "Bool", "Bool" }, { "String", "String" }, { "Double", "Float" }, { "Time", "Time" }, { "Date", "Date" }, { "TimeOfDay", "TimeOfDay" }, { "DateAndTime", "DateAndTime" }, { "Int", "Int" }, { "Float", "Float" } };

        /// <summary>
        /// Type values that CreateExpressionBlock handles, tested ignoring case.
        /// </summary>
        private static readonly string[] ExpressionTypeNames = { "CastExpression", "MathExpression", "NamedConstant" };

        /// <summary>
        /// Maps legacy operator names to the symbol stored as Operator on the Math block, for
        /// example Add becomes + and Xor becomes ^. The shift operators are already symbols and map
        /// to themselves.
        /// </summary>
        private static readonly Dictionary<string, string> MathOperatorOldNameNewNameMap = new Dictionary<string, string>() { { "Add", "+" }, { "Sub", "-" }, { "Mul", "*" }, { "Div", "/" }, { "Mod", "%" }, { "And", "&" }, { "Or", "|" }, { "Xor", "^" }, { "<<", "<<" }, { ">>", ">>" }, { ">>>", ">>>" } };

        /// <summary>
        /// MathExpression functions that take two inputs. For these, the Left and Right links go to
        /// Input1 and Input2 instead of a single Input.
        /// </summary>
        private static readonly string[] TwoOperandExpressions = { "atan2", "IEEEremainder", "max", "min", "pow" };

        /// <summary>
        /// Maps a legacy named-constant key to the subtype of the operator block created for it,
        /// for example _Math_PI becomes PI. A key not in this map makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> NamedConstantsOldNameNewNameMap = new Dictionary<string, string> { { "_Math_Napier", "E" }, { "_Math_PI", "PI" }, { "_Math_Random", "random" } };

        /// <summary>
        /// Maps a Dynamic action's TargetType to the variable-block subtype to create and the
        /// property that receives the object binding. Only TargetConfigurations is renamed, to
        /// Target. Every entry binds through Value.
        /// </summary>
        private static readonly Dictionary<string, (string, string)> DynamicValueOldNameNewNameMapping
            = new Dictionary<string, (string, string)>
            {
                { "Variable", ("Variable", "Value") },
                { "ScreenObject", ("ScreenObject", "Value") },
                { "TargetConfigurations", ("Target", "Value") },
                { "AlarmGroup", ("AlarmGroup", "Value") },
                { "Alarm", ("Alarm", "Value") },
                { "DataLogging", ("DataLogging", "Value") },
                { "Recipe", ("Recipe", "Value") },
                { "RecipeControl", ("RecipeControl", "Value") },
                { "OperationLog", ("OperationLog", "Value") },
                { "Equipment", ("Equipment", "Value") }
            };

        /// <summary>
        /// Used only to probe whether a function-block subtype has property definitions. It is
        /// resolved with GetService, which returns null when the service is not registered.
        /// </summary>
        private readonly IPropertyDefinitionStore _propertyDefinitionStore;
        /// <summary>
        /// Shared with the caller: blocks are created through it, object bindings are set on it,
        /// and its RegenerateFromTextScript flag may be raised. Its MigrationContext must already
        /// be populated when the constructor runs, because the store is resolved from it at once.
        /// </summary>
        private ISectionMigrator _sectionMigrator;
        public ActionMigrator(ISectionMigrator sectionMigrator)
        {
            _sectionMigrator = sectionMigrator;
            _propertyDefinitionStore = _sectionMigrator.MigrationContext.ServiceDependencies.ServiceProvider
                .GetService<IPropertyDefinitionStore>();

        }

        /// <summary>
        /// The action item has connections which will be stored in a separate place.
        /// The out parameter returns this connection information, which should be applied after all other items are Id-ed
        /// </summary>
        /// <param name="actionDictionary">The action item raw dictionary</param>
        public ScriptBlock CreateAction(IDictionary<string, object> actionDictionary, out IList<(string Source, string Target)> connectionPropertyMap)
        {
            // Assigned before anything else, so every return path, including the null one, hands
            // back a list.
            connectionPropertyMap = new List<(string Source, string Target)>();
            // The dictionary must contain a Type entry. Its string form selects the migration
            // step.
            var type = actionDictionary["Type"].ToString();

            if (string.IsNullOrEmpty(type))
            {
                throw new InvalidOperationException("Type cannot be empty");
            }

            // The steps run in this fixed order and the first one that recognizes the type returns
            // its block. A type handled by an earlier step therefore never reaches a later one.
            // Each step adds connection pairs only when it matches.
            if (TryMigrateValueChangeBlock(type, actionDictionary, connectionPropertyMap, out ScriptBlock block))
            {
                return block;
            }

            if (TryMigrateStringOperationBlock(type, actionDictionary, connectionPropertyMap, out block))
            {
                return block;
            }

            if (TryMigrateScreenGraphicObjectBlock(type, actionDictionary, connectionPropertyMap, out block))
            {
                return block;
            }

            if (TryMigrateHmiFunctionsBlock(type, actionDictionary, connectionPropertyMap, out block))
            {
                return block;
            }

            if (TryMigrateTargetBlock(type, actionDictionary, connectionPropertyMap, out block))
            {
                return block;
            }

            // These two steps need only the type. Their blocks copy no settings and receive values
            // only through connection pairs.
            if (TryMigrateScriptFunctionBlock(type, connectionPropertyMap, out block))
            {
                return block;
            }

            if (TryMigrateIfElseBlock(type, connectionPropertyMap, out block))
            {
                return block;
            }

            // Last step. It re-reads Type from the dictionary and throws NotSupportedException for
            // a type it does not know, so an action nothing recognizes ends in that exception
            // rather than in null.
            if (TryDynamicAndOthers(actionDictionary, connectionPropertyMap, out block))
            {
                return block;
            }

            // Reached only when the last step returns false without throwing.
            return null;
        }

        /// <summary>
        /// Migrates one nested action and resolves its connection pairs against the same dictionary
        /// straight away. Nesting is therefore built depth-first: a child's own children exist
        /// before the child's id is written into its parent.
        /// </summary>
        private ScriptBlock CreateActionWithConnections(IDictionary<string, object> actionDictionary)
        {
            var actionBlock = CreateAction(actionDictionary, out var connectionInfo);
            CreateConnectionBlocks(actionBlock, actionDictionary, connectionInfo);
            return actionBlock;
        }

        /// <summary>
        /// Handles value-changing actions. In every matching branch the legacy Destination link
        /// becomes Target. Source is recorded only where the new block takes an input value.
        /// </summary>
        private bool TryMigrateValueChangeBlock(string type, IDictionary<string, object> actionDictionary,
            ICollection<(string Source, string Target)> connectionPropertyMap, out ScriptBlock block)
        {
            if (OperationTypes.Contains(type, StringComparer.OrdinalIgnoreCase))
            {
                // Copies the legacy Type value, such as AddTo, into Operator, and copies WhenOver
                // under the same name.
                block = CreateBlock(ScriptBlockType.FunctionBlock, "ChangeValue");
                block.SetPropertyValueIfExist("Type", "Operator", actionDictionary);
                block.SetPropertyValueIfExist("WhenOver", "WhenOver", actionDictionary);
                connectionPropertyMap.Add(("Destination", "Target"));
                connectionPropertyMap.Add(("Source", "Value"));
            }
            else if (BoolOperationTypesOldNameNewNameMap.ContainsKey(type))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "ChangeBoolValue");
                block.SetPropertyValueIfExist("Type", "Operator", actionDictionary);
                // Runs after the copy on the line above, so it overwrites Operator with the new
                // name; a BoolReset action ends with Operator Reset.
                block.SetValue("Operator", BoolOperationTypesOldNameNewNameMap[type]);
                connectionPropertyMap.Add(("Destination", "Target"));
            }
            else if (StringOperationTypesOldNameNewNameMap.ContainsKey(type))
            {
                // Operator comes only from the name map; no legacy settings are copied for string
                // changes.
                block = CreateBlock(ScriptBlockType.FunctionBlock, "ChangeStringValue");
                block.SetValue("Operator", StringOperationTypesOldNameNewNameMap[type]);
                connectionPropertyMap.Add(("Destination", "Target"));
                connectionPropertyMap.Add(("Source", "Value"));
            }
            else if (type.Equals("Array", StringComparison.OrdinalIgnoreCase))
            {
                // Operation maps to Operator, Length to Count and IsAll to All. The source array
                // feeds Input rather than Value.
                block = CreateBlock(ScriptBlockType.FunctionBlock, "ChangeArray");
                block.SetPropertyValueIfExist("Operation", "Operator", actionDictionary);
                connectionPropertyMap.Add(("Destination", "Target"));
                block.SetPropertyValueIfExist("Length", "Count", actionDictionary);
                block.SetPropertyValueIfExist("IsAll", "All", actionDictionary);
                connectionPropertyMap.Add(("Source", "Input"));
            }
            else if (type.Equals("InitializeVariable", StringComparison.OrdinalIgnoreCase))
            {
                // Takes no settings and no connections.
                block = CreateBlock(ScriptBlockType.FunctionBlock, "InitializeVariable");
            }
            else
            {
                block = null;
            }

            // True exactly when one branch above created a block.
            return block != null;
        }

        /// <summary>
        /// Converts text/number conversions and substring actions. The guarded case labels compare
        /// ignoring case. A type that none of them matches leaves block null and returns false.
        /// </summary>
        private bool TryMigrateStringOperationBlock(string type, IDictionary<string, object> actionDictionary,
            ICollection<(string Source, string Target)> connectionPropertyMap, out ScriptBlock block)
        {
            switch (type)
            {
                case var s when s.Equals("NumericToString", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ConvertIntegerToStringAndSetTo");
                    // The last argument names the enum used to convert the legacy DataFormat
                    // before it is stored in Format. ParseNumberAndSetTo below uses the same enum
                    // but stores into InputFormat.
                    block.SetEnumPropertyValueIfExist("DataFormat", "Format", actionDictionary, "InputFormat");
                    block.SetPropertyValueIfExist("IsZeroSuppress", "SuppressZero", actionDictionary);
                    block.SetPropertyValueIfExist("IntegerDigits", "IntegerDigits", actionDictionary);
                    connectionPropertyMap.Add(("Destination", "Target"));
                    connectionPropertyMap.Add(("Source", "Input"));
                    break;
                case var s when s.Equals("FloatToString", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ConvertFloatToStringAndSetTo");
                    block.SetPropertyValueIfExist("SourceFloatDecimalPlaces", "DecimalPlaces", actionDictionary);
                    block.SetPropertyValueIfExist("IsZeroSuppress", "SuppressZero", actionDictionary);
                    block.SetPropertyValueIfExist("IntegerDigits", "IntegerDigits", actionDictionary);
                    connectionPropertyMap.Add(("Destination", "Target"));
                    connectionPropertyMap.Add(("Source", "Input"));
                    break;
                case var s when s.Equals("StringToNumeric", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ParseNumberAndSetTo");
                    block.SetEnumPropertyValueIfExist("DataFormat", "InputFormat", actionDictionary, "InputFormat");
                    connectionPropertyMap.Add(("Destination", "Target"));
                    connectionPropertyMap.Add(("Source", "Input"));
                    break;
                case var s when s.Equals("GetStringLength", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "SetStringLengthTo");
                    connectionPropertyMap.Add(("Destination", "Target"));
                    connectionPropertyMap.Add(("Source", "Input"));
                    break;
                // The character count arrives as a linked block under LeftCondition, not as a
                // copied setting.
                case var s when s.Equals("ExtractStringLeftRight", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "SubStringFromSideAndSetTo");
                    block.SetPropertyValueIfExist("SelectedWayToExtract", "Direction", actionDictionary);
                    connectionPropertyMap.Add(("Destination", "Target"));
                    connectionPropertyMap.Add(("Source", "Input"));
                    connectionPropertyMap.Add(("LeftCondition", "NoOfChars"));
                    break;
                // Middle extraction takes two linked values: LeftCondition supplies the start
                // position and RightCondition the character count.
                case var s when s.Equals("ExtractExtractStringMiddle", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "SubStringAndSetTo");
                    connectionPropertyMap.Add(("Destination", "Target"));
                    connectionPropertyMap.Add(("Source", "Input"));
                    connectionPropertyMap.Add(("LeftCondition", "StartPosition"));
                    connectionPropertyMap.Add(("RightCondition", "NoOfChars"));
                    break;
                // All three values are links, including Result. The legacy names carry over except
                // StringArrayForSearch, which becomes StringArray.
                case var s when s.Equals("SearchString", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "FindStringAndSetIndexTo");
                    connectionPropertyMap.Add(("SearchString", "SearchString"));
                    connectionPropertyMap.Add(("StringArrayForSearch", "StringArray"));
                    connectionPropertyMap.Add(("Result", "Result"));
                    break;
                default:
                    block = null;
                    break;
            }

            return block != null;
        }

        /// <summary>
        /// Converts screen and object actions. Where the block acts on a named screen object,
        /// CreateBinding attaches it only if SelectedObjectName is set. ScreenChange, ContentChange
        /// and the two blink actions take their target as a connection instead.
        /// </summary>
        private bool TryMigrateScreenGraphicObjectBlock(string type, IDictionary<string, object> actionDictionary,
            ICollection<(string Source, string Target)> connectionPropertyMap, out ScriptBlock block)
        {
            switch (type)
            {
                case var s when s.Equals("ScreenChange", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ChangeScreen");
                    connectionPropertyMap.Add(("Source", "ScreenChangeId"));
                    break;
                case var s when s.Equals("ContentChange", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ChangeContent");
                    connectionPropertyMap.Add(("Source", "ContentId"));
                    break;
                case var s when s.Equals("PictureDisplayChange", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ChangePictureDisplay");
                    block.SetPropertyValueIfExist("Operation", "NavigationType", actionDictionary);
                    CreateBinding(block, BindingType.ScreenObject, "PictureDisplay", actionDictionary);
                    break;
                case var s when s.Equals("SlideFrameChange", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ChangeSlideContentDisplay");
                    block.SetPropertyValueIfExist("Operation", "NavigationType", actionDictionary);
                    CreateBinding(block, BindingType.ScreenObject, "SlideContentDisplay", actionDictionary);
                    break;
                case var s when s.Equals("DataDisplayInputModeChange", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ToggleDataDisplayKeypadVisibility");
                    CreateBinding(block, BindingType.ScreenObject, "DataDisplay", actionDictionary);
                    break;
                case var s when s.Equals("TrendGraph", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ChangeTrendGraph");
                    // Two settings go through enum conversion, the mode change action and the time
                    // unit. DataPoint and Frequency are copied as plain Point and Time.
                    block.SetEnumPropertyValueIfExist("Operation", "ModeChangeAction", actionDictionary, "TrendGraphAction");
                    block.SetPropertyValueIfExist("DataPoint", "Point", actionDictionary);
                    block.SetPropertyValueIfExist("Frequency", "Time", actionDictionary);
                    block.SetEnumPropertyValueIfExist("Unit", "TimeUnit", actionDictionary, "TrendGraphTimeUnit");
                    CreateBinding(block, BindingType.ScreenObject, "TrendGraph", actionDictionary);
                    break;
                case var s when s.Equals("BlockTrend", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "RefreshBlockTrend");
                    // Channels is rewritten only when it is a string. Any mention of All Channels
                    // or -1 becomes 0. Otherwise the word Channel is removed, so Channel3 becomes
                    // 3 and Channel1,Channel2 becomes 1,2.
                    if (actionDictionary.GetValueOrDefault("Channels") is string channels)
                    {
                        var newChannelValue = channels.Contains("All Channels") || channels.Contains("-1")
                            ? "0"
                            : channels.Replace("Channel", string.Empty);
                        block.SetValue("Channels", newChannelValue);
                    }
                    block.SetEnumPropertyValueIfExist("Operation", "DrawMode", actionDictionary, "DrawMode");
                    CreateBinding(block, BindingType.ScreenObject, "BlockTrend", actionDictionary);
                    break;
                case var s when s.Equals("WebBrowser", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "PerformBrowserOperation");
                    block.SetPropertyValueIfExist("Operation", "Operation", actionDictionary);
                    CreateBinding(block, BindingType.ScreenObject, "WebBrowser", actionDictionary);
                    break;
                case var s when s.Equals("Blink", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "SetColorBlink");
                    // Each blink color has two settings, the color and ColorIndexEnabled. They are
                    // copied from Blink1 and Blink2 into Color1 and Color2.
                    block.SetPropertyValueIfExist("Blink1.ColorIndexEnabled", "Color1.ColorIndexEnabled", actionDictionary);
                    block.SetPropertyValueIfExist("Blink1.Color", "Color1.Value", actionDictionary);
                    block.SetPropertyValueIfExist("Blink2.ColorIndexEnabled", "Color2.ColorIndexEnabled", actionDictionary);
                    block.SetPropertyValueIfExist("Blink2.Color", "Color2.Value", actionDictionary);
                    block.SetEnumPropertyValueIfExist("BlinkSpeed", "Speed", actionDictionary, "BlinkSpeed");
                    connectionPropertyMap.Add(("BlinkTarget", "Target"));
                    break;
                case var s when s.Equals("CancelBlink", StringComparison.OrdinalIgnoreCase):
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "CancelBlink");
                    connectionPropertyMap.Add(("BlinkTarget", "Target"));
                    break;
                default:
                    block = null;
                    break;
            }

            return block != null;
        }

        /// <summary>
        /// Converts alarm, logging, recipe, security and similar actions. The type is lower-cased
        /// once so the plain case labels match whatever the input's case.
        /// </summary>
        private bool TryMigrateHmiFunctionsBlock(string type, IDictionary<string, object> actionDictionary,
            ICollection<(string Source, string Target)> connectionPropertyMap, out ScriptBlock block)
        {
            switch (type?.ToLower())
            {
                case "alarmsummary":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "AcknowledgeAlarmsInAlarmSummary");
                    block.SetEnumPropertyValueIfExist("Condition", "AcknowledgementType", actionDictionary, "AcknowledgementType");
                    block.SetEnumPropertyValueIfExist("SetHideFlag", "ShowAlarmMode", actionDictionary, "ShowAlarmMode");
                    CreateBinding(block, BindingType.ScreenObject, "AlarmSummary", actionDictionary);
                    break;

                case "alarmgroup":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "AcknowledgeAlarmsInAlarmGroup");
                    // A SelectedObjectName of All, in any case, is stored as the literal value All
                    // instead of an object binding. Any other name, or none, goes through
                    // CreateBinding, which does nothing when no name is set.
                    if (actionDictionary.TryGetValue("SelectedObjectName", out var alarmGroup)
                        && alarmGroup.ToString().Equals("All", StringComparison.OrdinalIgnoreCase))
                    {
                        block.SetValue("AlarmGroup", "All");
                    }
                    else
                    {
                        CreateBinding(block, BindingType.Alarm, "AlarmGroup", actionDictionary);
                    }
                    block.SetEnumPropertyValueIfExist("Condition", "AcknowledgementType", actionDictionary, "AcknowledgementType");
                    block.SetEnumPropertyValueIfExist("SetHideFlag", "ShowAlarmMode", actionDictionary, "ShowAlarmMode");
                    break;

                case "exportoperationlog":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ExportOperationLog");
                    block.SetEnumPropertyValueIfExist("OperationType", "ExportOption", actionDictionary, "ExportOption");
                    break;

                case "logcustommessage":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "LogCustomMessage");
                    connectionPropertyMap.Add(("Source", "Message"));
                    break;

                case "clearoperationlog":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ClearOperationLog");
                    break;

                case "exportlogdata":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ExportLogData");
                    block.SetPropertyValueIfExist("IsLatest", "ExportLatestData", actionDictionary);
                    block.SetPropertyValueIfExist("EnableAppend", "AppendToExistingFile", actionDictionary);
                    // Both export and record actions bind the logging group through
                    // BindingType.DataLogging.
                    CreateBinding(block, BindingType.DataLogging, "LoggingGroup", actionDictionary);
                    break;

                case "datalogging":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "RecordLoggingGroup");
                    CreateBinding(block, BindingType.DataLogging, "LoggingGroup", actionDictionary);
                    break;

                case "recipeoperation":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "PerformRecipeOperation");
                    // OperationType and Content are copied as plain values here, with no enum
                    // conversion.
                    block.SetPropertyValueIfExist("OperationType", "Operation", actionDictionary);
                    block.SetPropertyValueIfExist("Content", "RecipeExportImportOption", actionDictionary);
                    break;

                case "security":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "PerformSecurityOperation");
                    block.SetEnumPropertyValueIfExist("OperationType", "Operation", actionDictionary, "SecurityOperation");
                    break;

                case "languagechange":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ChangeLanguage");
                    connectionPropertyMap.Add(("Source", "LanguageTableId"));
                    break;

                case "exportalarmdata":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "ExportAlarmData");
                    block.SetPropertyValueIfExist("ExportLatestData", "ExportLatestData", actionDictionary);
                    block.SetPropertyValueIfExist("AppendToExistingFile", "AppendToExistingFile", actionDictionary);
                    block.SetEnumPropertyValueIfExist("SelectedOperation", "AlarmMode", actionDictionary, "SelectedOperation");
                    break;

                case "equipment":
                    block = CreateBlock(ScriptBlockType.FunctionBlock, "SaveEquipment");
                    CreateBinding(block, BindingType.Equipment, "Equipment", actionDictionary);
                    break;

                default: block = null; break;
            }

            return block != null;
        }

        /// <summary>
        /// Converts runtime, device and file actions. SelfDownload and PhysicalLEDOperator are
        /// created only after DoesSpecificVersionBlockExist confirms their definitions.
        /// </summary>
        private bool TryMigrateTargetBlock(string type, IDictionary<string, object> actionDictionary,
            ICollection<(string Source, string Target)> connectionPropertyMap, out ScriptBlock block)
        {
            if (type.Equals("RuntimeApplication", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "PerformRuntimeOperation");
                block.SetEnumPropertyValueIfExist("OperationType", "Operation", actionDictionary, "RuntimeOperation");
            }
            else if (type.Equals("ExternalDevice", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "PerformExternalDeviceOperation");
                block.SetEnumPropertyValueIfExist("Operation", "Operation", actionDictionary, "ExternalDeviceOperation");
                block.SetPropertyValueIfExist("Storage", "Storage", actionDictionary);
            }
            else if (type.Equals("Beep", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "Beep");
                block.SetEnumPropertyValueIfExist("OperationType", "BeepType", actionDictionary, "BeepType");
            }
            else if (type.Equals("LaunchControlPanel", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "LaunchControlPanel");
                block.SetPropertyValueIfExist("AlwaysOnTop", "AlwaysOnTop", actionDictionary);
                // LocationOnDesktop becomes CustomizeLocation, and the placement follows as X, Y,
                // Width and Height. LaunchApplication below repeats the same mapping.
                block.SetPropertyValueIfExist("LocationOnDesktop", "CustomizeLocation", actionDictionary);
                block.SetPropertyValueIfExist("XCoordinate", "X", actionDictionary);
                block.SetPropertyValueIfExist("YCoordinate", "Y", actionDictionary);
                block.SetPropertyValueIfExist("WindowWidth", "Width", actionDictionary);
                block.SetPropertyValueIfExist("WindowHeight", "Height", actionDictionary);
            }
            else if (type.Equals("LaunchApplication", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "LaunchApplication");
                block.SetPropertyValueIfExist("ExePath", "Path", actionDictionary);
                block.SetPropertyValueIfExist("Parameter", "Parameter", actionDictionary);
                block.SetPropertyValueIfExist("PreventMultiInstance", "PreventMultipleInstance", actionDictionary);
                block.SetPropertyValueIfExist("WindowTitle", "WindowTitle", actionDictionary);
                block.SetPropertyValueIfExist("FindWholeWindow", "FindWholeWindow", actionDictionary);
                block.SetPropertyValueIfExist("AlwaysOnTop", "AlwaysOnTop", actionDictionary);
                block.SetPropertyValueIfExist("LocationOnDesktop", "CustomizeLocation", actionDictionary);
                block.SetPropertyValueIfExist("XCoordinate", "X", actionDictionary);
                block.SetPropertyValueIfExist("YCoordinate", "Y", actionDictionary);
                block.SetPropertyValueIfExist("WindowWidth", "Width", actionDictionary);
                block.SetPropertyValueIfExist("WindowHeight", "Height", actionDictionary);
            }
            else if (type.Equals("SelfDownload", StringComparison.OrdinalIgnoreCase))
            {
                // If the probe returns false, the method returns at once, adding no settings or
                // pairs, and CreateAction continues with its later steps. A missing definition
                // makes the probe throw instead.
                block = DoesSpecificVersionBlockExist(ScriptBlockType.FunctionBlock, "SelfDownload")
                    ? CreateBlock(ScriptBlockType.FunctionBlock, "SelfDownload")
                    : null;
                if (block == null) { return false; }
                block.SetEnumPropertyValueIfExist("Mode", "Mode", actionDictionary, "SelfDownloadMode");
                block.SetPropertyValueIfExist("PortNumber", "PortNumber", actionDictionary);
                // Address, directory and credentials are all links; only Username changes its
                // case, to UserName.
                connectionPropertyMap.Add(("Address", "Address"));
                connectionPropertyMap.Add(("Directory", "Directory"));
                connectionPropertyMap.Add(("Username", "UserName"));
                connectionPropertyMap.Add(("Password", "Password"));
            }
            else if (type.Equals("PhysicalLEDOperator", StringComparison.OrdinalIgnoreCase))
            {
                // Same guard as SelfDownload, for the PhysicalLED subtype.
                block = DoesSpecificVersionBlockExist(ScriptBlockType.FunctionBlock, "PhysicalLED")
                    ? CreateBlock(ScriptBlockType.FunctionBlock, "PhysicalLED")
                    : null;
                if (block == null) { return false; }
                block.SetPropertyValueIfExist("EventType", "PhysicalLedStatus", actionDictionary);
                block.SetPropertyValueIfExist("PhysicalLED", "PhysicalLedType", actionDictionary);
            }
            else if (type.Equals("InternalStorage", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "PerformLocalStorageOperation");
                block.SetPropertyValueIfExist("Operation", "Operation", actionDictionary);
            }
            else if (type.Equals("FileManagement", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "PerformFileOperation");
                block.SetPropertyValueIfExist("Operation", "Operation", actionDictionary);
                // Both storage settings convert through the same Storage enum.
                block.SetEnumPropertyValueIfExist("SourceStorage", "SourceStorage", actionDictionary, "Storage");
                block.SetEnumPropertyValueIfExist("DestinationStorage", "DestinationStorage", actionDictionary, "Storage");
                block.SetPropertyValueIfExist("WhenConflict", "WhenConflict", actionDictionary);
                connectionPropertyMap.Add(("SourcePath", "SourceFullPath"));
                connectionPropertyMap.Add(("DestinationPath", "DestinationFullPath"));
            }
            else
            {
                block = null;
            }

            return block != null;
        }

        /// <summary>
        /// Probes the property-definition store for FunctionBlock definitions under the combined
        /// type and subtype name. There are three outcomes. Found definitions give true.
        /// PropertyDefinitionNotFoundException becomes UnsupportedSpecificVersionException, which
        /// propagates out of CreateAction. Any other exception gives false.
        /// </summary>
        private bool DoesSpecificVersionBlockExist(ScriptBlockType type, string subtype)
        {
            try
            {
                // Only whether the call succeeds matters; the returned definitions are discarded.
                _propertyDefinitionStore.GetPropertyDefinitions(ObjectType.FunctionBlock, new[] { type.ToString(), subtype }.CombinePropertyNames(), null);
            }
            catch (PropertyDefinitionNotFoundException)
            {
                // C# requires this specific catch before the general one. It reports the block
                // type and subtype that lack definitions.
                throw new UnsupportedSpecificVersionException(ObjectType.FunctionBlock, type.ToString(), subtype);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts Delay, DebugPrint and OperationResult. None copies settings; each value arrives
        /// through a link.
        /// </summary>
        private bool TryMigrateScriptFunctionBlock(string type,
            ICollection<(string Source, string Target)> connectionPropertyMap, out ScriptBlock block)
        {
            if (type.Equals("Delay", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "Delay");
                connectionPropertyMap.Add(("Source", "Delay"));
            }
            else if (type.Equals("DebugPrint", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "DebugPrint");
                connectionPropertyMap.Add(("Source", "Input"));
            }
            else if (type.Equals("OperationResult", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.FunctionBlock, "SetOperationResult");
                connectionPropertyMap.Add(("Variable", "Target"));
                connectionPropertyMap.Add(("Operation", "Operation"));
            }
            else
            {
                block = null;
            }

            return block != null;
        }

        /// <summary>
        /// Creates If or IfElse blocks of type IfElseBlock. The statement lists link to IfActions
        /// and ElseActions. For IfElse, a missing Statements1 is the pair that raises
        /// RegenerateFromTextScript.
        /// </summary>
        private bool TryMigrateIfElseBlock(string type, IList<(string Source, string Target)> connectionPropertyMap, out ScriptBlock block)
        {
            if (type.Equals("If", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.IfElseBlock, "If");
                connectionPropertyMap.Add(("Condition", "Condition"));
                connectionPropertyMap.Add(("Statements", "IfActions"));
            }
            else if (type.Equals("IfElse", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.IfElseBlock, "IfElse");
                connectionPropertyMap.Add(("Condition", "Condition"));
                connectionPropertyMap.Add(("Statements1", "IfActions"));
                connectionPropertyMap.Add(("Statements2", "ElseActions"));
            }
            else
            {
                block = null;
            }

            return block != null;
        }

        /// <summary>
        /// Every block in this class is created through this single call to the section migrator.
        /// </summary>
        private ScriptBlock CreateBlock(ScriptBlockType type, string subType)
        {
            return _sectionMigrator.CreateBlock(type, subType);
        }

        /// <summary>
        /// Binds the target property only when the dictionary names an object; a missing, null or
        /// empty SelectedObjectName leaves it unbound. The whole dictionary is passed on, so the
        /// section migrator reads the binding details itself.
        /// </summary>
        private void CreateBinding(ScriptBlock block, BindingType bindingType, string targetPropertyName,
            IDictionary<string, object> bindingDictionary)
        {
            if (bindingDictionary.TryGetValue("SelectedObjectName", out var objectName) && !string.IsNullOrEmpty(objectName?.ToString()))
            {
                _sectionMigrator.SetObjectBinding(block, targetPropertyName, bindingType, bindingDictionary);
            }
        }

        /// <summary>
        /// Handles value sources and conditions rather than actions: dynamic references, constants,
        /// expressions, math, comparisons and logic, the Talviza driver block and language text
        /// ids. Unknown types throw NotSupportedException, which ends CreateAction's chain.
        /// </summary>
        private bool TryDynamicAndOthers(IDictionary<string, object> triggerTargetDictionary, IList<(string, string)> connectionPropertyMap, out ScriptBlock block)
        {
            var type = triggerTargetDictionary["Type"].ToString();
            block = null;

            if (type.Equals("Dynamic", StringComparison.OrdinalIgnoreCase))
            {
                return CreateDynamicValueBlock(triggerTargetDictionary, out block);
            }
            else if (ConstantTypeOldNameNewNameMap.Keys.Contains(type, StringComparer.OrdinalIgnoreCase))
            {
                // A Type such as Long or Double means a literal constant. CreateConstantValueBlock
                // reads Type again from the dictionary.
                return CreateConstantValueBlock(triggerTargetDictionary, out block);
            }
            else if (ExpressionTypeNames.Contains(type, StringComparer.OrdinalIgnoreCase))
            {
                return CreateExpressionBlock(type, triggerTargetDictionary, connectionPropertyMap, out block);
            }
            else if (MathOperatorOldNameNewNameMap.TryGetValue(type, out var mathOperator))
            {
                // Math operators become a Math block with the symbol as Operator; for example, Mul
                // gives *.
                return CreateLogicOperationBlock("Math", mathOperator, connectionPropertyMap, out block);
            }
            else if (type.Equals("Comparison", StringComparison.OrdinalIgnoreCase))
            {
                // OperatorName must be present. It is converted through LegacyToEnumValueConverter
                // against the ComparisonOperator enum before use.
                var comparisonOperator = LegacyToEnumValueConverter.GetMatchingEnumNameOrDefault("ComparisonOperator", triggerTargetDictionary["OperatorName"]);
                return CreateLogicOperationBlock("ComparisonCondition", comparisonOperator, connectionPropertyMap, out block);
            }
            else if (type.Equals("LogicalCondition", StringComparison.OrdinalIgnoreCase))
            {
                // Same pattern with the LogicalOperator enum. Not below uses NegationOperator and
                // gets a single operand.
                var logicalOperator = LegacyToEnumValueConverter.GetMatchingEnumNameOrDefault("LogicalOperator", triggerTargetDictionary["OperatorName"]);
                return CreateLogicOperationBlock("LogicalCondition", logicalOperator, connectionPropertyMap, out block);
            }
            else if (type.Equals("Not", StringComparison.OrdinalIgnoreCase))
            {
                var notOperator = LegacyToEnumValueConverter.GetMatchingEnumNameOrDefault("NegationOperator", triggerTargetDictionary["OperatorName"]);
                return CreateLogicOperationBlock("Not", notOperator, connectionPropertyMap, out block);
            }
            else if (type.Equals("DriverTalviza", StringComparison.OrdinalIgnoreCase))
            {
                // Both the Operation and Ethernet entries are required. They are converted against
                // the DriverTalviza and PortType enums, and the block is created with subtype
                // Talviza.
                var operatorType = LegacyToEnumValueConverter.GetMatchingEnumNameOrDefault("DriverTalviza", triggerTargetDictionary["Operation"]);
                var portType = LegacyToEnumValueConverter.GetMatchingEnumNameOrDefault("PortType", triggerTargetDictionary["Ethernet"]);
                return CreateDriverTalvizaBlock("Talviza", operatorType, portType, out block);
            }
            else if (type.Equals("LanguageTextId", StringComparison.OrdinalIgnoreCase))
            {
                return CreateLanguageTextIdBlock(connectionPropertyMap, out block);
            }
            else
            {
                throw new NotSupportedException("Invalid Source Type : " + type);
            }
        }

        /// <summary>
        /// Stores both converted values on the new function block and always reports success.
        /// </summary>
        private bool CreateDriverTalvizaBlock(string subType, object operatorName, object portType, out ScriptBlock block)
        {
            block = CreateBlock(ScriptBlockType.FunctionBlock, subType);
            block.SetValue("Operation", operatorName);
            block.SetValue("PortType", portType);
            return true;
        }

        /// <summary>
        /// Builds a variable block that refers to an existing object and binds it. TargetType
        /// Variable with an AlarmGroupID key is treated as AlarmGroup. A TargetType missing from
        /// the mapping throws KeyNotFoundException.
        /// </summary>
        private bool CreateDynamicValueBlock(IDictionary<string, object> blockDictionary, out ScriptBlock block)
        {
            var sourceType = blockDictionary["TargetType"].ToString();

            if (sourceType == "Variable" && blockDictionary.ContainsKey("AlarmGroupID"))
            {
                sourceType = "AlarmGroup";
            }

            // Splits the mapping entry; for example, Recipe gives subtype Recipe bound through
            // Value.
            var (blockSubType, connectionPropertyName) = DynamicValueOldNameNewNameMapping[sourceType];

            block = CreateBlock(ScriptBlockType.VariableBlock, blockSubType);

            // The binding type comes from the created block's SubType rather than from TargetType.
            var bindingType = GetBindingType(block.SubType);
            _sectionMigrator.SetObjectBinding(block, connectionPropertyName, bindingType, blockDictionary);

            return block != null;
        }

        /// <summary>
        /// Uses the last dot-separated segment of the subtype, so a name ending in .AlarmGroup and
        /// plain AlarmGroup both map to BindingType.Alarm. AlarmGroup and OperationLog share Alarm,
        /// and RecipeControl shares Recipe. Any other segment throws NotImplementedException.
        /// </summary>
        private static BindingType GetBindingType(string bindingTargetSubType)
        {
            return bindingTargetSubType.Split('.').LastOrDefault() switch
            {
                "Variable" => BindingType.Variable,
                "ScreenObject" => BindingType.ScreenObject,
                "Target" => BindingType.Target,
                "Alarm" => BindingType.Alarm,
                "AlarmGroup" => BindingType.Alarm,
                "OperationLog" => BindingType.Alarm,
                "DataLogging" => BindingType.DataLogging,
                "Recipe" => BindingType.Recipe,
                "RecipeControl" => BindingType.Recipe,
                "Equipment" => BindingType.Equipment,
                _ => throw new NotImplementedException("Unknown Binding type : " + bindingTargetSubType)
            };
        }

        /// <summary>
        /// The mapped DataType is stored and also decides how Value is converted. For example, Type
        /// Double with Value 2.5 gives DataType Float and Value 2.5 unchanged, while Type Long
        /// gives DataType Int.
        /// </summary>
        private bool CreateConstantValueBlock(IDictionary<string, object> sourceDictionary, out ScriptBlock block)
        {
            block = CreateBlock(ScriptBlockType.VariableBlock, "Constant");
            var dataType = ConstantTypeOldNameNewNameMap[sourceDictionary["Type"].ToString()];
            block.SetValue("DataType", dataType);
            block.SetValue("Value", GetConvertedValue(sourceDictionary["Value"], dataType));
            return true;
        }

        /// <summary>
        /// Date and DateAndTime values that convert to an unsigned Unix timestamp are turned into
        /// date-times by UnixTime.FromUnixTime. TimeOfDay values become a TimeSpan of that many
        /// seconds, so 3600 gives 01:00:00. Any other type, or a value that does not convert to
        /// uint, is returned as is.
        /// </summary>
        private static object GetConvertedValue(object value, string dataType)
        {
            if ((dataType == "DateAndTime" || dataType == "Date") &&
                PrimitiveValueConverter.TryConvert(value, out uint unixTimestamp))
            {
                return UnixTime.FromUnixTime(unixTimestamp);
            }

            if (dataType == "TimeOfDay" && PrimitiveValueConverter.TryConvert(value, out uint timeOfDay))
            {
                return TimeSpan.FromSeconds(timeOfDay);
            }

            return value;
        }

        /// <summary>
        /// Creates operator blocks. For MathExpression, the raw ExpressionType string becomes the
        /// subtype unchanged. Functions in TwoOperandExpressions, matched ignoring case, link Left
        /// and Right to Input1 and Input2; any other expression links only Left, to Input.
        /// </summary>
        private bool CreateExpressionBlock(string type, IDictionary<string, object> triggerTargetDictionary, IList<(string, string)> connectionPropertyMap, out ScriptBlock block)
        {
            if (type.Equals("CastExpression", StringComparison.OrdinalIgnoreCase))
            {
                block = CreateBlock(ScriptBlockType.OperatorBlock, "cast");
                block.SetPropertyValueIfExist("CastType", "CastDataType", triggerTargetDictionary);
                connectionPropertyMap.Add(("Target", "Input"));
            }
            else if (type.Equals("MathExpression", StringComparison.OrdinalIgnoreCase))
            {
                var expressionType = triggerTargetDictionary["ExpressionType"].ToString();
                block = CreateBlock(ScriptBlockType.OperatorBlock, expressionType);

                if (TwoOperandExpressions.Contains(expressionType, StringComparer.OrdinalIgnoreCase))
                {
                    connectionPropertyMap.Add(("Left", "Input1"));
                    connectionPropertyMap.Add(("Right", "Input2"));
                }
                else
                {
                    connectionPropertyMap.Add(("Left", "Input"));
                }

            }
            else if (type.Equals("NamedConstant", StringComparison.OrdinalIgnoreCase))
            {
                // NamedConstantType is translated; for example, _Math_Random gives the random
                // block. The constant block gets no input links.
                var namedConstant = NamedConstantsOldNameNewNameMap[triggerTargetDictionary["NamedConstantType"].ToString()];
                block = CreateBlock(ScriptBlockType.OperatorBlock, namedConstant);
            }
            else
            {
                // Reached only if a type outside ExpressionTypeNames is passed in;
                // TryDynamicAndOthers filters with the same names.
                throw new NotSupportedException("Expression Type : " + type + " not supported");
            }

            return true;
        }

        /// <summary>
        /// The text id block takes its source through a link to Input.
        /// </summary>
        private bool CreateLanguageTextIdBlock(IList<(string, string)> connectionPropertyMap, out ScriptBlock block)
        {
            block = CreateBlock(ScriptBlockType.VariableBlock, "LanguageTextId");
            connectionPropertyMap.Add(("Source", "Input"));
            return true;
        }

        /// <summary>
        /// All logic operations, Math included, are created as IfElseBlock blocks with the operator
        /// stored as Operator. Not has a single operand fed from Destination. Every other subtype
        /// takes Destination as LeftOperand and Source as RightOperand.
        /// </summary>
        private bool CreateLogicOperationBlock(string subType, object operatorValue, IList<(string Source, string Target)> connectionPropertyMap, out ScriptBlock block)
        {
            block = CreateBlock(ScriptBlockType.IfElseBlock, subType);
            block.SetValue("Operator", operatorValue);
            if (subType == "Not")
            {
                connectionPropertyMap.Add(("Destination", "Operand"));
            }
            else
            {
                connectionPropertyMap.Add(("Destination", "LeftOperand"));
                connectionPropertyMap.Add(("Source", "RightOperand"));
            }
            return true;
        }

        /// <summary>
        /// Resolves the pairs recorded by CreateAction against the same legacy dictionary, in
        /// recorded order. A legacy key that is present is converted into the new property. A
        /// missing key is skipped, unless its pair is in BlocksToRegenerateFromTextScript, in which
        /// case the section migrator is told to regenerate from the text script.
        /// </summary>
        public void CreateConnectionBlocks(ScriptBlock sourceBlock, IDictionary<string, object> triggerDictionary, IList<(string SourcePropertyName, string Target)> connections)
        {
            foreach (var (legacyName, newName) in connections)
            {
                if (triggerDictionary.TryGetValue(legacyName, out var sourceValue))
                {
                    ConvertConnections(sourceBlock, sourceValue, newName);
                }
                else if (BlocksToRegenerateFromTextScript.Contains((legacyName, newName)))
                {
                    _sectionMigrator.RegenerateFromTextScript = true;
                }
            }
        }

        /// <summary>
        /// Writes the legacy value into newName according to its runtime shape. A Guid is stored as
        /// is. A prebuilt block list stores its first block's id and chains the rest through
        /// Actions. A dictionary is migrated recursively and its id stored. A generic list has each
        /// dictionary element migrated and chained. Any other value changes nothing.
        /// </summary>
        private void ConvertConnections(ScriptBlock sourceBlock, object leftTemp, string newName)
        {
            switch (leftTemp)
            {
                case Guid guid:
                    sourceBlock.SetValue(newName, guid);
                    break;

                case List<ScriptBlock> actionScriptBlocks:
                    {
                        // An empty list leaves newName unset.
                        var firstBlock = actionScriptBlocks.FirstOrDefault();
                        if (firstBlock is null)
                        {
                            break;
                        }

                        sourceBlock.SetValue(newName, firstBlock.UniqueId);
                        // Chains the rest: for blocks A, B and C, newName gets A, A.Actions gets B
                        // and B.Actions gets C.
                        foreach (var block in actionScriptBlocks.Skip(1))
                        {
                            firstBlock.SetValue("Actions", block.UniqueId);
                            firstBlock = block;
                        }
                        break;
                    }

                case IDictionary<string, object> dictionary:
                    {
                        // Builds the nested action together with its own connections before its id
                        // is stored here.
                        var createdBlock = CreateActionWithConnections(dictionary);
                        sourceBlock.SetValue(newName, createdBlock.UniqueId);
                        break;
                    }

                case IList<object> actionsArray:
                    {
                        ScriptBlock firstBlock = null;
                        // Elements that are not dictionaries are skipped without breaking the
                        // chain. firstBlock holds the most recently created block, not the first
                        // one.
                        foreach (var action in actionsArray.OfType<IDictionary<string, object>>())
                        {
                            var createdBlock = CreateActionWithConnections(action);
                            // Only the first created block's id goes to newName; each later block
                            // hangs off the previous block's Actions.
                            if (firstBlock is null)
                            {
                                sourceBlock.SetValue(newName, createdBlock.UniqueId);
                            }
                            else
                            {
                                firstBlock.SetValue("Actions", createdBlock.UniqueId);
                            }

                            firstBlock = createdBlock;
                        }

                        break;
                    }
                default:
                    break;
            }
        }
    }
}
