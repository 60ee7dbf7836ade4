/*
 * Turns a binding's target, its source and an optional converter into the object and property path
 * lists used by generated screen script, and registers converter definitions in the ScreenOutput
 * along the way. Target and source paths come straight from the binding context. When a converter
 * is attached, GetSourceScriptForExpressionAsync first calls PopulateConverterExpressionAsync,
 * which loads the converter's stored properties, reads ConverterType and hands off to a scale,
 * unit, range or expression builder. Each builder adds or rewrites an entry in
 * screenOutput.Expressions and returns its name, and the caller then points the binding at that
 * entry's ResultValue instead of at the raw data. ScreenOutput is the shared state: new expression
 * names are drawn from it, the builders write into it, and the scale and unit builders also set
 * Mode on the caller's sourceInfo.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.CodeGeneration;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Intellisense;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Class BindingScriptGeneratorBase.
    /// </summary>
    internal class BindingScriptGeneratorBase
    {
        /// <summary>
        /// Gets the target script asynchronous.
        /// </summary>
        /// <param name="bindingContext">The binding context.</param>
        /// <param name="screenOutput">The screen output.</param>
        /// <returns>Task&lt;BindingPointItem&gt;.</returns>
        public virtual Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            // Object is a one-item path holding the target type's string form, and Property is the
            // property path split by GetProperties, which derived classes may override; the task
            // is already complete when it is returned.
            return Task.FromResult(new BindingPointItem
            {
                Object = new List<string> { bindingContext.TargetObjectType.ToString() },
                Property = this.GetProperties(bindingContext.PropertyFullName),
            });
        }

        /// <summary>
        /// Gets the source script asynchronous.
        /// </summary>
        /// <param name="bindingContext">The binding context.</param>
        /// <param name="screenOutput">The screen output.</param>
        /// <returns>Task&lt;BindingPointItem&gt;.</returns>
        public virtual Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            // Only the first source is used; any further entries in bindingContext.Sources are
            // ignored here.
            var bindingSource = bindingContext.Sources.FirstOrDefault();

            if (bindingSource == null)
            {
                // With no source the result is an empty BindingPointItem whose Object and Property
                // are left unset, so a missing source does not throw.
                return Task.FromResult(new BindingPointItem());
            }

            var source = new List<string> { bindingSource.ObjectType.ToString() };
            return Task.FromResult(new BindingPointItem
            {
                Object = source,
                Property = this.GetProperties(bindingSource.PropertyFullName),
            });
        }
        /// <summary>
        /// Gets the source script for expression asynchronous.
        /// </summary>
        /// <param name="bindingContext">The binding context.</param>
        /// <param name="sourceInfo">The source information.</param>
        /// <param name="screenOutput">The screen output.</param>
        /// <returns>Task&lt;BindingPointItem&gt;.</returns>
        public async Task<BindingPointItem> GetSourceScriptForExpressionAsync(BindingGeneratorContext bindingContext, BindingPointItem sourceInfo, ScreenOutput screenOutput)
        {
            // The converter has to be registered in screenOutput first, because the path built
            // below names the expression entry that this call creates or rewrites.
            var expressionName = await this.PopulateConverterExpressionAsync(bindingContext, sourceInfo, screenOutput).ConfigureAwait(false);

            // The binding source becomes the converter's output: a returned name of Expression3
            // gives Object {"Expressions", "Expression3"} and Property {"ResultValue"}, so the
            // binding reads the converted value and not sourceInfo directly.
            var expressionObject = new List<string> { "Expressions", expressionName };
            var expressionProperty = new List<object> { "ResultValue" };
            var target = new BindingPointItem { Object = expressionObject, Property = expressionProperty };
            return target;
        }

        /// <summary>
        /// Populates the converter expression asynchronous.
        /// </summary>
        /// <param name="bindingContext">The binding context.</param>
        /// <param name="sourceInfo">The source information.</param>
        /// <param name="screenOutput">The screen output.</param>
        /// <returns>Task&lt;System.String&gt;.</returns>
        /// <exception cref="CodeGenerationException">ConverterId cannot be null</exception>
        protected virtual async Task<string> PopulateConverterExpressionAsync(BindingGeneratorContext bindingContext, BindingPointItem sourceInfo, ScreenOutput screenOutput)
        {
            // A converter ID is required because it keys the property lookup below, where its
            // Value is read; the failure is raised through CodeGenerationExceptionHelper together
            // with screenOutput.
            if (bindingContext.ConverterId == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("ConverterId cannot be null", screenOutput);
            }

            // Converter settings are the properties of the Converter object with the converter id.
            var propertyInfoCollection = await bindingContext.Context.PropertyValueCache.GetPropertiesAsync(ObjectType.Converter, bindingContext.ConverterId.Value).ConfigureAwait(false);

            // The converter's settings are the properties of the Converter object, and the
            // returned expression name comes from whichever type-specific builder handles them.
            return await UpdateConverterDataFromPropertiesAndGetExpressionNameAsync(bindingContext, propertyInfoCollection, sourceInfo, screenOutput).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <param name="propertyFullName">Full name of the property.</param>
        /// <returns>IList&lt;object&gt;.</returns>
        protected virtual IList<object> GetProperties(string propertyFullName)
        {
            // This default splits the full property name through CodeGeneratorHelper, and both
            // GetTargetScriptAsync and GetSourceScriptAsync go through it.
            return CodeGeneratorHelper.GetObjectProperties(propertyFullName);
        }

        /// <summary>
        /// Updates the converter data from properties and get expression name asynchronous.
        /// </summary>
        /// <param name="bindingContext">The binding context.</param>
        /// <param name="propertyInfoCollection">The property information collection.</param>
        /// <param name="sourceInfo">The source information.</param>
        /// <param name="screenOutput">The screen output.</param>
        /// <returns>Task&lt;System.String&gt;.</returns>
        /// <exception cref="CodeGenerationException">
        /// PropertyInfoCollection does not contain the property or the property is not of the required type. Property Name: ConverterType
        /// or
        /// Unsupported converter type
        /// </exception>
        private static async Task<string> UpdateConverterDataFromPropertiesAndGetExpressionNameAsync(BindingGeneratorContext bindingContext, PropertyInfoCollection propertyInfoCollection, BindingPointItem sourceInfo, ScreenOutput screenOutput)
        {
            string converterType;
            // ConverterType must be present as a non-empty string, otherwise generation stops
            // before any builder runs.
            if (
                !propertyInfoCollection.TryGetPropertyValue("ConverterType", out converterType)
                || string.IsNullOrEmpty(converterType))
            {
                throw CodeGenerationExceptionHelper.CreateException("PropertyInfoCollection does not contain the property or the property is not of the required type. Property Name: ConverterType", screenOutput);
            }

            string expressionName;
            // The match is exact and case-sensitive, so a value such as "scale" reaches the
            // default branch and throws with the type in the message.
            switch (converterType)
            {
                case "Scale":
                    expressionName = UpdateScaleConverterDataAndGetExpressionName(bindingContext, propertyInfoCollection, sourceInfo, screenOutput);
                    break;
                case "Unit":
                    expressionName = UpdateUnitConverterDataAndGetExpressionName(bindingContext, propertyInfoCollection, sourceInfo, screenOutput);
                    break;
                case "Range":
                    // The range builder gets no binding context, so no binding mode is written for
                    // range converters.
                    expressionName = UpdateRangeConverterDataAndGetExpressionName(propertyInfoCollection, sourceInfo, screenOutput);
                    break;
                case "Expression":
                    // Only the expression path is awaited, because it parses and generates script;
                    // it also ignores sourceInfo and takes its data from the expression text and
                    // the binding's sources instead.
                    expressionName = await UpdateExpressionConverterDataAndGetExpressionNameAsync(bindingContext, propertyInfoCollection, screenOutput).ConfigureAwait(false);
                    break;
                default:
                    throw CodeGenerationExceptionHelper.CreateException("Unsupported converter type " + converterType, screenOutput);
            }

            return expressionName;
        }

        /// <summary>
        /// Updates the expression converter data and get expression name asynchronous.
        /// </summary>
        /// <param name="bindingContext">The binding context.</param>
        /// <param name="propertyInfoCollection">The property information collection.</param>
        /// <param name="screenOutput">The screen output.</param>
        /// <returns>Task&lt;System.String&gt;.</returns>
        /// <exception cref="CodeGenerationException">
        /// PropertyInfoCollection does not contain the property or the property is not of the required type. Property Name: DecimalPlaces
        /// or
        /// PropertyInfoCollection does not contain the property or the property is not of the required type. Property Name: Rounding
        /// or
        /// PropertyInfoCollection does not contain the property or the property is not of the required type. Property Name: Expression
        /// </exception>
        private static async Task<string> UpdateExpressionConverterDataAndGetExpressionNameAsync(BindingGeneratorContext bindingContext, PropertyInfoCollection propertyInfoCollection, ScreenOutput screenOutput)
        {
            // Context and its PropertyValueCache are checked up front because both are passed on
            // to ExpressionGenerator below.
            var codeGenerationContext = bindingContext.Context ?? throw Exceptions.ArgumentNull(nameof(bindingContext.Context));
            if (codeGenerationContext.PropertyValueCache == null)
            {
                throw Exceptions.ArgumentNull(nameof(codeGenerationContext.PropertyValueCache));
            }
            // Here a missing or non-int DecimalPlaces or Rounding aborts generation, while the
            // scale and unit builders just keep default values.
            if (!propertyInfoCollection.TryGetPropertyValue("DecimalPlaces", out int decimalPlaces))
            {
                throw CodeGenerationExceptionHelper.CreateException("PropertyInfoCollection does not contain the property or the property is not of the required type. Property Name: DecimalPlaces", screenOutput);
            }

            if (!propertyInfoCollection.TryGetPropertyValue("Rounding", out int round))
            {
                throw CodeGenerationExceptionHelper.CreateException("PropertyInfoCollection does not contain the property or the property is not of the required type. Property Name: Rounding", screenOutput);
            }

            string expression;
            BindingValue expressionValue;
            // Expression may be stored either as a BindingValue or as a plain string, and the
            // BindingValue form is tried first. On the string path expressionValue stays null, and
            // that decides which branch runs when the placeholder is substituted.
            if (!propertyInfoCollection.TryGetPropertyValue("Expression", out expressionValue))
            {
                if (!propertyInfoCollection.TryGetPropertyValue("Expression", out expression))
                {
                    throw CodeGenerationExceptionHelper.CreateException("PropertyInfoCollection does not contain the property or the property is not of the required type. Property Name: Expression", screenOutput);
                }
            }
            else
            {
                expression = expressionValue.BindingText;
            }

            // "[FromData]" marks where the bound data goes, and every occurrence is replaced with
            // the binding's own text. For example, "[FromData] * 2" with binding text "Tag1"
            // becomes "Tag1 * 2".
            if (expression.Contains("[FromData]"))
            {
                expression = expression.Replace("[FromData]", bindingContext.BindingText);
                if (expressionValue == null)
                {
                    // For a plain-string expression a new numeric BindingValue is built that
                    // carries the binding's sources; its text is bindingContext.BindingText, not
                    // the substituted expression.
                    expressionValue = new BindingValue(BindingType.Numeric, bindingContext.BindingText)
                    {
                        BindingSources = bindingContext.Sources,
                    };
                }
                else
                {
                    // Changes go to the clone: it gets the substituted text, and the binding's
                    // sources are appended to its source list, a step that is skipped when that
                    // list is null.
                    var clone = expressionValue.Clone();
                    clone.BindingText = expression;
                    clone.BindingSources?.AddRange(bindingContext.Sources);
                    expressionValue = clone;
                }
            }

            // Parsing allows full .NET expression syntax. The parsed tree, together with the
            // BindingValue, context, screen ID and service factory, goes to ExpressionGenerator,
            // whose node info identifies the expression to rewrite.
            var rootNode = await ExpressionHelper.GetScriptNodeByExpressionAsync(expression, new SyntaxParseOptions(mode: SyntaxParseMode.AllowFullDotNetExpressions)).ConfigureAwait(false);
            var expressionGenerator = new ExpressionGenerator(expressionValue, codeGenerationContext, bindingContext.ScreenId, bindingContext.ServiceFactory, screenOutput);
            var scriptNodeInfo = await expressionGenerator.GenerateScriptNodeInfoAsync(rootNode).ConfigureAwait(false);

            // The decimal places and rounding read earlier are attached only at this last step, to
            // the matching expression entry.
            return UpdateExpressionInfoAndGetExpressionName(screenOutput, scriptNodeInfo, decimalPlaces, round);
        }

        /// <summary>
        /// Updates the expression information and get expression name.
        /// </summary>
        /// <param name="screenOutput">The screen output.</param>
        /// <param name="scriptNodeInfo">The script node information.</param>
        /// <param name="decimalPlaces">The decimal places.</param>
        /// <param name="round">The round.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="CodeGenerationException">ScriptNode dictionary does not contain a given key or the value is not of the required type. Property Name: Object</exception>
        private static string UpdateExpressionInfoAndGetExpressionName(ScreenOutput screenOutput, IDictionary<string, object> scriptNodeInfo, int decimalPlaces, int round)
        {
            // The node info must hold Object as an IList<object>, and its second item is taken as
            // the expression name, so a list with fewer than two items throws when it is indexed.
            if (!scriptNodeInfo.TryGetValue("Object", out var objectProperty)
                || !(objectProperty is IList<object> valuesList))
            {
                throw CodeGenerationExceptionHelper.CreateException("ScriptNode dictionary does not contain a given key or the value is not of the required type. Property Name: Object", screenOutput);
            }

            var expressionName = valuesList[1].ConvertToString();
            // This finds an existing entry by name, so the entry must already be in
            // screenOutput.Expressions. Entries that are not string-keyed dictionaries are
            // skipped, names are compared case-insensitively, and each dictionary examined must
            // have a Name key or the indexer throws.
            foreach (var expression in screenOutput.Expressions)
            {
                if (!(expression is IDictionary<string, object> expressionDef)) continue;
                if (!expressionDef["Name"].ConvertToString().Equals(expressionName, StringComparison.OrdinalIgnoreCase)) continue;
                // The entry is rewritten in place. For example, {Name, Formula "a+b", FormulaType}
                // with 2 decimal places and rounding 1 becomes {Name, Type "ExpressionConverter",
                // ExpressionConverter {Formula "a+b", FormulaType, DecimalPlace 2, Round 1}}.
                expressionDef["Type"] = "ExpressionConverter";
                var expressionConverter = new Dictionary<string, object>
                {
                    { "Formula", expressionDef["Formula"].ConvertToString() },
                };

                // FormulaType is moved into the nested dictionary only when the entry has one.
                if (expressionDef.TryGetValue("FormulaType", out var formulaType))
                {
                    expressionConverter.Add("FormulaType", formulaType);
                    expressionDef.Remove("FormulaType");
                }

                expressionConverter.Add("DecimalPlace", decimalPlaces);
                expressionConverter.Add("Round", round);

                expressionDef["ExpressionConverter"] = expressionConverter;
                expressionDef.Remove("Formula");

                // Only the first matching entry is rewritten; when nothing matches, null is
                // returned and becomes the name in the caller's path.
                return expressionName;
            }

            return null;
        }

        /// <summary>
        /// Updates the scale converter data and get expression name.
        /// </summary>
        /// <param name="bindingContext">The binding context.</param>
        /// <param name="propertyInfoCollection">The property information collection.</param>
        /// <param name="sourceInfo">The source information.</param>
        /// <param name="screenOutput">The screen output.</param>
        /// <returns>System.String.</returns>
        private static string UpdateScaleConverterDataAndGetExpressionName(BindingGeneratorContext bindingContext, PropertyInfoCollection propertyInfoCollection, BindingPointItem sourceInfo, ScreenOutput screenOutput)
        {
            // The read results are ignored. A missing or non-int bound stays 0 and the untyped
            // settings keep their out default, so the script is written even with incomplete
            // settings; bounds 0..100 and 0..10 end up as From {Min 0, Max 100} and To {Min 0, Max
            // 10}.
            propertyInfoCollection.TryGetPropertyValue(Constants.FromMin, out int fromMinValue);
            propertyInfoCollection.TryGetPropertyValue(Constants.FromMax, out int fromMaxValue);
            propertyInfoCollection.TryGetPropertyValue(Constants.ToMin, out int toMinValue);
            propertyInfoCollection.TryGetPropertyValue(Constants.ToMax, out int toMaxValue);
            propertyInfoCollection.TryGetPropertyValue("RetainRange", out var retainRange);
            propertyInfoCollection.TryGetPropertyValue("DecimalPlaces", out var decimalPlaces);
            propertyInfoCollection.TryGetPropertyValue("Rounding", out var round);

            // The mode is resolved while this dictionary is built, so an unsupported binding mode
            // throws before GetNextExpressionName or AddExpression touch screenOutput.
            var scaleConverter = new Dictionary<string, object>
            {
                { "From", new Dictionary<string, object>
                {
                    { "Min", fromMinValue },
                    { "Max", fromMaxValue },
                } },
                { "To", new Dictionary<string, object>
                {
                    { "Min", toMinValue },
                    { "Max", toMaxValue },
                } },
                { "RetainRange", retainRange },
                { "DecimalPlace", decimalPlaces },
                { "Round", round },
                { "Mode", GetBindingMode(bindingContext.BindingMode) },
            };

            // Each call draws a fresh name from screenOutput and adds the "Expression" prefix, so
            // a returned 3 gives Expression3. That prefixed name is both the entry's Name and the
            // return value, which is what lets the caller's path find the entry.
            var expressionName = screenOutput.GetNextExpressionName();
            var autoBindingPropertyName = "Expression" + expressionName;
            // The mode is written onto the sourceInfo passed in, which is then stored under Source
            // in the script.
            sourceInfo.Mode = GetBindingMode(bindingContext.BindingMode);
            var scaleConverterScript = new Dictionary<string, object>
            {
                {"Type", "ScalingConverter"},
                {"Source", sourceInfo},
                {"ScalingConverter", scaleConverter},
                {"Name", autoBindingPropertyName},
            };

            screenOutput.AddExpression(scaleConverterScript);

            return autoBindingPropertyName;
        }

        /// <summary>
        /// Updates the unit converter data and get expression name.
        /// </summary>
        /// <param name="bindingContext">The binding context.</param>
        /// <param name="propertyInfoCollection">The property information collection.</param>
        /// <param name="sourceInfo">The source information.</param>
        /// <param name="screenOutput">The screen output.</param>
        /// <returns>System.String.</returns>
        private static string UpdateUnitConverterDataAndGetExpressionName(BindingGeneratorContext bindingContext, PropertyInfoCollection propertyInfoCollection, BindingPointItem sourceInfo, ScreenOutput screenOutput)
        {
            // These settings are read untyped and are not checked, so any missing one keeps its
            // out default.
            propertyInfoCollection.TryGetPropertyValue("UnitDisplay", out var unitDisplay);
            propertyInfoCollection.TryGetPropertyValue("DecimalPlaces", out var decimalPlaces);
            propertyInfoCollection.TryGetPropertyValue("Rounding", out var round);
            propertyInfoCollection.TryGetPropertyValue("Category", out var category);
            propertyInfoCollection.TryGetPropertyValue("FromUnit", out var fromUnitValue);
            propertyInfoCollection.TryGetPropertyValue("ToUnit", out var toUnitValue);

            // The raw category and unit values are mapped to enum names before the formula lookup.
            // For Temperature, a from unit of "F" yields from "(_value*1.8)+32" and to
            // "(_value-32)/1.8". Other categories use the factor ratio from the formula file, so
            // factors 1 and 1000 give "_value *0.001" and "_value *1000".
            var (from, to) = ConverterGenerationHelper.GetUnitConverterFromAndTo(ConverterGenerationHelper.GetCategoryEnumName(category), ConverterGenerationHelper.GetUnitEnumName(fromUnitValue), ConverterGenerationHelper.GetUnitEnumName(toUnitValue));

            var unitConverter = new Dictionary<string, object>
            {
                {"Round", round},
                {"UnitDisplay", unitDisplay},
                {"Unit", ConverterGenerationHelper.GetUnitEnumName(toUnitValue)},
                {"DecimalPlace", decimalPlaces},
                {"From", from},
                {"To", to},
                {"Mode", GetBindingMode(bindingContext.BindingMode)},
            };

            // The naming matches the scale builder: a fresh screenOutput name with the
            // "Expression" prefix, used as both Name and return value.
            var expressionName = screenOutput.GetNextExpressionName();
            var autoBindingPropertyName = "Expression" + expressionName;
            // As in the scale builder, the binding mode is also set on the caller's sourceInfo
            // before it is stored under Source.
            sourceInfo.Mode = GetBindingMode(bindingContext.BindingMode);
            var unitConverterScript = new Dictionary<string, object>
            {
                {"Type", "UnitConverter"},
                {"Source", sourceInfo},
                {"UnitConverter", unitConverter},
                {"Name", autoBindingPropertyName},
            };
            screenOutput.AddExpression(unitConverterScript);

            return autoBindingPropertyName;
        }

        /// <summary>
        /// Updates the range converter data and get expression name.
        /// </summary>
        /// <param name="propertyInfoCollection">The property information collection.</param>
        /// <param name="sourceInfo">The source information.</param>
        /// <param name="screenOutput">The screen output.</param>
        /// <returns>System.String.</returns>
        private static string UpdateRangeConverterDataAndGetExpressionName(PropertyInfoCollection propertyInfoCollection, BindingPointItem sourceInfo, ScreenOutput screenOutput)
        {
            // The count and both types default to 0 when missing, and a count of 0 or less adds no
            // conditions, although the expression is still registered.
            propertyInfoCollection.TryGetPropertyValue("Range", out int range);
            propertyInfoCollection.TryGetPropertyValue("FromType", out int fromType);
            propertyInfoCollection.TryGetPropertyValue("ToType", out int toType);

            // start conditions
            var condition = new List<object>();

            // One condition is built per index in ascending order, so the list order follows the
            // stored range indices.
            for (var r = 0; r < range; r++)
            {
                // general condition properties
                var fromDataPropertyName = ConverterGenerationHelper.GetRangePropertyName(r, "FromData", fromType, true);
                // From and to property names include the type's enum name, with ColorID and
                // ColorCode mapped to fixed names. The condition and else-flag lookups pass a null
                // type, so their names are built only from Range, the index and the direction.
                var toDataPropertyName = ConverterGenerationHelper.GetRangePropertyName(r, "ToData", toType, false);
                var conditionPropertyName = ConverterGenerationHelper.GetRangePropertyName(r, "RangeCondition", null, false);
                var isElsePropertyName = ConverterGenerationHelper.GetRangePropertyName(r, "IsElseCondition", null, false);

                // get the values from the range condition group
                propertyInfoCollection.TryGetPropertyValue(fromDataPropertyName, out var fromDataValue);
                propertyInfoCollection.TryGetPropertyValue(toDataPropertyName, out var toDataValue);
                propertyInfoCollection.TryGetPropertyValue(conditionPropertyName, out var rangeCondition);
                // A missing else flag reads as false, so that row is treated as a normal
                // condition.
                propertyInfoCollection.TryGetPropertyValue(isElsePropertyName, out bool isElseCondition);

                // conditional block
                if (!isElseCondition)
                {
                    // The condition tests Values[1]: for fromType 1, operator ">" and value 10 it
                    // is "Values[1]>10", and a stored "!=" is written as "~=". ResultValue is
                    // converted by the to-type name, so String values are quoted and DateTime
                    // values become epoch numbers.
                    var cond = new Dictionary<string, object>
                    {
                        {
                            "Condition", ConverterGenerationHelper.GetFromValue(
                                fromType,
                                fromDataValue,
                                ConverterGenerationHelper.GetRangeConditionEnumName(rangeCondition))
                        },
                        {
                            "ResultValue", ConverterGenerationHelper.GetToValue(
                                ConverterGenerationHelper.GetRangeToTypeEnumName(toType),
                                toDataValue)
                        },
                    };
                    condition.Add(cond);
                }
                else
                {
                    // Else rows use the literal "otherwise" and ignore the from value and the
                    // operator.
                    var cond = new Dictionary<string, object>
                    {
                        {"Condition", "otherwise"},
                        {
                            "ResultValue", ConverterGenerationHelper.GetToValue(
                                ConverterGenerationHelper.GetRangeToTypeEnumName(toType),
                                toDataValue)
                        },
                    };
                    condition.Add(cond);
                }
            }

            // final cond
            var expressionName = screenOutput.GetNextExpressionName();
            var expressionPropertyName = "Expression" + expressionName;

            // Unlike the other builders, this script holds sourceInfo as the only item of a Values
            // array instead of under Source, and it carries no Mode.
            var rangeConverterScript = new Dictionary<string, object>
            {
                { "Type", "Conditions" },
                { "Values", new[] { sourceInfo } },
                { "Conditions", condition },
                { "Name", expressionPropertyName },
            };

            screenOutput.AddExpression(rangeConverterScript);
            return expressionPropertyName;
        }

        /// <summary>
        /// Gets the binding mode.
        /// </summary>
        /// <param name="bindingValueBindingMode">The binding value binding mode.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="ArgumentOutOfRangeException">bindingValueBindingMode</exception>
        private static string GetBindingMode(BindingMode bindingValueBindingMode)
        {
            // Default maps to null, so the scale and unit scripts still get a Mode key, but with a
            // null value.
            switch (bindingValueBindingMode)
            {
                case BindingMode.Default:
                    return null;

                case BindingMode.OneWay:
                    return "OneWay";

                case BindingMode.TwoWay:
                    return "TwoWay";

                default:
                    // Any other BindingMode value throws, which stops the scale and unit builders
                    // before they register anything.
                    throw new ArgumentOutOfRangeException(nameof(bindingValueBindingMode), bindingValueBindingMode, null);
            }
        }
    }
}
