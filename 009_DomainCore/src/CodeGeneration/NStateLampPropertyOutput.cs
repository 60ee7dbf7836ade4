/*
 * Generates the runtime expressions and property values for an N-state lamp screen object.
 * GenerateAsync first branches on VariableType (Bit or Word), then on BitStateType or
 * WordStateType. Each branch adds named expressions to the shared ScreenOutput and registers every
 * bound variable or local variable. After that, the base generator runs. When CurrentValue is
 * handled, GetExpressionType rebuilds an expression name from the same settings, so CurrentValue
 * points at that expression's ResultValue; the Word State case has no expression and binds
 * straight to the variable. The names built in the generators and in GetExpressionType must
 * therefore stay identical.
 */
using Bellero.Shared;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Domain.Core.VariableManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    internal class NStateLampPropertyOutput : ScreenObjectPropertyGenerator
    {
        /// <summary>
        /// Local enum used only to cast the stored ExtraBit value; by declaration order Ignore is 0
        /// and Use is 1, and the casts compare these integer values.
        /// </summary>
        private enum ExtraBit
        {
            Ignore,
            Use
        }

        public NStateLampPropertyOutput(PropertyObject propertyObject, IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, Guid? screenId) : base(propertyObject, serviceFactory, codeGenerationContext, screenId)
        {
        }

        public override async Task<PropertyOutput> GenerateAsync(ScreenOutput screenOutput)
        {
            // Expressions and variable registrations are written into screenOutput before the base
            // generator emits the property outputs into the same object.
            await GenerateNStateLampExpressions(screenOutput).ConfigureAwait(false);
            return await base.GenerateAsync(screenOutput).ConfigureAwait(false);
        }

        private async Task GenerateNStateLampExpressions(ScreenOutput screenOutput)
        {
            // An unrecognised VariableType throws, so the whole lamp fails generation rather than
            // producing a partial output.
            switch ((NStateVariableType)PropertyObject.GetValue("VariableType"))
            {
                case NStateVariableType.Bit:
                    await GenerateBitTypeExpressions(screenOutput).ConfigureAwait(false);
                    break;
                case NStateVariableType.Word:
                    await GenerateWordTypeExpressions(screenOutput).ConfigureAwait(false);
                    break;
                default:
                    throw Exceptions.InvalidOperation("VariableType not supported");
            }
        }

        /// <summary>
        /// Registers each binding source that has an ObjectId: Variables go to the variable
        /// section, LocalVariables through the local variable service, and other object types are
        /// skipped. The service is created at most once per call, and only when a local-variable
        /// source appears.
        /// </summary>
        private async Task AddVariableOrLocalVariableToScreenOutput(ScreenOutput screenOutput, BindingValue bindingValue)
        {
            ILocalVariableService localVariableService = null;
            foreach (var bindingSource in bindingValue.BindingSources)
            {
                if (!bindingSource.ObjectId.HasValue)
                {
                    continue;
                }
                switch (bindingSource.ObjectType)
                {
                    case ObjectType.Variable:
                        await CodeGeneratorHelper.PopulateVariableSectionAndGetVariableIdAsync(screenOutput, CodeGenerationContext.PropertyValueCache, bindingSource.ObjectId.Value, bindingSource.ObjectFullName).ConfigureAwait(false);
                        break;
                    case ObjectType.LocalVariable:
                        // Lazy creation so bindings with no local variables never request the
                        // service.
                        localVariableService = localVariableService ?? ServiceFactory.GetService<ILocalVariableService>(CodeGenerationContext.StoreInfo, ScreenId);
                        await BindingGeneratorHelper.PopulateLocalVariableSectionAndGetVariableIdAsync(screenOutput, bindingSource.ObjectId.Value, bindingSource.ObjectFullName, bindingSource.PropertyFullName, localVariableService, CodeGenerationContext, ScreenId).ConfigureAwait(false);
                        break;
                }
            }
        }

        private async Task GenerateBitTypeExpressions(ScreenOutput screenOutput)
        {
            // Only State and Bit are handled here; any other BitStateType throws.
            switch ((BitStateType)PropertyObject.GetValue("BitStateType"))
            {
                case BitStateType.State:
                    await GenerateBitStateExpressions(screenOutput).ConfigureAwait(false);
                    break;
                case BitStateType.Bit:
                    await GenerateBitBitExpressions(screenOutput).ConfigureAwait(false);
                    break;
                default:
                    throw Exceptions.InvalidOperation("BitStateType not supported");
            }
        }

        private async Task GenerateBitBitExpressions(ScreenOutput screenOutput)
        {
            if (!(PropertyObject.Properties.GetProperty("Variables") is IListProperty variables))
            {
                return;
            }

            // Priority Lower selects the low-bit converter; every other priority value selects the
            // high-bit one. The chosen type name is also used as the key of the converter's
            // settings block.
            var bitPositionExpressionType = (int)(Priority)PropertyObject.GetValue("Priority") == (int)Priority.Lower ? "LowBitPositionConverter" : "HighBitPositionConverter";
            // The source refers to the group expression by name (Expressions/…@EXP_BitBitGroup),
            // and the group itself is added further below.
            screenOutput.AddExpression(new PropertyOutput
            {
                ["Name"] = PropertyObject.Name + "@EXP_BitBit",
                ["Type"] = bitPositionExpressionType,
                ["Source"] = new PropertyOutput
                {
                    ["Object"] = new[] { "Expressions", PropertyObject.Name + "@EXP_BitBitGroup" },
                    ["Property"] = new[] { "ResultValue" }
                },
                [bitPositionExpressionType] = new PropertyOutput
                {
                    ["BitLength"] = variables.Count + 1,
                    ["UseExtraBit"] = false
                }
            });

            // Worked example: three variables give BitLength 4, and UseExtraBit is always false in
            // this branch.
            var variableOutput = new List<PropertyOutput>();
            // List order decides each variable's position in the group's Values. A single item
            // whose Variable is not a BindingValue aborts the whole generation.
            foreach (IProperty variablePropertyItem in variables)
            {
                //To get  variableBindingValue its value from variables for each  variableProperty 
                if (!(PropertyObject.GetValue(variablePropertyItem.FullName + ".Variable") is BindingValue variableBindingValue))
                {
                    throw CodeGenerationExceptionHelper.CreateException("Variable property value is not of the expected type", screenOutput);
                }
                variableOutput.Add(await GetVariableInfo(variableBindingValue, screenOutput).ConfigureAwait(false));
                await AddVariableOrLocalVariableToScreenOutput(screenOutput, variableBindingValue).ConfigureAwait(false);
            }

            screenOutput.AddExpression(new PropertyOutput
            {
                ["Name"] = PropertyObject.Name + "@EXP_BitBitGroup",
                ["Type"] = "BitGroupConverter",
                ["Values"] = variableOutput
            });
        }

        private async Task GenerateBitStateExpressions(ScreenOutput screenOutput)
        {
            if (!(PropertyObject.Properties.GetProperty("Variables") is IListProperty variables))
            {
                return;
            }

            var variableOutput = new List<PropertyOutput>();
            foreach (IProperty variablePropertyItem in variables)
            {
                //To get  variableBindingValue its value from variables for each  variableProperty 
                if (!(PropertyObject.GetValue(variablePropertyItem.FullName + ".Variable") is BindingValue variableBindingValue))
                {
                    throw CodeGenerationExceptionHelper.CreateException("Variable property value is not of the expected type", screenOutput);
                }

                variableOutput.Add(await GetVariableInfo(variableBindingValue, screenOutput).ConfigureAwait(false));
                await AddVariableOrLocalVariableToScreenOutput(screenOutput, variableBindingValue).ConfigureAwait(false);
            }

            screenOutput.AddExpression(new PropertyOutput
            {
                ["Name"] = PropertyObject.Name + "@EXP_BitState",
                ["Type"] = "BitGroupConverter",
                ["Values"] = variableOutput
            });
        }

        /// <summary>
        /// Word lamps bind a single Variable. Its output reference is resolved once and shared by
        /// whichever expression the chosen state type builds.
        /// </summary>
        private async Task GenerateWordTypeExpressions(ScreenOutput screenOutput)
        {
            var stateChangeConditionType = (WordStateType)PropertyObject.GetValue("WordStateType");

            if (!(PropertyObject.GetValue("Variable") is BindingValue variableBindingValue))
            {
                throw CodeGenerationExceptionHelper.CreateException("Variable property value is not of the expected type", screenOutput);
            }

            var variableOutput = await GetVariableInfo(variableBindingValue, screenOutput).ConfigureAwait(false);

            // Bit and Range jump to the State case after adding their expression, so all three
            // cases register the variable in the screen output; State only registers it.
            switch (stateChangeConditionType)
            {
                case WordStateType.Bit:
                    GenerateWordBitExpressions(screenOutput, variableOutput);
                    goto case WordStateType.State;
                case WordStateType.Range:
                    GenerateWordRangeExpressions(screenOutput, variableOutput);
                    goto case WordStateType.State;
                case WordStateType.State:
                    await AddVariableOrLocalVariableToScreenOutput(screenOutput, variableBindingValue).ConfigureAwait(false);
                    break;
                default:
                    // Reached only for a WordStateType outside State, Bit and Range.
                    throw Exceptions.InvalidOperation("StateChangeConditionType not supported");
            }
        }

        private void GenerateWordBitExpressions(ScreenOutput screenOutput, PropertyOutput propertyOutput)
        {
            var priority = (Priority)PropertyObject.GetValue("Priority");
            // Suffix parts build names such as Name@EXP_WordBitLoUs for Lower priority with
            // ExtraBit Use. GetExpressionType builds the same string, so both must change
            // together.
            var priorityValue = (int)priority == (int)Priority.Lower ? "Lo" : "Hi";

            var bitPositionExpressionType = (int)priority == (int)Priority.Lower ? "LowBitPositionConverter" : "HighBitPositionConverter";
            var extraBit = (ExtraBit)PropertyObject.GetValue("ExtraBit");
            var conversionValue = (int)extraBit == (int)ExtraBit.Ignore ? "Ig" : "Us";

            // Unlike the Bit case, BitLength here comes straight from NumberOfStates rather than
            // from a variable count, and the source is the variable reference itself.
            screenOutput.AddExpression(
                new PropertyOutput
                {
                    ["Name"] = PropertyObject.Name + "@EXP_WordBit" + priorityValue + conversionValue,
                    ["Type"] = bitPositionExpressionType,
                    ["Source"] = propertyOutput,
                    [bitPositionExpressionType] = new PropertyOutput
                    {
                        ["BitLength"] = PropertyObject.GetValue("NumberOfStates"),
                        ["UseExtraBit"] = extraBit == ExtraBit.Use
                    }
                });
        }

        /// <summary>
        /// Builds a Conditions expression with one entry per state condition, whose ResultValue is
        /// that condition's index i, followed by an "otherwise" entry. Nothing is added if
        /// StateConditions is not a list property.
        /// </summary>
        private void GenerateWordRangeExpressions(ScreenOutput screenOutput, PropertyOutput propertyOutput)
        {
            if (!(PropertyObject.GetProperty("StateConditions") is IListProperty stateConditions))
            {
                return;
            }

            // Operator codes index this array: 1 "<", 2 "<=", 3 ">", 4 ">=", 5 "==", 6 "~=". Code
            // 0 or a missing value leaves that side without an operator (null).
            string[] comparisionOperators = { string.Empty, "<", "<=", ">", ">=", "==", "~=" };
            var conditionsOutput = new List<PropertyOutput>();
            for (var i = 0; i < stateConditions.Count; i++)
            {
                var leftValue = PropertyObject.GetValue(stateConditions[i].FullName + ".Condition.LeftValue") ?? 0; // absent LHS filled 0
                string leftComparisionValue = null;
                if (PropertyObject.TryGetValue(stateConditions[i].FullName + ".Condition.LeftOperator", out int leftCondition))
                {
                    leftComparisionValue = leftCondition > 0 ? comparisionOperators[leftCondition] : null;
                }

                var rightValue = PropertyObject.GetValue(stateConditions[i].FullName + ".Condition.RightValue") ?? 0; // absent RHS filled 0
                string rightComparisionValue = null;
                if (PropertyObject.TryGetValue(stateConditions[i].FullName + ".Condition.RightOperator", out int rightCondition))
                {
                    rightComparisionValue = rightCondition > 0 ? comparisionOperators[rightCondition] : null;
                }

                // With no left operator, only the right-hand comparison is written. For example,
                // right operator 1 with right value 10 gives "Values[1] < 10".
                if (leftComparisionValue == null)
                {
                    conditionsOutput.Add(new PropertyOutput { ["Condition"] = $"{"Values[1]"} {rightComparisionValue} {rightValue}", ["ResultValue"] = i });
                }
                else if (rightComparisionValue == null)
                {
                    // Left-only example: left value 5 with operator 4 gives "5 >= Values[1]".
                    conditionsOutput.Add(new PropertyOutput { ["Condition"] = $"{leftValue} {leftComparisionValue} {"Values[1]"}", ["ResultValue"] = i });
                }
                else
                {
                    // Both sides example: left 5 with operator 2 and right 10 with operator 1
                    // gives "5 <= Values[1] and Values[1] < 10", which is a range test on the
                    // bound value.
                    conditionsOutput.Add(new PropertyOutput { ["Condition"] = $"{leftValue} {leftComparisionValue} {"Values[1]"} and Values[1] {rightComparisionValue} {rightValue}", ["ResultValue"] = i });
                }
            }

            // Fallback state: with two conditions, a value matching neither yields ResultValue 2.
            conditionsOutput.Add(new PropertyOutput { ["Condition"] = "otherwise", ["ResultValue"] = stateConditions.Count });

            // Values holds only the single variable reference; the condition strings refer to it
            // as Values[1].
            screenOutput.AddExpression(
                new PropertyOutput
                {
                    ["Name"] = PropertyObject.Name + "@EXP_WordRange",
                    ["Type"] = "Conditions",
                    ["Conditions"] = conditionsOutput,
                    ["Values"] = new[] { propertyOutput }
                });
        }

        /// <summary>
        /// Returns (handled, ignore, name, value). Names not listed below fall through with handled
        /// false and a null value.
        /// </summary>
        protected override async Task<(bool, bool, string, object)> GeneratePropertyOutputOverride(IProperty property, ScreenOutput screenOutput)
        {
            var handled = false;
            object value = null;
            var ignore = false;

            switch (property.Name)
            {
                case "CurrentValue":
                    handled = true;
                    // CurrentValue resolves either to an expression's ResultValue or to the raw
                    // variable; see GetCurrentValue.
                    value = await GetCurrentValue(screenOutput).ConfigureAwait(false);
                    break;

                case "ImagePath":
                    handled = true;
                    value = GetImagePathValue();
                    // The computed image path is dropped from the output when the property still
                    // holds its default.
                    ignore = property.IsDefault();
                    break;

                case "RuntimeImagePath":
                    handled = true;
                    // A runtime image path is computed only for a property nested at least two
                    // levels deep; otherwise the value is null and the property is ignored.
                    value = property.Parent?.Parent != null ? GetRuntimeImagePath(property) : null;
                    ignore = value == null;
                    break;

                case "Shadow":
                    // Shadow is delegated only when the property's type is also Shadow; otherwise
                    // handled stays false. The name returned by the helper is discarded in favour
                    // of property.Name.
                    if (property.Type == "Shadow")
                    {
                        var (innerHandled, innerIgnore, _, innerValue) = GetShadowPropertyOutput(property);
                        handled = innerHandled;
                        ignore = innerIgnore;
                        value = innerValue;
                    }
                    break;
            }

            return (handled, ignore, property.Name, value);
        }

        /// <summary>
        /// When no expression applies (Word State), the lamp reads the Variable binding directly.
        /// If that binding is missing, the constant 1 is used.
        /// </summary>
        private async Task<object> GetCurrentValue(ScreenOutput screenOutput)
        {
            var expressionType = GetExpressionType();
            if (expressionType == null)
            {
                var variableBindingValue = PropertyObject.Properties.GetValue("Variable") as BindingValue;
                if (variableBindingValue == null)
                {
                    return 1;
                }

                return await GetVariableInfo(variableBindingValue, screenOutput).ConfigureAwait(false);
            }

            // Otherwise the value is a reference to the expression's ResultValue, looked up by the
            // name that GetExpressionType rebuilt.
            return new PropertyOutput
            {
                ["Object"] = new[] { "Expressions", expressionType },
                ["Property"] = new[] { "ResultValue" }
            };
        }

        /// <summary>
        /// Turns a binding into an Object/Property reference. Indirect bindings are resolved
        /// through ExpressionGenerator; direct ones use the primary binding source. This method
        /// only builds the reference and never registers the variable; callers do that separately.
        /// </summary>
        private async Task<PropertyOutput> GetVariableInfo(BindingValue variableValue, ScreenOutput screenOutput)
        {
            var indirectScriptNode = await ExpressionHelper.GetIndirectExpressionScriptNodeAsync(variableValue.BindingText).ConfigureAwait(false);
            if (indirectScriptNode != null)
            {
                var generator = new ExpressionGenerator(variableValue, this.CodeGenerationContext, ScreenId, ServiceFactory, screenOutput);
                var traversalInfo = await generator.GenerateScriptNodeInfoAsync(indirectScriptNode).ConfigureAwait(false);

                // All three keys (ObjectType, TargetProperty, ObjectName) must be present in the
                // traversal result, or generation stops with an exception tied to the script node.
                if (!traversalInfo.TryGetValue("ObjectType", out object variableType))  // Object type is required
                {
                    throw CodeGenerationExceptionHelper.CreateException("ObjectType is required", indirectScriptNode, screenOutput);
                }

                if (!traversalInfo.TryGetValue("TargetProperty", out object propertyName))  // Target property is required
                {
                    throw CodeGenerationExceptionHelper.CreateException("TargetProperty is required", indirectScriptNode, screenOutput);
                }

                if (!traversalInfo.TryGetValue("ObjectName", out object variableName))  // Object name associated to TargetProperty is required
                {
                    throw CodeGenerationExceptionHelper.CreateException("ObjectName is required", indirectScriptNode, screenOutput);
                }

                // Property becomes the TargetProperty elements as a list, or null when
                // TargetProperty is not an IList.
                return new PropertyOutput
                {
                    { "Object", new[] { variableType, variableName } },
                    { "Property", (propertyName as IList)?.Cast<object>().ToList() }
                };
            }
            else
            {
                // The dynamic binding contains only one source.
                var bindingSource = BindingValidationHelper.TryGetPrimarySource(variableValue);
                // Any source type other than Variable is placed in the LocalVariables section.
                var sectionName = bindingSource.ObjectType == ObjectType.Variable ? "Variables" : "LocalVariables";

                //The tag/variable for N-state  is not bind in Local Variables section,
                //hence added by self.so no need to call methods PopulateVariableSectionAndGetVariableIdAsync or PopulateLocalVariableSectionAndGetVariableIdAsync to add variable in screenOutput
                return new PropertyOutput
                {
                    { "Object", new[] { sectionName, bindingSource.ObjectFullName } },
                    { "Property", new[] { bindingSource.PropertyFullName } }
                };
            }
        }

        /// <summary>
        /// Rebuilds the expression name that the generators used for the current settings, or
        /// returns null for Word State. Any non-Bit VariableType is treated as Word here.
        /// </summary>
        private string GetExpressionType()
        {
            var type = (int)(NStateVariableType)PropertyObject.GetValue("VariableType");
            string expressionType;
            if (type == (int)NStateVariableType.Bit)
            {
                var bitBindingOption = (BitStateType)PropertyObject.GetValue("BitStateType");
                // Any BitStateType other than State maps to @EXP_BitBit.
                expressionType = PropertyObject.Name + ((int)bitBindingOption == (int)BitStateType.State ? "@EXP_BitState" : "@EXP_BitBit");
            }
            else
            {
                var nStateLampStateChangeType = (WordStateType)PropertyObject.GetValue("WordStateType");
                switch (nStateLampStateChangeType)
                {
                    case WordStateType.State:
                        expressionType = null;
                        break;
                    case WordStateType.Bit:
                        var priority = (Priority)PropertyObject.GetValue("Priority");
                        var priorityValue = (int)priority == (int)Priority.Lower ? "Lo" : "Hi";
                        var extraBit = (ExtraBit)PropertyObject.GetValue("ExtraBit");
                        var conversionValue = (int)extraBit == (int)ExtraBit.Ignore ? "Ig" : "Us";
                        // Must match the name built in GenerateWordBitExpressions, for example
                        // Name@EXP_WordBitHiIg.
                        expressionType = PropertyObject.Name + "@EXP_WordBit" + priorityValue + conversionValue;
                        break;
                    case WordStateType.Range:
                        expressionType = PropertyObject.Name + "@EXP_WordRange";
                        break;
                    default:
                        // This path uses NotSupportedException, while the generators use
                        // Exceptions.InvalidOperation for the same unsupported-value situation.
                        throw new NotSupportedException(nStateLampStateChangeType.ToString());
                }
            }

            return expressionType;
        }
    }
}
