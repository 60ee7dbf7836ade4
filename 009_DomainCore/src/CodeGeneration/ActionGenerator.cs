/*
 * Turns a control's ClickTrigger property collection into trigger and operation records for
 * generated screen code. GenerateActions is the entry point. It reads the trigger settings and
 * resolves destination and source bindings through the context's binding generator. It then
 * returns either one Click operation or, for momentary bit operations, a Press operation and a
 * Release operation. Along the way it appends Momentary and DelayTrigger scripts to the shared
 * screen output and refers to each by a ["Scripts", name] path, with names numbered by
 * per-instance counters. ActionGeneratorHelper maps each operation name to the method name written
 * into the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Domain.Core.ScreenDesign.Internals;

namespace Domain.Core.CodeGeneration
{
#pragma warning disable RCS1152, RCS1296
    /// <summary>
    /// Instances keep state between calls. The script counters grow with every momentary trigger
    /// generated, so script names are distinct only among scripts made by the same instance, and a
    /// new instance starts again at 1.
    /// </summary>
    internal class ActionGenerator
    {
        /// <summary>
        /// Receives every script generated here and is also handed to the binding generator.
        /// </summary>
        private readonly ScreenOutput _screenOutput;
        /// <summary>
        /// Supplies the BindingGenerator that turns binding values into object and property paths.
        /// </summary>
        private readonly CodeGenerationContext _codeGenerationContext;
        /// <summary>
        /// Passed through unchanged to binding generation.
        /// </summary>
        private readonly Guid _screenId;
        /// <summary>
        /// Numbers Momentary{n} script names; it is pre-incremented, so the first name is
        /// Momentary1.
        /// </summary>
        private int _momentaryCount;
        /// <summary>
        /// Numbers MomentaryGesture{n} delay scripts separately, so Momentary1 and
        /// MomentaryGesture1 can both exist.
        /// </summary>
        private int _momentaryGestureCount;

        /// <summary>
        /// A null screen output or context fails here rather than on the first generation.
        /// </summary>
        public ActionGenerator(
            ScreenOutput screenOutput,
            CodeGenerationContext codeGenerationContext,
            Guid screenId)
        {
            _screenOutput = screenOutput ?? throw new ArgumentNullException(nameof(screenOutput));
            _codeGenerationContext = codeGenerationContext ?? throw new ArgumentNullException(nameof(codeGenerationContext));
            _screenId = screenId;
        }

        /// <summary>
        /// Returns the ClickTrigger collection only when the property has been changed from its
        /// default and is a PropertyCollection. A missing property also yields null, because null
        /// cast with as stays null.
        /// </summary>
        private static PropertyCollection GetClickTriggerValue(PropertyObject propertyObject)
        {
            IProperty clickTriggerProperty = propertyObject.GetProperty("ClickTrigger");
            if (clickTriggerProperty == null || !clickTriggerProperty.IsDefault())
            {
                return clickTriggerProperty as PropertyCollection;
            }

            return null;
        }

        /// <summary>
        /// Returns null when there is nothing to generate, otherwise a list with one Click
        /// operation or two operations (Press and Release). The momentary path appends scripts to
        /// the screen output, so calling this twice for the same object adds the scripts twice.
        /// </summary>
        public async Task<List<TriggerOperation>> GenerateActions(PropertyObject propertyObject)
        {
            PropertyCollection clickTriggerValue = GetClickTriggerValue(propertyObject);

            // in case ClickTrigger hasn't been set, do not generate anything
            if (clickTriggerValue == null)
            {
                return null;
            }

            // is action type none ?
            if ((ClickTriggerOperationType)clickTriggerValue.GetValue("OperationType") == ClickTriggerOperationType.None)
            {
                return null;
            }

            // A missing Operation reads as -1 instead of throwing, so the momentary test below can
            // run before the required properties are checked.
            int operation = clickTriggerValue.GetValueOrDefault("Operation", -1);
            Operation action;

            // should handle momentary action
            if ((ClickTriggerOperationType)(int)clickTriggerValue.GetValue("OperationType") == ClickTriggerOperationType.Bit &&
                (operation == (int)BitClickTriggerOperation.MomentaryOn || operation == (int)BitClickTriggerOperation.MomentaryOff))
            {
                // Returns null when any of Operation, OperationType, Destination or Source is
                // missing, so the two momentary halves are generated together or not at all.
                if (CheckIsValidClickTrigger(clickTriggerValue))
                {
                    return null;
                }

                // A destination without a binding resolves to an empty dictionary, which becomes
                // the Momentary script's target as is.
                IProperty dstProperty = clickTriggerValue.GetProperty("Destination");
                Dictionary<string, IList<string>> dstData = await GetActionTargetObject(
                    propertyObject, dstProperty).ConfigureAwait(false);

                // One Momentary script is created and both the Press and Release operations point
                // at its path.
                List<string> target = GetObjectListForOperation(dstData, operation);
                // Press calls Set and Release calls Reset on that script. Only the Press half can
                // be routed through a delay script.
                TriggerOperation momentaryOnOperation = GetMomentaryTriggerData(clickTriggerValue, propertyObject.Name, operation, target, UIEvent.Press.ToString(), BitClickTriggerOperation.Set.ToString());
                TriggerOperation momentaryOffOperation = GetMomentaryTriggerData(clickTriggerValue, propertyObject.Name, operation, target, UIEvent.Release.ToString(), BitClickTriggerOperation.Reset.ToString());

                return new List<TriggerOperation> { momentaryOnOperation, momentaryOffOperation };
            }

            // generate value for Property 'Trigger'
            Trigger trigger = GetTriggerDataForClickTrigger(propertyObject.Name);

            // generate value for Property 'Action' - 'Object' and 'Method'
            action = await GetActionsDataForClickTrigger(propertyObject, clickTriggerValue).ConfigureAwait(false);

            // The Click path always yields one trigger with one operation. When a required
            // property is missing, that operation is an empty Operation rather than null.
            return new List<TriggerOperation>
            {
                new TriggerOperation(trigger, new List<Operation> { action })
            };
        }

        /// <summary>
        /// Builds a DelayTrigger script that starts on the source container's Press and stops on
        /// its Release, and appends it to the screen output. It returns the script's path, so the
        /// Press trigger listens to the script instead of the container.
        /// </summary>
        private List<string> GetGestureTriggerData(PropertyCollection prop, string sourceName, string eventName)
        {
            // MomentaryBitDelay is scaled by 100: a setting of 5 gives KeepTime 500. The cast
            // throws if the stored value is not a boxed int.
            int keepTime = (int)prop.GetValue("MomentaryBitDelay") * 100;

            string scriptName = FormattableString.Invariant($"MomentaryGesture{++_momentaryGestureCount}");
            Script newDelayTriggerScript = new Script
            {
                Name = scriptName,
                Type = "DelayTrigger",
                Event = eventName,
                KeepTime = keepTime,
                StartEvent = GetGestureObjectList(sourceName, UIEvent.Press.ToString()),
                StopEvent = GetGestureObjectList(sourceName, UIEvent.Release.ToString())
            };

            _screenOutput.Scripts.Add(newDelayTriggerScript);

            return new List<string> { "Scripts", scriptName };
        }

        private static Trigger GetGestureObjectList(string sourceName, string eventName)
        {
            return new Trigger
            {
                Object = new List<string> { "Container", sourceName },
                Event = eventName
            };
        }

        /// <summary>
        /// With MomentaryDelayCheckBox set, Press is fired by a MomentaryGesture script. Release
        /// always comes straight from the container. Both halves act on operationObjectList, the
        /// Momentary script path.
        /// </summary>
        private TriggerOperation GetMomentaryTriggerData(PropertyCollection propertyCollectionValue, string sourceName, int operation, List<string> operationObjectList, string eventName, string methodName)
        {
            bool checkFlag = (bool)propertyCollectionValue.GetValue("MomentaryDelayCheckBox");

            List<string> triggerObjectList;
            if (eventName == UIEvent.Press.ToString() && checkFlag)
            {
                triggerObjectList = GetGestureTriggerData(propertyCollectionValue, sourceName, eventName);
            }
            else
            {
                triggerObjectList = new List<string> { "Container", sourceName };
            }

            Trigger trigger = GetTriggerDataForMomentary(eventName, triggerObjectList);
            Operation operationData = GetOperationDataForMomentary(operationObjectList, methodName, operation);

            return new TriggerOperation(trigger, new List<Operation> { operationData });
        }

        #region Click Trigger

        /// <summary>
        /// Builds the single Click operation. The method name comes from the operation and its
        /// type, and the object comes from the resolved destination or the fixed
        /// screen/content-change script. The value comes from the source.
        /// </summary>
        private async Task<Operation> GetActionsDataForClickTrigger(PropertyObject propertyObject, PropertyCollection properties)
        {
            Operation action = new Operation();
            // With a required property missing, the result is an empty Operation with no object,
            // method or type.
            if (CheckIsValidClickTrigger(properties))
            {
                return action;
            }

            // These direct casts throw if Operation or OperationType holds anything other than an
            // int.
            int operation = (int)properties.GetValue("Operation");
            int operationType = (int)properties.GetValue("OperationType");

            IProperty dstProperty = properties.GetProperty("Destination");
            object sourceValue = properties.GetValue("Source");
            IProperty sourceProperty = properties.GetProperty("Source");

            // Screen and Content are read for every type but used only for screen or content
            // change.
            object screenSpecific = properties.GetValue("Screen");
            object contentSpecific = properties.GetValue("Content");

            var operationTypeEnum = (ClickTriggerOperationType)operationType;
            // For example, Word with the AddTo number gives "AddTo". A number not defined in the
            // enum gives its digits, which then matches no method name.
            string operationEnumString = GetClickTriggerOperationEnumString(operation, operationTypeEnum);

            Dictionary<string, IList<string>> dstData = new Dictionary<string, IList<string>>();
            string operationTypeString = GetOperationType(operationTypeEnum);

            // Only value-change types resolve a destination binding. Screen and content change
            // leave dstData empty, which the next step turns into a null object and a ["Value"]
            // property.
            if (string.Equals(operationTypeString, "ValueChange", StringComparison.Ordinal))
            {
                dstData = await GetActionTargetObject(
                    propertyObject, dstProperty).ConfigureAwait(false);
            }

            (IList<string> dstObject, IList<string> dstProp) = GetPanelLuaObjectAndProperty(dstData);

            // update object and source value depending on the change screen / content change type
            if (operationTypeEnum == ClickTriggerOperationType.ScreenChange || operationTypeEnum == ClickTriggerOperationType.ContentChange)
            {
                // The value becomes the chosen screen or content setting. The object becomes
                // ["Scripts", "ScreenChange"] or ["Scripts", "ContentChange"], replacing the null
                // object from the empty destination.
                sourceValue = operationTypeEnum == ClickTriggerOperationType.ScreenChange ? screenSpecific : contentSpecific;
                dstObject = GetObjectForScreenAndContentChange(operationTypeEnum);
            }

            action.Object = dstObject;
            // The method reuses the same dstProp resolved above. OperationType gets the
            // ValueChange, ScreenChange or ContentChange label.
            action.Method = await GetMethod(sourceValue, propertyObject, sourceProperty, operationTypeEnum, operationEnumString, dstProp).ConfigureAwait(false);
            action.OperationType = operationTypeString;

            return action;
        }

        /// <summary>
        /// Fills Name from the helper tables, fills Property only for value-change types, and picks
        /// Value by operation type.
        /// </summary>
        private async Task<Method> GetMethod(object sourceValue, PropertyObject propertyObject, IProperty sourceProperty, ClickTriggerOperationType operationTypeEnum, string operationEnumString, IList<string> property)
        {
            Method method = new Method { Name = GetActionType(operationEnumString, operationTypeEnum) };

            // according to the change from Panel.lua to Script, screen change and content change does not require 'dstProp' anymore
            if (operationTypeEnum != ClickTriggerOperationType.ScreenChange && operationTypeEnum != ClickTriggerOperationType.ContentChange)
            {
                method.Property = property;
            }

            if (operationTypeEnum == ClickTriggerOperationType.Bit)
            {
                // Set and Reset share the setValue method name, so a Value of true or false tells
                // them apart. Toggle leaves Value unset.
                if (operationEnumString == BitClickTriggerOperation.Set.ToString())
                {
                    method.Value = true;
                }
                else if (operationEnumString == BitClickTriggerOperation.Reset.ToString())
                {
                    method.Value = false;
                }
            }
            else if (operationTypeEnum == ClickTriggerOperationType.ScreenChange || operationTypeEnum == ClickTriggerOperationType.ContentChange)
            {
                // Both the screen and content enums name this member "Previous", so both types
                // write -1 for it. SpecificID writes the chosen screen or content setting.
                method.Value = (operationEnumString == ScreenChangeClickTriggerOperation.Previous.ToString()) ?
                    -1 :
                    sourceValue;
            }
            else
            {
                // Word, String and any other value-change type take their value from Source, but
                // only Word values get numeric conversion.
                bool isWordOperationType = operationTypeEnum == ClickTriggerOperationType.Word;
                method.Value = await GetActionSourceObject(propertyObject, sourceProperty, isWordOperationType).ConfigureAwait(false);
            }

            return method;
        }

        /// <summary>
        /// Momentary triggers carry the OperationLogTarget flag, as Click triggers do.
        /// </summary>
        private static Trigger GetTriggerDataForMomentary(string eventName, List<string> triggerObjectList)
        {
            return new Trigger
            {
                Event = eventName,
                Object = triggerObjectList,
                OperationLogTarget = true
            };
        }

        /// <summary>
        /// Press and Release receive the same OperationType label, chosen by the configured
        /// operation rather than by the method.
        /// </summary>
        private static Operation GetOperationDataForMomentary(List<string> operationObjectList, string methodName, int operation)
        {
            return new Operation
            {
                Object = operationObjectList,
                Method = new Method { Name = methodName },
                OperationType = operation == (int)BitClickTriggerOperation.MomentaryOn ? "Momentary ON" : "Momentary OFF"
            };
        }

        /// <summary>
        /// Creates the Momentary script that holds the destination and returns its ["Scripts",
        /// name] path. Exactly one of On and Off is true: MomentaryOn sets On, and any other value
        /// sets Off.
        /// </summary>
        private List<string> GetObjectListForOperation(Dictionary<string, IList<string>> dstData, int operation)
        {
            string scriptName = FormattableString.Invariant($"Momentary{++_momentaryCount}");
            Script momentaryScript = new Script
            {
                Name = scriptName,
                Type = "Momentary",
                On = operation == (int)BitClickTriggerOperation.MomentaryOn,
                Off = operation != (int)BitClickTriggerOperation.MomentaryOn,
                Target = dstData
            };

            _screenOutput.Scripts.Add(momentaryScript);

            return new List<string> { "Scripts", scriptName };
        }

        #region SubMethods

        /// <summary>
        /// In case the property value is a binding value
        /// it returns the object and property of the generated binding point.
        /// </summary>
        /// <param name="propertyObject">An instance of <see cref="PropertyObject"/>.</param>
        /// <param name="destinationProperty">The property holding the binding value.</param>
        /// <returns>The generated object and property lists, or an empty dictionary.</returns>
        private async Task<Dictionary<string, IList<string>>> GetActionTargetObject(PropertyObject propertyObject, IProperty destinationProperty)
        {
            // A value without a binding gives an empty dictionary, which callers read as no
            // target.
            if (destinationProperty.GetValue() is BindingValue)
            {
                BindingPointItem generatedOutput = await _codeGenerationContext.BindingGenerator.GenerateSourceAsync(destinationProperty, propertyObject, _screenOutput, _screenId, false).ConfigureAwait(false);
                // Property items are converted with PrimitiveValueConverter, so both entries are
                // string lists.
                return new Dictionary<string, IList<string>>
                {
                    { "Object", generatedOutput.Object },
                    { "Property", generatedOutput.Property.Select(x => PrimitiveValueConverter.ConvertToString(x)).ToList() }
                };
            }

            return new Dictionary<string, IList<string>>();
        }

        /// <summary>
        /// Casts the number to the enum for the given type and returns its name. Types outside the
        /// five listed give an empty string.
        /// </summary>
        private static string GetClickTriggerOperationEnumString(int operation, ClickTriggerOperationType operationType)
        {
            return operationType switch
            {
                ClickTriggerOperationType.Bit => ((BitClickTriggerOperation)operation).ToString(),
                ClickTriggerOperationType.Word => ((WordClickTriggerOperation)operation).ToString(),
                ClickTriggerOperationType.String => ((StringClickTriggerOperation)operation).ToString(),
                ClickTriggerOperationType.ScreenChange => ((ScreenChangeClickTriggerOperation)operation).ToString(),
                ClickTriggerOperationType.ContentChange => ((ContentChangeClickTriggerOperation)operation).ToString(),
                _ => string.Empty
            };
        }

        /// <summary>
        /// Returns true when the collection is null or any of the four required properties is
        /// absent, and callers then stop. The null-conditional makes a null collection count as a
        /// missing Operation.
        /// </summary>
        private static bool CheckIsValidClickTrigger(IPropertyCollection properties)
        {
            return properties?.GetProperty("Operation") == null ||
                   properties.GetProperty("OperationType") == null ||
                   properties.GetProperty("Destination") == null ||
                   properties.GetProperty("Source") == null;
        }

        /// <summary>
        /// Click triggers fire on the source container, addressed as ["Container", name].
        /// </summary>
        private static Trigger GetTriggerDataForClickTrigger(string sourceName)
        {
            return new Trigger
            {
                Event = UIEvent.Click.ToString(),
                Object = new List<string> { "Container", sourceName },
                OperationLogTarget = true
            };
        }

        /// <summary>
        /// A null dictionary gives (null, null). A missing Object gives a null object, and a
        /// missing Property gives ["Value"], so a destination without a binding writes the Value
        /// property.
        /// </summary>
        private static (IList<string> dstObject, IList<string> dstProp) GetPanelLuaObjectAndProperty(IDictionary<string, IList<string>> dstData)
        {
            if (dstData == null)
            {
                return (null, null);
            }

            IList<string> dstObject = dstData.ContainsKey("Object") ? dstData["Object"] : null;
            IList<string> dstProp = !dstData.ContainsKey("Property") ? new List<string> { "Value" } : dstData["Property"];

            return (dstObject, dstProp);
        }

        private static List<string> GetObjectForScreenAndContentChange(ClickTriggerOperationType operationTypeEnum)
        {
            return new List<string>
            {
                "Scripts",
                operationTypeEnum == ClickTriggerOperationType.ScreenChange ? "ScreenChange" : "ContentChange"
            };
        }

        /// <summary>
        /// Every type other than None, ScreenChange and ContentChange counts as ValueChange, so
        /// Bit, Word and String resolve destination bindings.
        /// </summary>
        private static string GetOperationType(ClickTriggerOperationType operationTypeEnum)
        {
            return operationTypeEnum switch
            {
                ClickTriggerOperationType.ScreenChange => "ScreenChange",
                ClickTriggerOperationType.ContentChange => "ContentChange",
                ClickTriggerOperationType.None => "",
                _ => "ValueChange"
            };
        }

        /// <summary>
        /// A bound source returns the binding's object/property dictionary instead of a plain
        /// value.
        /// </summary>
        private async Task<object> GetActionSourceObject(PropertyObject propertyObject, IProperty sourceProperty, bool wordOperationType)
        {
            object sourceValue = sourceProperty.GetValue();
            if (sourceValue is BindingValue)
            {
                return await GetActionTargetObject(propertyObject, sourceProperty).ConfigureAwait(false);
            }

            if (!wordOperationType)
            {
                return sourceValue;
            }

            // Word values prefer int, then double. A value the converter reads as int is returned
            // as int, and one it reads only as double is returned as double. Anything else passes
            // through unchanged.
            int? intValue = PrimitiveValueConverter.TryConvertToNumber<int>(sourceValue);
            return intValue.HasValue ? (object)intValue.Value :
                PrimitiveValueConverter.TryConvertToNumber<double>(sourceValue) ?? sourceValue;
        }

        /// <summary>
        /// Looks up the method name for an operation name. An unknown type, or a name missing from
        /// its table such as a Bit momentary operation, gives an empty string. Example: Word with
        /// "AddTo" gives "addValue".
        /// </summary>
        private static string GetActionType(string operation, ClickTriggerOperationType operationType)
        {
            Dictionary<string, string> typeTable = operationType switch
            {
                ClickTriggerOperationType.Bit => ActionGeneratorHelper.BitActionTypeTable,
                ClickTriggerOperationType.Word => ActionGeneratorHelper.WordActionTypeTable,
                ClickTriggerOperationType.String => ActionGeneratorHelper.StringActionTypeTable,
                ClickTriggerOperationType.ScreenChange => ActionGeneratorHelper.ScreenChangeActionTypeTable,
                ClickTriggerOperationType.ContentChange => ActionGeneratorHelper.ContentChangeActionTypeTable,
                _ => null
            };

            return typeTable != null && typeTable.TryGetValue(operation, out var action)
                ? action
                : string.Empty;
        }

        #endregion SubMethods

        #endregion Click Trigger
    }
#pragma warning restore RCS1152, RCS1296

    /// <summary>
    /// Maps operation enum names to generated method names. Several operations share one name and
    /// are told apart by the Method value.
    /// </summary>
    internal static class ActionGeneratorHelper
    {
        public static readonly Dictionary<string, string> BitActionTypeTable =
            new Dictionary<string, string>
            {
                { BitClickTriggerOperation.Set.ToString(), "setValue" },
                { BitClickTriggerOperation.Reset.ToString(), "setValue" },
                { BitClickTriggerOperation.Toggle.ToString(), "bitToggle" }
            };

        public static readonly Dictionary<string, string> WordActionTypeTable =
            new Dictionary<string, string>
            {
                { WordClickTriggerOperation.Set.ToString(), "setValue" },
                { WordClickTriggerOperation.AddTo.ToString(), "addValue" },
                { WordClickTriggerOperation.SubTo.ToString(), "subValue" },
                { WordClickTriggerOperation.MulTo.ToString(), "mulValue" },
                { WordClickTriggerOperation.DivTo.ToString(), "divValue" },
                { WordClickTriggerOperation.And.ToString(), "andValue" },
                { WordClickTriggerOperation.Nand.ToString(), "nandValue" },
                { WordClickTriggerOperation.Nor.ToString(), "norValue" },
                { WordClickTriggerOperation.Or.ToString(), "orValue" },
                { WordClickTriggerOperation.Xor.ToString(), "xorValue" }
            };

        /// <summary>
        /// Concatenate uses addValue, the same method name as Word AddTo.
        /// </summary>
        public static readonly Dictionary<string, string> StringActionTypeTable =
            new Dictionary<string, string>(){
                { StringClickTriggerOperation.Set.ToString(), "setValue" },
                { StringClickTriggerOperation.Concatenate.ToString(), "addValue" },
            };

        /// <summary>
        /// Previous and SpecificID share setScreenId. GetMethod tells them apart by writing -1 for
        /// Previous.
        /// </summary>
        public static readonly Dictionary<string, string> ScreenChangeActionTypeTable =
            new Dictionary<string, string>
            {
                { ScreenChangeClickTriggerOperation.Previous.ToString(), "setScreenId" },
                { ScreenChangeClickTriggerOperation.SpecificID.ToString(), "setScreenId" },
            };

        /// <summary>
        /// Content change follows the same pattern with setContentId.
        /// </summary>
        public static readonly Dictionary<string, string> ContentChangeActionTypeTable =
            new Dictionary<string, string>
            {
                { ContentChangeClickTriggerOperation.Previous.ToString(), "setContentId" },
                { ContentChangeClickTriggerOperation.SpecificID.ToString(), "setContentId" },
            };
    }
}
