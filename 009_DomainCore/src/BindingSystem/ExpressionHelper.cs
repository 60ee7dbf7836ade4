/*
 * Turns binding expression text into wrapped syntax trees, and sorts expression text into binding
 * source infos made of an object type, an object name and a property name. TryParseExpression and
 * TryParseExpressionAsync reject "[]", parse the text, unwrap the root through GetValidScriptNode,
 * and then wrap every node through GetItemizedExpression. That method calls GetBindingSourceInfo
 * for plain member paths, checks "$Math" calls against the invocation table, and builds
 * array-indirect wrappers whose bracket contents are wrapped recursively. A parse only succeeds
 * when the wrapped tree prints back to the input text, ignoring spaces. Any other result gives an
 * error span that is shifted to fit the caller's text. Further string helpers normalize array
 * paths with a placeholder character for non-numeric indexes, put indexes back, match names
 * against placeholder patterns, and resolve metadata and property types; the only shared state is
 * static lookup tables and one lazily built list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Bellero.Shared.Helpers;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.Intellisense;
using Domain.Core.Intellisense.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     A helper class for retrieving information from binding expression, such as ScriptNode and
    ///     BindingSourceInfos
    /// </summary>
    [CoverageExclude]
    public static class ExpressionHelper
    {
        /// <summary>
        ///     Represents the name of the predefined object "OperationLog"
        /// </summary>
        private const string OperationLogName = "OperationLog";

        /// <summary>
        ///     Represents the name of the predefined object "AllAlarm"
        /// </summary>
        private const string AllAlarmsName = "AllAlarm";

        /// <summary>
        ///     Represents the name of the predefined object "SystemErrorGroup"
        /// </summary>
        private const string SystemErrorGroupName = "SystemErrorGroup";

        private const int TWO = 2;

        /// <summary>
        ///     Represents the indirect character for Array
        /// </summary>
        public const char ArrayIndirectChar = '\uffff';

        /// <summary>
        ///     Represents the indirect string for Array
        /// </summary>
        public static readonly string ArrayIndirectString = ArrayIndirectChar.ToString();

        /// <summary>
        ///     Represents the collection of all variables property names
        /// </summary>
        private static readonly HashSet<string> VariablePropertyNames =
            new HashSet<string> { "Value", "InitialValue", "Min", "Max", "Quality" };

        /// <summary>
        ///     Represents the mapping from reserved keywords to object type codes
        /// </summary>
        private static readonly Dictionary<string, ObjectType> KeywordObjectTypeMap =
            new Dictionary<string, ObjectType>
            {
                { BindingConstants.AlarmGroupKey, ObjectType.AlarmGroup },
                { BindingConstants.AlarmKey, ObjectType.Alarm },
                { BindingConstants.AllAlarmKey, ObjectType.AllAlarm },
                { BindingConstants.DataLoggingKey, ObjectType.LoggingRecord },
                { BindingConstants.GraphicObjectKey, ObjectType.GraphicObject },
                { BindingConstants.IngredientKey, ObjectType.Ingredient },
                { BindingConstants.LocalVariableKey, ObjectType.LocalVariable },
                { BindingConstants.OperationLogKey, ObjectType.OperationLog },
                { BindingConstants.RecipeControlKey, ObjectType.RecipeControl },
                { BindingConstants.ScreenKey, ObjectType.Screen },
                { BindingConstants.SystemErrorGroupKey, ObjectType.SystemErrorGroup },
                { BindingConstants.TargetKey, ObjectType.Target }
            };

        /// <summary>
        ///     Represents a collection of alarm types
        /// </summary>
        private static readonly IReadOnlyCollection<string> AlarmTypes =
            Enum.GetNames(typeof(AlarmType));

        /// <summary>
        ///     Represents a collection of invocation expressions (Math.XX) supported by add script.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, IInvocationExpression> InvocationExpressions =
            new Dictionary<string, IInvocationExpression>
            {
                { "$Math.abs", new InvocationExpression("Abs", "$Math.abs", 1) },
                { "$Math.acos", new InvocationExpression("Acos", "$Math.acos", 1) },
                { "$Math.asin", new InvocationExpression("Asin", "$Math.asin", 1) },
                { "$Math.atan", new InvocationExpression("Atan", "$Math.atan", 1) },
                { "$Math.atan2", new InvocationExpression("Atan2", "$Math.atan2", 2) },
                { "$Math.ceil", new InvocationExpression("Ceil", "$Math.ceil", 1) },
                { "$Math.cos", new InvocationExpression("Cos", "$Math.cos", 1) },
                { "$Math.exp", new InvocationExpression("Exp", "$Math.exp", 1) },
                { "$Math.floor", new InvocationExpression("Floor", "$Math.floor", 1) },
                {
                    "$Math.IEEEremainder", new InvocationExpression(
                        "IEEEremainder", "$Math.IEEEremainder", 2)
                },
                { "$Math.log", new InvocationExpression("Log", "$Math.log", 1) },
                { "$Math.max", new InvocationExpression("Max", "$Math.max", 2) },
                { "$Math.min", new InvocationExpression("Min", "$Math.min", 2) },
                { "$Math.pow", new InvocationExpression("Pow", "$Math.pow", 2) },
                { "$Math.rint", new InvocationExpression("Rint", "$Math.rint", 1) },
                { "$Math.round", new InvocationExpression("Round", "$Math.round", 1) },
                { "$Math.sin", new InvocationExpression("Sin", "$Math.sin", 1) },
                { "$Math.sqrt", new InvocationExpression("Sqrt", "$Math.sqrt", 1) },
                { "$Math.tan", new InvocationExpression("Tan", "$Math.tan", 1) },
                { "$Math.PI", new InvocationExpression("PI", "$Math.PI", 0) },
                { "$Math.random", new InvocationExpression("Random", "$Math.random", 0) },
                { "$Math.E", new InvocationExpression("E", "$Math.E", 0) }
            };

        /// <summary>
        ///     Gets the invocation expression based on the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="invocationExpression">The value of key.</param>
        /// <returns></returns>
        public static bool TryGetInvocationExpression(string key, out IInvocationExpression invocationExpression)
        {
            // A null key is rejected with an exception before the lookup, so a false result only
            // ever means the name is not in the table.
            if (key == null)
            {
                throw new ArgumentException(null, nameof(key));
            }

            // Keys are the full text as written in the expression, such as "$Math.pow", and are
            // matched with the dictionary's default case-sensitive string comparer, so "$Math.Pow"
            // is not found. GetInvocationExpressionNode turns a false result into an
            // InvalidInvocationNodeException.
            return InvocationExpressions.TryGetValue(key, out invocationExpression);
        }

        // The supplied expressionWrapper can be null for unmatched syntax.
        internal static bool TryParseExpression(
            string expression,
            BindingType bindingType,
            out ExpressionWrapperNode expressionWrapperNode,
            out ExpressionErrorSpan errorSpan)
        {
            // Both out values are assigned before any early return, so every false result leaves a
            // null node and, unless set later, the span (-1,-1), which means no position.
            expressionWrapperNode = null;

            errorSpan = new ExpressionErrorSpan(-1, -1);

            // This is declared outside the try block so that the catch can tell whether parsing
            // produced a result whose formatted length can be used to shift the error positions.
            SyntaxParseResult syntaxParseResult = null;

            // Empty text is refused here because GetScriptNodeByExpression would throw on it.
            if (string.IsNullOrEmpty(expression))
            {
                return false;
            }

            // This text check runs before parsing so an empty index gets its own span; for "x[]"
            // the span is (1,2) and parsing is skipped.
            if (IsArrayIndexMissing(expression, out errorSpan))
            {
                return false;
            }

            try
            {
                var scriptNode = GetScriptNodeByExpression(expression, out syntaxParseResult);

                // Wrapping can throw for unsupported operators, bad argument counts, unknown
                // "$Math" names and invalid tokens; ExpressionParseException is caught below and
                // any other type lands in the general catch.
                expressionWrapperNode = GetItemizedExpression(scriptNode, bindingType);

                // This is a round-trip check: the wrapped tree is printed back and compared
                // ordinally with the input after all spaces are removed from both, so "a + b" and
                // "a+b" count as equal. Any other difference is treated as an error.
                var expressionStr = expressionWrapperNode.ToExpressionString().Replace(" ", string.Empty);

                var originalExpression = expression.Replace(" ", string.Empty);

                if (expressionStr.Equals(originalExpression, StringComparison.Ordinal))
                {
                    return true;
                }

                // The error runs from where the parsed tree ends to the end of the input. The end
                // position computed here is not used, because the next step always replaces it
                // with the input length.
                var errorSpanPair = GetStartAndEndErrorPosition(
                    syntaxParseResult.FormattedTextLength,
                    expression.Length,
                    scriptNode.EndSpan,
                    expression.Length);

                errorSpan = new ExpressionErrorSpan(errorSpanPair.StartErrorIndex, expression.Length);
                return false;
            }
            catch (ExpressionParseException ex)
            {
                // The parser reports its error positions as the exception's start and end
                // positions.
                var startPosition = ex.StartErrorPosition;
                var endPosition = ex.EndErrorPosition;

                // A null parse result means the exception came before a result was produced, so
                // the positions are used as given; otherwise they are shifted by the length
                // difference between the formatted text and the input.
                errorSpan = syntaxParseResult == null
                    ? new ExpressionErrorSpan(startPosition, endPosition)
                    : GetStartAndEndErrorPosition(
                        syntaxParseResult.FormattedTextLength, expression.Length, startPosition, endPosition);

                expressionWrapperNode = null;
                return false;
            }
            catch (Exception)
            {
                // Any other exception gives false with the span still at (-1,-1), because nothing
                // assigns the span before the return inside the try block.
                expressionWrapperNode = null;
                return false;
            }
        }

        /// <summary>
        /// This returns a tuple because async methods cannot have out parameters. It parses in
        /// Reduced mode first and, on a mismatch, checks a second parse with the default parser.
        /// Unlike the synchronous version, it also returns the wrapped node when the round-trip
        /// check fails.
        /// </summary>
        internal static async Task<(bool, ExpressionWrapperNode, ExpressionErrorSpan)> TryParseExpressionAsync(
            string expression, BindingType bindingType)
        {
            ExpressionErrorSpan errorSpan = new ExpressionErrorSpan(-1, -1);

            SyntaxParseResult syntaxParseResult = null;

            if (string.IsNullOrEmpty(expression))
            {
                return (false, null, errorSpan);
            }

            if (IsArrayIndexMissing(expression, out errorSpan))
            {
                return (false, null, errorSpan);
            }

            try
            {
                // Reduced mode is passed explicitly here, while GetScriptNodeByExpressionAsync
                // defaults to default options.
                var (scriptNode, syntaxParseResultFromAsync) = await GetScriptNodeByExpressionWithResultAsync(
                    expression,
                    new SyntaxParseOptions(SyntaxParseMode.Reduced)).ConfigureAwait(false);

                syntaxParseResult = syntaxParseResultFromAsync;
                var expressionWrapperNode = GetItemizedExpression(scriptNode, bindingType);

                var expressionStr = expressionWrapperNode.ToExpressionString().Replace(" ", string.Empty);

                var originalExpression = expression.Replace(" ", string.Empty);

                if (expressionStr.Equals(originalExpression, StringComparison.Ordinal))
                {
                    return (true, expressionWrapperNode, errorSpan);
                }

                // When the reduced parse does not print back to the input, the text is parsed
                // again with the synchronous default parser. A match there counts as success.
                if (syntaxParseResult.IsReduced)
                {
                    var scriptNodeWithTypeConversion = GetScriptNodeByExpression(
                        expression,
                        out _);

                    var expressionStrWithTypeConversion = GetItemizedExpression(
                            scriptNodeWithTypeConversion, bindingType)
                        .ToExpressionString().Replace(" ", string.Empty);
                    if (expressionStrWithTypeConversion.Equals(originalExpression, StringComparison.Ordinal))
                    {
                        // On this success path, the wrapper from the reduced parse is returned,
                        // not the one from the second parse.
                        return (true, expressionWrapperNode, errorSpan);
                    }
                }

                var errorSpanPair = GetStartAndEndErrorPosition(
                    syntaxParseResult.FormattedTextLength,
                    expression.Length,
                    scriptNode.EndSpan,
                    expression.Length);

                errorSpan = new ExpressionErrorSpan(errorSpanPair.StartErrorIndex, expression.Length);
                // The mismatching wrapper is returned together with the span, so callers must
                // check the flag before using the node.
                return (false, expressionWrapperNode, errorSpan);
            }
            catch (ExpressionParseException ex)
            {
                var startPosition = ex.StartErrorPosition;
                var endPosition = ex.EndErrorPosition;

                errorSpan = syntaxParseResult == null
                    ? new ExpressionErrorSpan(startPosition, endPosition)
                    : GetStartAndEndErrorPosition(
                        syntaxParseResult.FormattedTextLength, expression.Length, startPosition, endPosition);

                // A parse exception gives no node, only the shifted span.
                return (false, null, errorSpan);
            }
            catch (Exception)
            {
                return (false, null, errorSpan);
            }
        }

        /// <summary>
        ///     the below function checks if "[]" is present atleast once in the expression.
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="errorSpan"></param>
        /// <returns></returns>
        private static bool IsArrayIndexMissing(string expression, out ExpressionErrorSpan errorSpan)
        {
            // The loop stops one character early so that i + 1 stays in range, and empty or
            // one-character text returns false without entering it. Only adjacent brackets are
            // caught, so "[ ]" with a space passes this check.
            for (int i = 0, exprLength = expression.Length - 1; i < exprLength; i++)
            {
                if (expression[i] == '[' && expression[i + 1] == ']')
                {
                    errorSpan = new ExpressionErrorSpan(i, i + 1);
                    return true;
                }
            }

            errorSpan = new ExpressionErrorSpan(-1, -1);
            return false;
        }

        // Here in case of escape sequence(As we will be parsing and replacing the expression everytime
        // in the binding tab, so the expression might contain the escape sequence).
        private static ExpressionErrorSpan GetStartAndEndErrorPosition(int syntaxParseResultTextLength,
            int expressionLength,
            int scriptNodeStartErrorPosition,
            int scriptNodeEndErrorPosition)
        {
            // The parser may report positions in a formatted copy of the text whose length differs
            // from the input, and this method maps those positions back by the length difference.
            int startPosition = scriptNodeStartErrorPosition;
            int endPosition = scriptNodeEndErrorPosition;

            // When the lengths are equal, the positions already fit the input.
            if (syntaxParseResultTextLength == expressionLength)
            {
                return new ExpressionErrorSpan(startPosition, endPosition);
            }

            // Here is an example: with a formatted length of 12 and an input length of 10, the
            // difference is 2, so a span of (5,11) becomes (3,9).
            var extraCharCount = syntaxParseResultTextLength - expressionLength;

            if (extraCharCount > 0)
            {
                // Extra characters so we need to decrement
                startPosition = startPosition - extraCharCount >= 0 ? startPosition - extraCharCount : 0;
                // Both ends are clamped at zero, so a start of 1 with a difference of 2 becomes 0
                // rather than -1.
                endPosition = endPosition - extraCharCount >= 0 ? endPosition - extraCharCount : 0;
            }
            else
            {
                // The difference is negative in this branch and is added as it is, with no
                // clamping.
                startPosition += extraCharCount;
                endPosition += extraCharCount;
            }

            return new ExpressionErrorSpan(startPosition, endPosition);
        }

        /// <summary>
        /// An empty start index turns every non-numeric index into an empty pair of brackets, so
        /// "a[x].c" becomes "a[].c" before it is classified. Unbalanced brackets make
        /// GetDefaultArrayPath return null, and GetBindingSourceInfo then throws.
        /// </summary>
        private static BindingSourceInfo GetIndirectVariableBindingSourceInfo(string defaultArrayPath, BindingType bindingType)
        {
            return GetBindingSourceInfo(GetDefaultArrayPath(defaultArrayPath, string.Empty), bindingType);
        }

        /// <summary>
        ///     Parses the expression and returns a scriptNode after checking for syntax errors
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="syntaxParseResult">The syntax parse result.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Argument Expression cannot be empty</exception>
        public static ScriptNode GetScriptNodeByExpression(string expression,
            out SyntaxParseResult syntaxParseResult)
        {
            // Null or empty text throws here, unlike TryParseExpression, which returns false for
            // it.
            if (string.IsNullOrEmpty(expression))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(expression));
            }

            // The single-line parser fills the parse result. GetValidScriptNode then either
            // unwraps the root or parses the text a second time.
            return GetValidScriptNode(
                ExpressionParser.CreateSingleLineParser().Parse(expression, out syntaxParseResult), expression);
        }

        public static async Task<ScriptNode> GetScriptNodeByExpressionAsync(
            string expression, SyntaxParseOptions syntaxParseOptions = default)
        {
            // Only the node is kept; the parse result is dropped.
            return (await GetScriptNodeByExpressionWithResultAsync(expression, syntaxParseOptions)
                .ConfigureAwait(false)).scriptNode;
        }

        public static async Task<ScriptNode> GetIndirectExpressionScriptNodeAsync(string bindingText)
        {
            // The text is checked before parsing and the parsed node's expression is checked
            // after, so null comes back when either check fails.
            if (BindingHelper.IsArrayIndirect(bindingText))
            {
                var scriptNode = await GetScriptNodeByExpressionAsync(
                        bindingText, new SyntaxParseOptions(SyntaxParseMode.Reduced))
                    .ConfigureAwait(false);

                return BindingHelper.IsArrayIndirect(scriptNode.Expression) ? scriptNode : null;
            }

            return null;
        }

        public static async Task<(ScriptNode scriptNode, SyntaxParseResult syntaxParseResult)>
            GetScriptNodeByExpressionWithResultAsync(string expression, SyntaxParseOptions syntaxParseOptions = default)
        {
            if (string.IsNullOrEmpty(expression))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(expression));
            }

            // The options reach this first parse only; the fallback inside GetValidScriptNodeAsync
            // parses again without them.
            var (scriptNode, syntaxParseResult) = await ExpressionParser.CreateSingleLineParser()
                .ParseWithResultAsync(expression, syntaxParseOptions).ConfigureAwait(false);

            return (await GetValidScriptNodeAsync(scriptNode, expression).ConfigureAwait(false), syntaxParseResult);
        }

        /// <summary>
        ///     Determines whether [is indirect binding] [the specified binding value].
        /// </summary>
        /// <param name="bindingValue">The binding value.</param>
        /// <returns>
        ///     <c>true</c> if [is indirect binding] [the specified binding value]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">bindingValue</exception>
        public static bool IsIndirectBinding(BindingValue bindingValue)
        {
            if (bindingValue == null)
            {
                throw new ArgumentNullException(nameof(bindingValue));
            }

            // LanguageTableText and Object bindings never count as indirect, whatever their text;
            // for other types the answer depends only on the binding text.
            return bindingValue.BindingType != BindingType.LanguageTableText &&
                   bindingValue.BindingType != BindingType.Object &&
                   BindingHelper.IsArrayIndirect(bindingValue.BindingText);
        }

        /// <summary>
        ///     validates the script node if it contains invalid arithmetic operator at root level or in children.
        /// </summary>
        /// <param name="scriptNode">The script node.</param>
        /// <param name="invalidOperator">The invalid operator.</param>
        /// <returns></returns>
        public static bool ValidateArithmeticOperator(ScriptNode scriptNode, out string invalidOperator)
        {
            // The out value is reset on entry and again by each recursive call, so a true result
            // always comes with an empty string.
            invalidOperator = string.Empty;

            // If root node has invalid operator
            if (scriptNode != null)
            {
                // Compound assignments and increment or decrement nodes are rejected. Because the
                // node itself is tested before its children, the outermost offending operator is
                // the one reported, and a null node passes.
                if (scriptNode is BinaryAssignmentOperatorExpression binaryExpr)
                {
                    invalidOperator = binaryExpr.Operator;
                    return false;
                }
                else if (scriptNode is IncrementDecrementExpressionNode incrDecrNode)
                {
                    invalidOperator = incrDecrNode.OperatorName.ToString();
                    return false;
                }
            }

            // If child node has invalid operator
            if (scriptNode?.Children != null)
            {
                foreach (var childNode in scriptNode.Children)
                {
                    // The children are searched depth first in order, and the first failure stops
                    // the search with that child's operator. A child that is not a ScriptNode
                    // becomes null and passes.
                    if (!ValidateArithmeticOperator(childNode as ScriptNode, out invalidOperator))
                    {
                        return false;
                    }
                }
            }

            // If no invalid operator, set as empty
            return true;
        }

        /// <summary>
        ///     Gets the binding information based on the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="bindingType">Type of the binding.</param>
        /// <returns>
        ///     A BindingInfo contains the expression information.
        /// </returns>
        /// <exception cref="ArgumentException">Argument Expression cannot be empty</exception>
        public static BindingSourceInfo GetBindingSourceInfo(string expression, BindingType bindingType)
        {
            if (string.IsNullOrEmpty(expression))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(expression));
            }

            // The text is trimmed so that leading or trailing spaces do not stop the ordinal
            // prefix checks below.
            expression = expression.Trim();

            // The keyword prefixes are tried in this fixed order and the first match wins, so
            // moving a check changes the result for any key that starts with another key.
            if (expression.StartsWith(BindingConstants.RecipeControlKey, StringComparison.Ordinal))
            {
                return GetObjectInfo(expression, BindingConstants.RecipeControlKey);
            }

            if (expression.StartsWith(BindingConstants.IngredientKey, StringComparison.Ordinal))
            {
                // The keyword is removed and only the rest of the text is split into an object
                // name and a property name.
                return GetIngredientObjectInfo(expression.Remove(0, BindingConstants.IngredientKey.Length));
            }

            if (expression.StartsWith(BindingConstants.AllAlarmKey, StringComparison.Ordinal))
            {
                // A fixed object name makes the whole text after the keyword the property name.
                return GetObjectInfo(expression, BindingConstants.AllAlarmKey, AllAlarmsName);
            }

            if (expression.StartsWith(BindingConstants.AlarmGroupKey, StringComparison.Ordinal))
            {
                return GetObjectInfo(expression, BindingConstants.AlarmGroupKey);
            }

            if (expression.StartsWith(BindingConstants.OperationLogKey, StringComparison.Ordinal))
            {
                return GetObjectInfo(expression, BindingConstants.OperationLogKey, OperationLogName);
            }

            // Bare "$OperationLog" text passes the key itself, which is then stripped to an empty
            // remainder. The result is object "OperationLog" with an empty property name.
            if (expression.Equals("$OperationLog", StringComparison.Ordinal))
            {
                return GetObjectInfo(BindingConstants.OperationLogKey, BindingConstants.OperationLogKey, OperationLogName);
            }

            if (expression.StartsWith(BindingConstants.AlarmKey, StringComparison.Ordinal))
            {
                // The alarm keyword is removed before the rest is split, because
                // GetAlarmRecordObjectInfo works on the bare path.
                return GetAlarmRecordObjectInfo(expression.Remove(0, BindingConstants.AlarmKey.Length));
            }

            if (expression.StartsWith(BindingConstants.SystemErrorGroupKey, StringComparison.Ordinal))
            {
                return GetObjectInfo(expression, BindingConstants.SystemErrorGroupKey, SystemErrorGroupName);
            }

            // This works like the bare operation-log case: the key is stripped to nothing, giving
            // object "SystemErrorGroup" and an empty property name.
            if (expression.Equals("$SystemErrorGroup", StringComparison.Ordinal))
            {
                return GetObjectInfo(
                    BindingConstants.SystemErrorGroupKey, BindingConstants.SystemErrorGroupKey, SystemErrorGroupName);
            }

            if (expression.StartsWith(BindingConstants.TargetKey, StringComparison.Ordinal))
            {
                return GetObjectInfo(expression, BindingConstants.TargetKey);
            }

            if (expression.StartsWith(BindingConstants.GraphicObjectKey, StringComparison.Ordinal))
            {
                return GetObjectInfo(expression, BindingConstants.GraphicObjectKey);
            }

            if (expression.StartsWith(BindingConstants.DeviceKey, StringComparison.Ordinal))
            {
                // The device keyword maps to the Equipment type, and the first two path parts form
                // the object name.
                return GetEquipmentObjectInfo(expression.Remove(0, BindingConstants.DeviceKey.Length));
            }

            if (expression.StartsWith(BindingConstants.ScreenKey, StringComparison.Ordinal))
            {
                return GetObjectInfo(expression, BindingConstants.ScreenKey);
            }

            // Language text is checked only after every keyword prefix, so keyword text still
            // resolves by its keyword under a LanguageTableText binding. Otherwise the result may
            // be null.
            if (bindingType == BindingType.LanguageTableText)
            {
                return GetLanguageObjectInfo(expression);
            }

            if (expression.StartsWith(BindingConstants.DataLoggingKey, StringComparison.Ordinal))
            {
                return GetObjectInfo(expression, BindingConstants.DataLoggingKey);
            }

            if (bindingType == BindingType.Equipment)
            {
                // With singleLevelProperty false, the split happens at the first dot, so
                // "Dev.Prop.Sub" gives object "Dev" and property "Prop.Sub".
                return GetObjectInfoFromExpressionWithNoKeyword(expression, ObjectType.Equipment, false, null);
            }

            if (bindingType == BindingType.ScanRate)
            {
                return GetObjectInfoFromExpressionWithNoKeyword(expression, ObjectType.ScanRate, false, null);
            }

            if (bindingType == BindingType.Variable)
            {
                // Variable bindings stop here, so the local-variable checks below are never
                // reached for them, and text starting with '$' gives null.
                return GetVariableObjectInfo(expression);
            }

            // Local-variable bindings without a keyword are read as local variables with a
            // single-level property; with the keyword they are read by the check below.
            if (bindingType == BindingType.LocalVariable && !expression.StartsWith(BindingConstants.LocalVariableKey, StringComparison.Ordinal))
            {
                return GetObjectInfoFromExpressionWithNoKeyword(expression, ObjectType.LocalVariable, true, null);
            }

            // This check is not limited to local-variable bindings, so keyword text under any
            // binding type not handled above ends up here.
            if (expression.StartsWith(BindingConstants.LocalVariableKey, StringComparison.Ordinal))
            {
                return GetObjectInfo(expression, BindingConstants.LocalVariableKey, singleLevelProperty: true);
            }

            // In the fallback, text without a leading '$' is read as a variable and any other '$'
            // text gives null.
            return GetVariableObjectInfo(expression);
        }

        internal static string GetBindingPrefix(ObjectType objectType)
        {
            // This maps an object type back to the keyword prefix that GetBindingSourceInfo
            // recognizes; screen categories share the screen key and equipment uses the device
            // key. Types without a keyword, such as Variable or ScanRate, give an empty string.
            return objectType switch
            {
                ObjectType.Target => BindingConstants.TargetKey,
                ObjectType.Screen or ObjectType.ScreenCategory => BindingConstants.ScreenKey,
                ObjectType.Ingredient => BindingConstants.IngredientKey,
                ObjectType.RecipeControl => BindingConstants.RecipeControlKey,
                ObjectType.AllAlarm => BindingConstants.AllAlarmKey,
                ObjectType.AlarmGroup => BindingConstants.AlarmGroupKey,
                ObjectType.Alarm => BindingConstants.AlarmKey,
                ObjectType.OperationLog => BindingConstants.OperationLogKey,
                ObjectType.SystemErrorGroup => BindingConstants.SystemErrorGroupKey,
                ObjectType.LoggingRecord => BindingConstants.DataLoggingKey,
                ObjectType.LocalVariable => BindingConstants.LocalVariableKey,
                ObjectType.GraphicObject => BindingConstants.GraphicObjectKey,
                ObjectType.Equipment => BindingConstants.DeviceKey,
                _ => string.Empty
            };
        }

        /// <summary>
        ///     Gets the object information of a language based on the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">expression</exception>
        public static BindingSourceInfo GetLanguageObjectInfo(string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // Only the part before the first ':' is read, so "12:Caption" is looked up as "12" and
            // text without a colon is used whole.
            var indexOfColon = expression.IndexOf(':');
            var langExpression = indexOfColon < 0 ? expression : expression[..indexOfColon];
            // The helper must give a value above zero, so "0" or text it reads as 0 returns null.
            // Only a language result is flagged here as a primary source.
            if (langExpression.TryParseToUInt16OrDefault() > 0)
            {
                return new BindingSourceInfo { ObjectType = ObjectType.LanguageText, ObjectFullName = langExpression, IsPrimarySource = true };
            }

            return null;
        }

        /// <summary>
        ///     Gets the alarm group objects information based on the expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">expression</exception>
        public static IList<BindingSourceInfo> GetAlarmGroupObjectsInfo(string expression)
        {
            // Each piece must split into exactly two names whose first part is the literal
            // "$AlarmGroup" or "$SystemErrorGroup"; anything else gives null.
            BindingSourceInfo ToAlarmGroupObjectInfo(string text)
            {
                var textSplit = text.SplitObjectNames();

                if (textSplit.Length != 2)
                {
                    return null;
                }

                ObjectType objectType;
                switch (textSplit[0])
                {
                    case "$AlarmGroup":
                        objectType = ObjectType.AlarmGroup;
                        break;
                    case "$SystemErrorGroup":
                        objectType = ObjectType.SystemErrorGroup;
                        break;
                    default:
                        return null;
                }

                return new BindingSourceInfo { ObjectType = objectType, ObjectFullName = textSplit[1] };
            }

            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // Empty text gives an empty result instead of going through the substring enumeration.
            if (expression == string.Empty)
            {
                return Array.Empty<BindingSourceInfo>();
            }

            List<BindingSourceInfo> listOfInfo = new List<BindingSourceInfo>();

            foreach (var info in expression.EnumerateSubstring().Select(ToAlarmGroupObjectInfo))
            {
                if (info == null)
                {
                    // The result is all-or-nothing: one invalid piece discards every piece already
                    // collected and returns an empty array.
                    return Array.Empty<BindingSourceInfo>();
                }

                listOfInfo.Add(info);
            }

            return listOfInfo;
        }

        /// <summary>
        ///     Gets the variable information.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns></returns>
        private static BindingSourceInfo GetVariableObjectInfo(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return null;
            }

            // Text without a leading '$' is a variable, and its property is taken after the last
            // dot, subject to the known variable property names.
            if (expression[0] != '$')
            {
                return GetObjectInfo(expression, null, singleLevelProperty: true);
            }

            // Something else starting with '$'
            return null;
        }

        /// <summary>
        ///     Gets the object information.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="singleLevelProperty">if set to <c>true</c> [single level property].</param>
        /// <returns></returns>
        private static BindingSourceInfo GetObjectInfo(
            string expression, string prefix, string objectName = null, bool singleLevelProperty = false)
        {
            ObjectType objectType;
            if (prefix != null)
            {
                // The dictionary indexer throws for an unknown prefix. Every caller in this class
                // passes a key present in the map, or null for variables.
                objectType = KeywordObjectTypeMap[prefix];
                // The range slice removes exactly the prefix length, so the rest starts at the
                // first character after the keyword.
                expression = expression[prefix.Length..];
            }
            else
            {
                objectType = ObjectType.Variable;
            }

            return GetObjectInfoFromExpressionWithNoKeyword(
                expression, objectType, singleLevelProperty, objectName);
        }

        private static BindingSourceInfo GetObjectInfoFromExpressionWithNoKeyword(
            string expression,
            ObjectType objectType,
            bool singleLevelProperty,
            string objectName)
        {
            string propertyName = null;
            // A known object name means the whole remaining text is the property, as for the
            // all-alarm, operation-log and system-error-group objects.
            if (objectName == null)
            {
                // A single-level property splits at the last dot, for example "Tank.Level.Value"
                // gives "Tank.Level" and "Value"; otherwise it splits at the first dot.
                var lastDotIndex = singleLevelProperty ? expression.LastIndexOf('.') : expression.IndexOf('.');
                switch (lastDotIndex)
                {
                    case -1:
                        objectName = expression;
                        break;
                    default:
                        propertyName = expression[(lastDotIndex + 1)..];
                        // A leading dot, as in ".Value", leaves the object name null and makes
                        // "Value" the property.
                        objectName = lastDotIndex == 0 ? null : expression[..lastDotIndex];
                        // Variables only split off names in VariablePropertyNames, compared
                        // case-sensitively. "Tank.Level" therefore stays one object named
                        // "Tank.Level" with no property, as does "a." with its empty property.
                        if (objectType is ObjectType.Variable && !VariablePropertyNames.Contains(propertyName))
                        {
                            propertyName = null;
                            objectName = expression;
                        }

                        break;
                }
            }
            else
            {
                propertyName = expression;
            }

            return new BindingSourceInfo
            {
                ObjectType = objectType,
                ObjectFullName = objectName,
                PropertyFullName = propertyName
            };
        }

        private static BindingSourceInfo GetAlarmRecordObjectInfo(string expression)
        {
            string bindingObjectName;
            string bindingPropertyName;

            var splitPropertyNames = expression.SplitPropertyNames();
            // The property only splits off when there are more than three parts, the last is
            // "Message" and the one before it is an AlarmType name. Any other path stays whole as
            // the object name.
            if (splitPropertyNames.Length > 3 && splitPropertyNames[^1] == "Message" &&
                    AlarmTypes.Contains(splitPropertyNames[^2]))
            {
                bindingPropertyName = splitPropertyNames[^1];
                // The object name is rebuilt from the parts before the final "Message".
                bindingObjectName = splitPropertyNames.CombinePropertyNames(0, splitPropertyNames.Length - 1);
            }
            else
            {
                bindingPropertyName = null;
                bindingObjectName = expression;
            }

            return new BindingSourceInfo
            {
                ObjectType = ObjectType.Alarm,
                ObjectFullName = bindingObjectName,
                PropertyFullName = bindingPropertyName
            };
        }

        private static BindingSourceInfo GetIngredientObjectInfo(string expression)
        {
            string bindingPropertyName = null;
            string bindingObjectName;
            // Paths of more than three parts split at the last dot, so "a.b.c.d" gives object
            // "a.b.c" and property "d". Shorter paths stay whole as the object name.
            if (expression.SplitPropertyNames().Length > 3)
            {
                var lastDotIndex = expression.LastIndexOf('.');
                bindingObjectName = expression[..lastDotIndex];
                bindingPropertyName = expression[(lastDotIndex + 1)..];
            }
            else
            {
                bindingObjectName = expression;
            }

            return new BindingSourceInfo
            {
                ObjectType = ObjectType.Ingredient,
                ObjectFullName = bindingObjectName,
                PropertyFullName = bindingPropertyName
            };
        }

        private static BindingSourceInfo GetEquipmentObjectInfo(string expression)
        {
            string bindingPropertyName = null;
            string bindingObjectName;
            var splitPropertyNames = expression.SplitPropertyNames();
            // With more than two parts, the first two form the object name. For example, if they
            // combine to "Dev.Port", then "Dev.Port.Speed.Max" gives property "Speed.Max".
            if (splitPropertyNames.Length > 2)
            {
                bindingObjectName = PropertyObjectExtensions.CombineObjectNames(new[] { splitPropertyNames[0], splitPropertyNames[1] });
                // The property is cut from the raw text just past the combined name, which assumes
                // that name is a prefix of the text followed by a one-character separator.
                bindingPropertyName = expression[(bindingObjectName.Length + 1)..];
            }
            else
            {
                bindingObjectName = expression;
            }

            return new BindingSourceInfo
            {
                ObjectType = ObjectType.Equipment,
                ObjectFullName = bindingObjectName,
                PropertyFullName = bindingPropertyName
            };
        }

        internal static ExpressionWrapperNode GetItemizedExpression(
            ScriptNode scriptNode, BindingType bindingType)
        {
            // The whole subtree is checked for assignment and increment operators before anything
            // is wrapped. Because this method recurses, each nested call checks its own subtree
            // again.
            if (!ValidateArithmeticOperator(scriptNode, out var invalidOperator))
            {
                throw new OperatorNotSupportedException(
                    scriptNode.StartSpan, scriptNode.EndSpan, invalidOperator);
            }

            ExpressionWrapperNode expressionWrapperNode;
            // The first matching case wins; member access, identifiers and element access become
            // binding sources, while other non-terminals are wrapped with recursively itemized
            // children.
            switch (scriptNode)
            {
                case SimpleMemberAccessExpressionNode simpleMemberAccessNode:
                    expressionWrapperNode = GetSimpleMemberExpressionNode(
                        scriptNode, bindingType, simpleMemberAccessNode);
                    break;
                case IdentifierNameNode identifierNameNode:
                    {
                        // Named constants stay plain terminals, and any other identifier becomes a
                        // binding source.
                        if (!identifierNameNode.IdentifierType.Equals(ObjectTypeHelper.ObjectType.NamedConstant))
                        {
                            // An identifier that prints as empty text cannot name a source, so it
                            // is reported as an invalid token covering the node's span.
                            if (string.IsNullOrEmpty(identifierNameNode.ToExpressionString()))
                            {
                                throw new ExpressionParseException(
                                    scriptNode.StartSpan, scriptNode.EndSpan, "Invalid Expression Token");
                            }

                            // The binding source info can be null, for example for '$' text under
                            // a Variable binding; it is still wrapped as it is.
                            var bindingSourceInfo = GetBindingSourceInfo(identifierNameNode.ToExpressionString(), bindingType);
                            expressionWrapperNode = new BindSourceWrapperNode(identifierNameNode, bindingSourceInfo);
                        }
                        else
                        {
                            expressionWrapperNode = new TerminalWrapperNode(scriptNode);
                        }

                        break;
                    }
                case TerminalNode:
                    expressionWrapperNode = new TerminalWrapperNode(scriptNode);
                    break;
                case InvocationExpressionNode:
                    expressionWrapperNode = GetInvocationExpressionNode(scriptNode, bindingType);
                    break;
                case ElementAccessExpressionNode elementAccessExpressionNode:
                    expressionWrapperNode = GetElementAccessExpressionNode(
                        scriptNode, bindingType, elementAccessExpressionNode);
                    break;
                // A bracket list on its own is invalid here; bracket lists are only handled inside
                // element access and array-indirect paths.
                case BracketedArgumentListNode:
                    throw new ExpressionParseException(
                        scriptNode.StartSpan, scriptNode.EndSpan, "Invalid Expression Token");
                default:
                    {
                        // Operator, parenthesis, cast and sign nodes get their specific wrappers;
                        // the children are itemized in order and added to them.
                        expressionWrapperNode = GetNonTerminalWrapperNode(scriptNode);
                        if (scriptNode.Children != null && scriptNode.Children.Any())
                        {
                            foreach (var childScriptNode in scriptNode.Children)
                            {
                                expressionWrapperNode.AddChild(GetItemizedExpression(
                                    childScriptNode as ScriptNode, bindingType));
                            }
                        }

                        break;
                    }
            }

            return expressionWrapperNode;
        }

        private static ExpressionWrapperNode GetElementAccessExpressionNode(
            ScriptNode scriptNode,
            BindingType bindingType,
            ElementAccessExpressionNode elementAccessExpressionNode)
        {
            ExpressionWrapperNode expressionWrapperNode;
            // Indirect element access gets per-bracket children. Any other form, such as "arr[3]",
            // becomes one binding source for the whole printed text.
            if (BindingHelper.IsArrayIndirect(elementAccessExpressionNode.Expression))
            {
                expressionWrapperNode = GetVarIndirectExpression(
                    elementAccessExpressionNode, bindingType);
            }
            else
            {
                var bindingSourceInfo = GetBindingSourceInfo(
                    elementAccessExpressionNode.ToExpressionString(), bindingType);
                expressionWrapperNode = new BindSourceWrapperNode(
                    elementAccessExpressionNode, bindingSourceInfo);
            }

            // A null result from the indirect path is reported as an invalid token over the whole
            // node.
            if (expressionWrapperNode == null)
            {
                throw new ExpressionParseException(
                    scriptNode.StartSpan, scriptNode.EndSpan, "Invalid Expression Token");
            }

            return expressionWrapperNode;
        }

        private static ExpressionWrapperNode GetSimpleMemberExpressionNode(
            ScriptNode scriptNode,
            BindingType bindingType,
            SimpleMemberAccessExpressionNode simpleMemberAccessNode)
        {
            ExpressionWrapperNode expressionWrapperNode;
            // A chain of plain identifiers, optionally with direct indexing, such as
            // "Tank.Level.Value" or "a[1].b", is one binding source. Anything else has to be
            // array-indirect.
            if (IsIdentifierNodeThroughout(simpleMemberAccessNode))
            {
                var bindingSourceInfo = GetBindingSourceInfo(simpleMemberAccessNode.ToExpressionString(), bindingType);
                expressionWrapperNode = new BindSourceWrapperNode(
                    simpleMemberAccessNode, bindingSourceInfo);
            }
            else
            {
                expressionWrapperNode = GetVarIndirectExpression(
                    simpleMemberAccessNode, bindingType);
            }

            // A member access that is neither a plain chain nor array-indirect gives null and is
            // rejected here as an invalid token.
            if (expressionWrapperNode == null)
            {
                throw new ExpressionParseException(
                    scriptNode.StartSpan, scriptNode.EndSpan, "Invalid Expression Token");
            }

            return expressionWrapperNode;
        }

        private static ExpressionWrapperNode GetInvocationExpressionNode(
            ScriptNode scriptNode, BindingType bindingType)
        {
            // The first child is the called name and the second must be the argument list; other
            // shapes are rejected below.
            var invocationExpressionChildNode = scriptNode.Children[0] as ScriptNode;
            InvocationExpressionWrapperNode expressionWrapperNode = new InvocationExpressionWrapperNode(
                scriptNode, invocationExpressionChildNode);
            if (scriptNode.Children[1] is ArgumentListNode argumentListNode &&
                    invocationExpressionChildNode != null)
            {
                // Only names in the "$Math" table may be called. An unknown name throws with the
                // span of the name alone, not of the whole call.
                if (TryGetInvocationExpression(invocationExpressionChildNode.Expression, out var invocationExpression))
                {
                    // The argument count must equal the table's parameter count. For example,
                    // "$Math.pow(2)" passes 1 where 2 is expected and throws.
                    if (argumentListNode.Children.Count != invocationExpression.ParameterCount)
                    {
                        throw new ParameterCountMismatchException(
                            scriptNode.StartSpan, scriptNode.EndSpan,
                            invocationExpressionChildNode.Expression, invocationExpression.ParameterCount,
                            argumentListNode.Children.Count);
                    }
                }
                else
                {
                    throw new InvalidInvocationNodeException(
                        invocationExpressionChildNode.StartSpan, invocationExpressionChildNode.EndSpan,
                        invocationExpressionChildNode.Expression);
                }

                // Each argument's first child is itemized with the same binding type and added in
                // argument order.
                argumentListNode.Children.ForEach(item =>
                {
                    expressionWrapperNode.Children.Add(
                        GetItemizedExpression(item.Children[0].As<ScriptNode>(), bindingType));
                });
            }
            else
            {
                throw new ExpressionParseException(scriptNode.StartSpan, scriptNode.EndSpan,
                    "Invalid Expression Token");
            }

            return expressionWrapperNode;
        }

        /// <summary>
        ///     Handling for indirect array variable.
        /// </summary>
        /// <param name="simpleMemberAccessNode"></param>
        /// <param name="bindingType"></param>
        /// <returns></returns>
        private static BindSourceWrapperNode GetVarIndirectExpression(
            ScriptNode simpleMemberAccessNode, BindingType bindingType)
        {
            // Only array-indirect text gets this treatment; anything else returns null, which the
            // callers turn into an invalid-token error.
            if (!BindingHelper.IsArrayIndirect(simpleMemberAccessNode.Expression))
            {
                return null;
            }

            // The path is taken from the node's printed text, with non-numeric indexes blanked by
            // GetIndirectVariableBindingSourceInfo, and is used as the binding source for the
            // whole indirect expression.
            var bindingSourceInfo = GetIndirectVariableBindingSourceInfo(
                Common.Utils.ReplaceAtTheRate(simpleMemberAccessNode.ToExpressionString()), bindingType);
            var bindSourceWrapperNode = new ArrayIndirectWrapperNode(
                simpleMemberAccessNode, bindingSourceInfo);
            // The children are filled by walking the access chain from its right end toward its
            // base.
            UpdateArrayIndirectChildren(ref bindSourceWrapperNode, simpleMemberAccessNode, bindingType);
            return bindSourceWrapperNode;
        }

        private static IEnumerable<BracketedArgumentListNode> GetArgumentsForArrayIndirect(
            ElementAccessExpressionNode elementAccessNode)
        {
            // This walks down the left side of nested element access and yields each level's
            // bracket list. For "a[i][j]" it yields "[j]" first and then "[i]", which is why the
            // caller reverses the sequence. It is lazy, so it runs only when enumerated.
            while (true)
            {
                if (elementAccessNode.Children[1] is BracketedArgumentListNode bracketedArgumentListNode)
                {
                    yield return bracketedArgumentListNode;
                }

                if (elementAccessNode.Children[0] is not ElementAccessExpressionNode elementAccessExpressionNode)
                {
                    break;
                }

                elementAccessNode = elementAccessExpressionNode;
            }
        }

        /// <summary>
        ///     Gets the non terminal item it type based on the specified script node to item type based on SubNodeType and
        ///     sub GetParentLabel.
        /// </summary>
        /// <param name="scriptNode">The script node.</param>
        /// <returns></returns>
        private static ExpressionWrapperNode GetNonTerminalWrapperNode(ScriptNode scriptNode)
        {
            ExpressionWrapperNode expressionWrapper;
            // Only the wrapper kind is chosen here; GetItemizedExpression adds the children.
            switch (scriptNode)
            {
                case BinaryOperatorExpression:
                    expressionWrapper = new BinaryOperatorNonTerminalWrapperNode(scriptNode);
                    break;
                case ParenthesizedExpressionNode:
                    expressionWrapper = new ParenthesizedNonTerminalWrapperNode(scriptNode);
                    break;
                case UnaryOperatorExpression:
                    expressionWrapper = new UnaryOperatorNonTerminalWrapperNode(scriptNode);
                    break;
                case CastExpressionNode:
                    expressionWrapper = new CastExpressionWrapperNode(scriptNode);
                    break;
                case UnaryMinusExpressionNode:
                    expressionWrapper = new UnaryMinusNonTerminalWrapperNode(scriptNode);
                    break;
                case UnaryPlusExpressionNode:
                    expressionWrapper = new UnaryPlusNonTerminalWrapperNode(scriptNode);
                    break;
                default:
                    expressionWrapper = new NonTerminalWrapperNode(scriptNode);
                    break;
            }

            return expressionWrapper;
        }

        private static void SquareBracketMatchCount(
            ref int squareBracketMatchCount,
            StringBuilder arrayString,
            char item,
            out bool ignoreSpace)
        {
            // Only an outermost '[' is copied to the output, while nested brackets just raise the
            // depth and their contents are dropped.
            if (squareBracketMatchCount == 0)
            {
                arrayString.Append(item);
            }

            squareBracketMatchCount++;
            // Once turned on, ignoreSpace is never turned off within one GetDefaultArrayPath call,
            // so spaces after the first '[' are dropped everywhere, even outside brackets.
            ignoreSpace = true;
        }

        private static void AppendItem(
            bool ignoreSpace, char item, int squareBracketMatchCount, StringBuilder arrayString,
            StringBuilder indexString)
        {
            if (ignoreSpace && item == ' ')
            {
                return;
            }

            // Characters at depth 0 go to the output and those at depth 1 collect into the current
            // index. Deeper characters are dropped, so "a[b[2]]" comes out as "a[" plus the start
            // index plus "]".
            switch (squareBracketMatchCount)
            {
                case 0:
                    arrayString.Append(item);
                    return;
                case 1:
                    indexString.Append(item);
                    return;
            }
        }

        internal static string GetDefaultArrayPathOrSame(string propValue, string startIndex)
        {
            // This falls back to the original text when GetDefaultArrayPath returns null for
            // unbalanced brackets or parentheses.
            return GetDefaultArrayPath(propValue, startIndex) ?? propValue;
        }

        internal static string GetDefaultArrayPath(string propValue, string startIndex)
        {
            if (propValue == null)
            {
                throw new ArgumentNullException(nameof(propValue));
            }

            // This rewrites each top-level index: an integer stays an integer, a decimal number is
            // kept as written, and anything else becomes startIndex. For example, "v[ 2 , x ].p"
            // with start "0" becomes "v[2,0].p".
            StringBuilder arrayString = new StringBuilder(propValue.Length);
            var squareBracketMatchCount = 0;
            var parenthesesMatchCount = 0;
            StringBuilder indexString = new StringBuilder();
            var ignoreSpace = false;
            foreach (var item in propValue)
            {
                switch (item)
                {
                    case '[':
                        {
                            // The depth is passed by reference so that the helper can raise it.
                            SquareBracketMatchCount(
                                ref squareBracketMatchCount, arrayString, item, out ignoreSpace);
                            break;
                        }
                    case ']':
                        // A ']' with no open bracket means the text is unbalanced, so null is
                        // returned immediately.
                        if (squareBracketMatchCount <= 0)
                        {
                            return null;
                        }

                        squareBracketMatchCount--;
                        // Only closing the outermost bracket ends an index; inner closings just
                        // lower the depth.
                        if (squareBracketMatchCount == 0)
                        {
                            GetIndex(arrayString, indexString, startIndex, item);
                        }

                        break;
                    case ',':
                        // Commas split indexes only at the top bracket level and outside
                        // parentheses. Commas themselves are not copied anywhere else, so "f(1,2)"
                        // inside brackets collects as "f12" and becomes startIndex.
                        if (squareBracketMatchCount == 1 && parenthesesMatchCount == 0)
                        {
                            GetIndex(arrayString, indexString, startIndex, item);
                        }

                        break;
                    case '(':
                        // Parentheses are counted but never copied, so "(a)[1]" comes out as
                        // "a[1]".
                        parenthesesMatchCount++;
                        break;
                    case ')':
                        if (parenthesesMatchCount <= 0)
                        {
                            return null;
                        }

                        parenthesesMatchCount--;
                        break;
                    case '*':
                    case '+':
                    default:
                        {
                            AppendItem(
                                ignoreSpace, item, squareBracketMatchCount, arrayString, indexString);
                            break;
                        }
                }
            }

            // An unclosed bracket or parenthesis at the end also gives null.
            if (squareBracketMatchCount != 0 || parenthesesMatchCount != 0)
            {
                return null;
            }

            return arrayString.ToString();
        }

        internal static string ReplaceDimension(string input, string dimension)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Text without '[' is returned as it is, and the text before the first bracket is
            // copied in one append.
            var firstIdx = input.IndexOf('[');
            if (firstIdx < 0)
            {
                return input;
            }

            if (dimension == null)
            {
                // A null dimension empties every index, so "a[1]" becomes "a[]".
                dimension = string.Empty;
            }

            // The cached builder is handed back by GetStringAndRelease at the end, so each acquire
            // is paired with that release on this path.
            var sb = StringBuilderCache.Acquire(input.Length);
            var inSquareBracketMatch = false;
            if (firstIdx > 0)
            {
                sb.Append(input, 0, firstIdx);
            }

            for (int i = firstIdx; i < input.Length; i++)
            {
                var c = input[i];
                switch (c)
                {
                    // Every '[' writes the dimension and hides the characters that follow until
                    // the next ']', so "a[1].b[x,y]" with "0" becomes "a[0].b[0]". After an inner
                    // ']', the rest of an outer bracket is copied again.
                    case '[':
                        inSquareBracketMatch = true;
                        sb.Append('[');
                        sb.Append(dimension);
                        break;
                    case ']':
                        inSquareBracketMatch = false;
                        sb.Append(']');
                        break;
                    default:
                        {
                            if (!inSquareBracketMatch)
                            {
                                sb.Append(c);
                            }

                            break;
                        }
                }
            }

            return StringBuilderCache.GetStringAndRelease(sb);
        }

        private static void GetIndex(
            StringBuilder arrayString, StringBuilder indexString, string startIndex, char charToBeAppended,
            bool replaceIndexWithStartIndex = false)
        {
            // An index that converts to int is written as that int's text, and one that only
            // converts to double is copied as written, so "1.5" stays "1.5". Any other text, such
            // as "i", becomes the start index.
            if (indexString.TryConvert(out int index))
            {
                if (replaceIndexWithStartIndex)
                {
                    arrayString.Append(startIndex);
                }
                else
                {
                    arrayString.Append(index);
                }
            }
            else if (indexString.TryConvert(out double _))
            {
                if (replaceIndexWithStartIndex)
                {
                    arrayString.Append(startIndex);
                }
                else
                {
                    arrayString.Append(indexString);
                }
            }
            else
            {
                // For non-numeric values within the brackets
                arrayString.Append(startIndex);
            }

            // The closing ']' or ',' is written after the index, and the buffer is cleared so that
            // the next index starts empty.
            arrayString.Append(charToBeAppended);
            indexString.Clear();
        }

        internal static string GetArrayPathWithRestoredIndex(string objectNameWithDefaultIndex, List<int> indexList)
        {
            // This puts saved indexes back into a default path: each top-level index equal to 0
            // takes the next value from indexList in order, and -1 leaves it empty. For example,
            // "v[0][0].p" with [5,-1] becomes "v[5][].p".
            StringBuilder arrayString = new StringBuilder();
            // The stack only tracks bracket depth; its characters are never read.
            Stack<char> squareBracketCount = new Stack<char>();

            StringBuilder indexString = new StringBuilder();
            int indexCounter = 0;

            foreach (var item in objectNameWithDefaultIndex)
            {
                switch (item)
                {
                    case '[':
                        if (squareBracketCount.Count == 0)
                        {
                            arrayString.Append(item);
                        }

                        squareBracketCount.Push(item);
                        break;
                    case ']':
                        // A ']' with no open bracket gives null immediately.
                        if (!squareBracketCount.Any())
                        {
                            return null;
                        }

                        squareBracketCount.Pop();

                        if (squareBracketCount.Count == 0)
                        {
                            RestoreIndex(arrayString, indexString, indexList, ref indexCounter, item);
                        }

                        break;
                    case ',':
                        // Only commas at the first bracket level separate indexes; deeper commas
                        // are dropped along with the rest of the nested text.
                        if (squareBracketCount.Count == 1)
                        {
                            RestoreIndex(arrayString, indexString, indexList, ref indexCounter, item);
                        }

                        break;
                    default:
                        {
                            if (squareBracketCount.Count == 0)
                            {
                                arrayString.Append(item);
                            }
                            else if (squareBracketCount.Count == 1)
                            {
                                indexString.Append(item);
                            }

                            break;
                        }
                }
            }

            // Return null for unmatched brackets
            if (squareBracketCount.Count == 0)
            {
                return arrayString.ToString();
            }

            return null;
        }

        private static void RestoreIndex(
            StringBuilder arrayString, StringBuilder indexString, IList<int> indexList, ref int indexCounter,
            char charToBeAppended)
        {
            // Only index text that converts to 0 takes a value from the list, and other index text
            // is not copied back, only its separator. A list shorter than the number of zero
            // indexes makes the list indexer throw.
            if (indexString.TryConvert(out int num) && num == 0)
            {
                var index = indexList[indexCounter];
                if (index == -1)
                {
                    arrayString.Append(string.Empty);
                }
                else
                {
                    arrayString.Append(index);
                }

                indexCounter++;
            }

            arrayString.Append(charToBeAppended);
            indexString.Clear();
        }

        private static ScriptNode GetValidScriptNode(ScriptNode scriptNode, string originalExpression)
        {
            if (scriptNode == null)
            {
                throw Exceptions.ArgumentNull(nameof(scriptNode));
            }

            // A root with exactly two children whose first is an identifier is unwrapped to its
            // second child. A root without children cannot take this path.
            if (scriptNode.Children?.Count == 2 && scriptNode.Children[0] is IdentifierNameNode)
            {
                return scriptNode.Children[1] as ScriptNode;
            }

            // Any other root is discarded and the original text is parsed again, without the
            // caller's parse result.
            return ExpressionParser.CreateSingleLineParser().Parse(originalExpression, out _);
        }

        private static async Task<ScriptNode> GetValidScriptNodeAsync(ScriptNode scriptNode, string originalExpression)
        {
            if (scriptNode == null)
            {
                throw Exceptions.ArgumentNull(nameof(scriptNode));
            }

            if (scriptNode.Children?.Count == 2 && scriptNode.Children[0] is IdentifierNameNode)
            {
                return scriptNode.Children[1] as ScriptNode;
            }

            // This fallback parse passes no options, so a Reduced request made by the caller does
            // not reach it.
            return await ExpressionParser.CreateSingleLineParser().ParseAsync(originalExpression).ConfigureAwait(false);
        }

        private static bool IsIdentifierNodeThroughout(SimpleMemberAccessExpressionNode simpleMemberAccessNode)
        {
            while (true)
            {
                // Each level must be a two-part member access whose right part is a bare
                // identifier. Examples are "a.b.c", "a[1].b", or a chain that ends in non-indirect
                // element access.
                if (simpleMemberAccessNode.Children.Count != 2)
                {
                    return false;
                }

                var firstPart = simpleMemberAccessNode.Children[0];
                var lastPart = simpleMemberAccessNode.Children[1];

                // i.e. "SomeVariable.SomeProperty"
                if (lastPart is IdentifierNameNode { Children.Count: 0 })
                {
                    switch (firstPart)
                    {
                        case IdentifierNameNode:
                            return true;
                        // A nested member access on the left moves the check one level down the
                        // chain.
                        case SimpleMemberAccessExpressionNode nestedSimpleMemberAccessNode:
                            simpleMemberAccessNode = nestedSimpleMemberAccessNode;
                            continue;
                        case ElementAccessExpressionNode elementAccessNode:
                            // Element access on the left ends the walk; it counts as plain only
                            // when its text is not array-indirect.
                            return !BindingHelper.IsArrayIndirect(elementAccessNode.Expression);
                        default:
                            return false;
                    }
                }

                return false;
            }
        }

        private static void UpdateArrayIndirectChildren(
            ref ArrayIndirectWrapperNode expressionWrapperNode, ScriptNode accessNode, BindingType bindingType)
        {
            while (true)
            {
                // A node without exactly two parts is treated as the base of the chain, added as
                // an identifier, and ends the walk.
                if (accessNode.Children.Count != 2)
                {
                    expressionWrapperNode.AddChild(new IdentifierWrapperNode(accessNode));
                    return;
                }

                var firstPart = accessNode.Children[0].As<ScriptNode>();
                var lastPart = accessNode.Children[1].As<ScriptNode>();

                // Names on the right are added one by one while the walk moves left. Brackets hand
                // over to UpdateBracketedExpressionNode, which then continues with the left part,
                // so the two methods recurse into each other. Any other kind stops the walk
                // without adding anything.
                switch (lastPart)
                {
                    case IdentifierNameNode:
                    case SimpleMemberAccessExpressionNode:
                        expressionWrapperNode.AddChild(new IdentifierWrapperNode(lastPart));
                        accessNode = firstPart;
                        continue;
                    case ElementAccessExpressionNode elementAccessNode:
                        {
                            // The bracket lists come innermost-last from the iterator and are
                            // reversed before use.
                            var bracketedArgList = GetArgumentsForArrayIndirect(elementAccessNode);
                            UpdateBracketedExpressionNode(
                                ref expressionWrapperNode, bindingType, bracketedArgList.Reverse(), firstPart);
                            return;
                        }
                    case BracketedArgumentListNode bracketedArgumentListNode:
                        {
                            var bracketNodes = new List<BracketedArgumentListNode>
                            {
                                bracketedArgumentListNode
                            };
                            UpdateBracketedExpressionNode(
                                ref expressionWrapperNode, bindingType, bracketNodes, firstPart);
                            return;
                        }
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Each bracket list becomes one bracketed wrapper, and only the ArgumentNode children are
        /// itemized. Index expressions are wrapped with the full GetItemizedExpression, so they can
        /// hold bindings of their own. Afterwards the walk continues with the left part.
        /// </summary>
        private static void UpdateBracketedExpressionNode(
            ref ArrayIndirectWrapperNode expressionWrapperNode,
            BindingType bindingType,
            IEnumerable<BracketedArgumentListNode> brackets,
            ScriptNode firstPart)
        {
            foreach (var currentExpression in brackets)
            {
                BracketedExpressionWrapperNode bracketedExpressionNode = new BracketedExpressionWrapperNode(
                    currentExpression);

                foreach (var child in currentExpression.Children.OfType<ArgumentNode>())
                {
                    bracketedExpressionNode.AddChild(GetItemizedExpression(
                        child.Children[0].As<ScriptNode>(), bindingType));
                }

                expressionWrapperNode.AddChild(bracketedExpressionNode);
            }

            UpdateArrayIndirectChildren(ref expressionWrapperNode, firstPart, bindingType);
        }

        /// <summary>
        ///     Groups the given binding source infos by their object type.
        /// </summary>
        /// <param name="bindingSourceInfos">The infos to group.</param>
        /// <returns>The infos grouped by object type.</returns>
        internal static MultiValueDictionary<ObjectType, BindingSourceInfo> GroupSourceInfoByType(
            ICollection<BindingSourceInfo> bindingSourceInfos)
        {
            var objectTypeSourceInfo = new MultiValueDictionary<ObjectType, BindingSourceInfo>();

            // Each info is added under its own object type in input order.
            bindingSourceInfos.ForEach(b => objectTypeSourceInfo.Add(b.ObjectType, b));
            return objectTypeSourceInfo;
        }

        /// <summary>
        ///     Generates unique binding names from the binding infos.
        /// </summary>
        /// <param name="objectType">The object type for the lookup.</param>
        /// <param name="sourceInfo">The binding source info.</param>
        /// <returns>The generated name collection.</returns>
        internal static ICollection<string> BuildSourceNamesFromLookup(
            ObjectType objectType, ICollection<BindingSourceInfo> sourceInfo)
        {
            switch (objectType)
            {
                // For variables and local variables, both the object name and the joined object
                // and property name are collected. The HashSet drops exact duplicates, and an
                // empty property name adds nothing more.
                case ObjectType.Variable or ObjectType.LocalVariable:
                    HashSet<string> bindNames = new HashSet<string>();
                    foreach (var info in sourceInfo)
                    {
                        // This call also rewrites the bracketed names on the info itself, so the
                        // caller's objects change.
                        var (objectName, propertyName) = BuildSourceNamesFromLookupForVariable(info);
                        bindNames.Add(objectName);
                        if (propertyName?.Length > 0)
                        {
                            bindNames.Add(propertyName);
                        }
                    }

                    return bindNames;
                default:
                    // For other types only the object names are kept, compared ordinally.
                    return sourceInfo.Select(s => s.ObjectFullName).ToHashedSet(StringComparer.Ordinal);
            }
        }

        private static (string, string) BuildSourceNamesFromLookupForVariable(BindingSourceInfo info)
        {
            // Variables get the placeholder character for each non-numeric index, and
            // CanHaveNonZeroStartIndex records whether any placeholder was written. Local
            // variables get "0" instead.
            if (info.ObjectFullName.Contains('['))
            {
                if (info.ObjectType == ObjectType.Variable)
                {
                    info.ObjectFullName = GetDefaultArrayPathOrSame(info.ObjectFullName, ArrayIndirectString);
                    info.CanHaveNonZeroStartIndex = info.ObjectFullName.IndexOf(ArrayIndirectChar) >= 0;
                }
                else
                {
                    // Its a local variable
                    info.ObjectFullName = GetDefaultArrayPathOrSame(info.ObjectFullName, "0");
                }
            }

            if (string.IsNullOrEmpty(info.PropertyFullName))
            {
                // When there is no property name, only the object name is returned and nothing is
                // joined.
                return (info.ObjectFullName, null);
            }

            if (info.PropertyFullName.Contains('['))
            {
                if (info.ObjectType == ObjectType.Variable)
                {
                    info.PropertyFullName = GetDefaultArrayPathOrSame(
                        info.PropertyFullName, ArrayIndirectString);
                    // The flag is OR-ed here, so a placeholder in the object name keeps it true
                    // even when the property name has none.
                    info.CanHaveNonZeroStartIndex = info.CanHaveNonZeroStartIndex ||
                                                    info.PropertyFullName.IndexOf(ArrayIndirectChar) >= 0;
                }
                else
                {
                    // Its a local variable
                    info.PropertyFullName = GetDefaultArrayPathOrSame(info.PropertyFullName, "0");
                }
            }

            // The second value is the object and property joined, which is the form FindMetadata
            // looks up first for variables.
            return (info.ObjectFullName,
                PropertyExtensions.JoinPropertyNames(info.ObjectFullName, info.PropertyFullName));
        }

        /// <summary>
        ///     Finds metadata for the given sourceInfo. Normally, it comes with its full name, but for array indirect  (e.g.
        ///     varable[$.prop.index]) object name part cannot resolved, so we use property name part to try to find the metadata.
        ///     There are 3 different cases listed below to extract correct bind info and metadata:
        ///     1. variable[$.prop.index] = We cannot find metadata because we don't know which index to use here, so for index
        ///     validation use property name, otherwise use normal behavior.
        ///     2. varible1[varible2,indiport2].prop[$.prop.index] = use property name to get metadata
        ///     3. varible1.prop[3-3-3] = try to get metadata of first the first index. If fails use the one with the replaced
        ///     name.
        /// </summary>
        internal static (BindingSourceInfo, ObjectMetadata)? FindMetadata(
            IDictionary<string, ObjectMetadata> sourceMetadata,
            BindingSourceInfo sourceInfo)
        {
            var objectName = sourceInfo.ObjectFullName;
            ObjectMetadata metadata;
            // For variables with a property, the joined name is looked up first; a hit folds the
            // info into an object-only source that uses the metadata's object name.
            if (sourceInfo.ObjectType == ObjectType.Variable && !string.IsNullOrEmpty(sourceInfo.PropertyFullName))
            {
                // The case 1
                var fullName = PropertyExtensions.JoinPropertyNames(objectName, sourceInfo.PropertyFullName);
                if (sourceMetadata.TryGetValue(fullName, out metadata))
                {
                    sourceInfo.ObjectFullName = metadata.ObjectFullName;
                    sourceInfo.PropertyFullName = null;
                    return (sourceInfo, metadata);
                }
            }

            // A hit on the object name, or an info that cannot have a non-zero start index,
            // returns here; in the second case the metadata may be null.
            if (sourceMetadata.TryGetValue(objectName, out metadata) || !sourceInfo.CanHaveNonZeroStartIndex)
            {
                if (metadata != null)
                {
                    sourceInfo.ObjectFullName = metadata.ObjectFullName; // This because ObjectFullname may be different e.g. _0 -> [0]
                }

                return (sourceInfo, metadata);
            }

            // Last (case 3) as we expect, since the only remaining case is the case 3, where we should get the metadata from the object name with the first index.
            // We can get the first index from default index of variable.
            // For existing Variables, index of createdVariable gives us first indexof entire array = e.g.  v1 = v2[2-3] //index of v1 = 2,
            // For existing DataSets/any other ObjectType, index of createdVariable gives us index of last block of variable, = e.g. tv = v[2-3].Value //index of tv = 3
            sourceInfo.ObjectFullName = sourceInfo.ObjectFullName.Replace(ArrayIndirectChar, '0');
            // Each path returns a tuple, and this last one carries null metadata and replaces the
            // placeholders with '0'.
            if (sourceInfo.PropertyFullName != null)
            {
                sourceInfo.PropertyFullName = sourceInfo.PropertyFullName.Replace(ArrayIndirectChar, '0');
            }

            return (sourceInfo, null);
        }

        /// <summary>
        ///     Checks if a name has specified pattern.
        ///     The name can be for example: 'myData[10][11].NOUOut[0]' and the pattern 'myData[0][0].NOUOut[0]'.
        ///     The name can also has a structure 'myData[4-5].NOUout[0]' and the pattern 'myData[0].NOUout[0]'.
        ///     If the name is 'myData[4-5].NOUout[0] and the pattern 'myData[0][1].NOUout[0]' the result still should be true,
        ///     since we don't have any info about dimension count in myData variable.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="pattern"></param>
        /// <returns>
        ///     <c>true</c> if the name matches the pattern, <c>false</c> otherwise.
        /// </returns>
        public static bool IsNameMatchesArrayIndirectPattern(string name, string pattern)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (pattern == null)
            {
                throw new ArgumentNullException(nameof(pattern));
            }

            // Each pattern character consumes at least one name character, so a pattern longer
            // than the name can never match.
            if (pattern.Length > name.Length)
            {
                return false;
            }

            return IsNameMatchesArrayIndirectPatternCore(name, pattern);
        }

        /// <summary>
        ///     Checks if a name has specified pattern.
        ///     Assumes both name and the pattern are not null and pattern is always same length or shorter than the name.
        /// </summary>
        private static bool IsNameMatchesArrayIndirectPatternCore(string name, string pattern)
        {
            // This compares the two strings character by character. Each placeholder in the
            // pattern consumes one whole number in the name, with an optional leading '-'. For
            // example, "v[12].p[-3]" matches "v[P].p[P]" when P is the placeholder.
            var firstIdx = name.IndexOf('[');
            if (firstIdx < 0)
            {
                // No diensions, the pattern can't match. We also assume that both name and the pattern can't be empty
                return false;
            }

            // Shortcut, for non-first index we always have pattern[firstIdx] == name[firstIdx];
            if (firstIdx >= pattern.Length)
            {
                // A pattern that ends before the name's first '[' cannot cover that bracket, so it
                // fails early.
                return false;
            }

            var nameIdx = 0;
            for (int i = 0; i < pattern.Length; i++)
            {
                if (nameIdx >= name.Length)
                {
                    return false;
                }

                var patternChar = pattern[i];
                var nameChar = name[nameIdx];
                if (patternChar == ArrayIndirectChar)
                {
                    // Skip all indexes in the name until we bump into a terminating ']', '.', whatever
                    if (!IsNextDimensionValid(name, ref nameIdx))
                    {
                        return false;
                    }
                }
                else
                {
                    if (patternChar != nameChar)
                    {
                        return false;
                    }

                    nameIdx++;
                }
            }

            // Matching must also use up the whole name, so any extra characters after the pattern
            // make the result false.
            return nameIdx == name.Length;
        }

        /// <summary>
        ///     This will skip over the next valid dimension in the name string,
        ///     that means it can be separated by the '-' char.
        /// </summary>
        /// <returns>
        ///     <c>false</c> if there is no valid dimension, <c>true</c> otherwise.
        /// </returns>
        private static bool IsNextDimensionValid(string name, ref int nameIdx)
        {
            // Digits are scanned, with '-' allowed only as the first character, stopping at the
            // first other character.
            var scannedIdx = nameIdx;
            while (scannedIdx < name.Length)
            {
                var nameChar = name[scannedIdx];
                if (nameChar is >= '0' and <= '9')
                {
                    scannedIdx++;
                }
                else if (scannedIdx == nameIdx && nameChar == '-')
                {
                    // All indexes can be negative
                    scannedIdx++;
                }
                else
                {
                    // Stop at first unknown char
                    break;
                }
            }

            if (scannedIdx == nameIdx)
            {
                // It can't be '[]'
                return false;
            }

            // The scanned slice is checked with TryParseToInt32, and the position advances even
            // when that check fails, because the caller stops on false.
            var dimension = name[nameIdx..scannedIdx];
            nameIdx = scannedIdx;
            return dimension.TryParseToInt32(out _);
        }

        /// <summary>
        ///     Finds a primary binding source participant from list by given path.
        ///     That means it finds source with path and not only just the same start like "MyVar" and "MyVar[0].Value".
        /// </summary>
        /// <param name="sourceType">
        ///     Obligatory restriction. The source found will have this type.
        /// </param>
        /// <param name="bindingText">The binding text to find for.</param>
        /// <param name="bindingSources">Source list to search from.</param>
        /// <returns>The found source with the given type and path. 'null' if there is no source found.</returns>
        public static BindingSource GetPrimaryBindingSourceForIndirectArray(
            ObjectType? sourceType, string bindingText, IEnumerable<BindingSource> bindingSources)
        {
            // The binding text is normalized with the placeholder for non-numeric indexes.
            // Unbalanced text gives null here, and the first pattern check then throws
            // ArgumentNullException.
            var fullArrayPath = GetDefaultArrayPath(bindingText, ArrayIndirectString);
            // Sources of the requested type are tried in order, and the first one to match wins.
            foreach (var source in bindingSources.Where(source => source.ObjectType == sourceType))
            {
                // The object and property names together are tried first, by exact equality and
                // then as a pattern match. After that the object name alone is tried the same way.
                var objectFullName = source.ObjectFullName.AppendObjectName(source.PropertyFullName);
                if (objectFullName == fullArrayPath)
                {
                    return source;
                }

                if (IsNameMatchesArrayIndirectPattern(objectFullName, fullArrayPath))
                {
                    return source;
                }

                objectFullName = source.ObjectFullName;
                if (objectFullName == fullArrayPath)
                {
                    return source;
                }

                if (IsNameMatchesArrayIndirectPattern(objectFullName, fullArrayPath))
                {
                    return source;
                }
            }

            return null;
        }

        internal static async Task<(PrimitiveType, string)> GetTypeFromBindingSource(
            IPropertyValueCache propertyValueCache, BindingSource bindingSource,
            BindingType bindingType)
        {
            // Variables and local variables with no property name default to "Value"; other types
            // use their property name as it is.
            var propertyName = string.IsNullOrEmpty(bindingSource.PropertyFullName) &&
                               bindingSource.ObjectType is ObjectType.Variable or ObjectType.LocalVariable
                ? "Value"
                : bindingSource.PropertyFullName;
            var propDef = PropertyHelper.PropertyDefinitionStore.GetPropertyDefinition(
                bindingSource.ObjectType, bindingSource.SubType, propertyName);
            // A missing definition, an empty property type or a missing object id throws instead
            // of returning a guess.
            if (propDef == null || string.IsNullOrEmpty(propDef.PropertyType) || bindingSource.ObjectId == null)
            {
                throw new InvalidOperationException("propDef is null or its propertyType does not contain value");
            }

            // The result pairs the resolved primitive type with the declared property type text
            // from the definition.
            return (await BindingValidationHelper.GetPropertyTypeAsync(
                propertyValueCache, bindingType, bindingSource.ObjectType, bindingSource.ObjectId.Value, propertyName,
                propDef.PropertyType, bindingSource.ScreenId).ConfigureAwait(false), propDef.PropertyType);
        }

        internal static async Task<PrimitiveType> GetPropertyTypeByObjectMetadataInfo(
            string propertyFullName, ObjectMetadata objectMetadata, IValidationContext validationContext)
        {
            if (objectMetadata == null)
            {
                throw Exceptions.ArgumentNull(nameof(objectMetadata));
            }

            if (validationContext == null)
            {
                throw Exceptions.ArgumentNull(nameof(validationContext));
            }

            if (string.IsNullOrEmpty(propertyFullName))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(propertyFullName));
            }

            // The definition is looked up with the validation context's store information, unlike
            // GetTypeFromBindingSource.
            var propDef = PropertyHelper.PropertyDefinitionStore.GetPropertyDefinition(
                objectMetadata.ObjectType,
                objectMetadata.SubType,
                propertyFullName,
                validationContext.StoreInfo);
            // An empty object id is rejected along with a missing or typeless definition.
            if (propDef == null || string.IsNullOrEmpty(propDef.PropertyType)
                                || objectMetadata.UniqueId == Guid.Empty)
            {
                throw new InvalidOperationException("propDef is null or its propertyType does not contain value");
            }

            // The binding type is always Member here, whatever binding led to this metadata.
            return await BindingValidationHelper.GetPropertyTypeAsync(
                validationContext.Cache,
                BindingType.Member,
                objectMetadata.ObjectType,
                objectMetadata.UniqueId,
                propertyFullName,
                propDef.PropertyType,
                objectMetadata.ScreenUniqueId).ConfigureAwait(false);
        }

        internal static ICollection<PrimitiveType> GetSupportedNumericTypeForIndexing()
        {
            // The list is built on the first call and cached; the assignment is not locked, so
            // concurrent first calls may each build one and the last assignment is kept. The
            // returned read-only wrapper is shared by all callers, and calling Add on it throws.
            return _supportedNumericTypeForIndexing ??= new List<PrimitiveType>
            {
                PrimitiveType.Single,
                PrimitiveType.Char,
                PrimitiveType.SByte,
                PrimitiveType.Byte,
                PrimitiveType.Int16,
                PrimitiveType.UInt16,
                PrimitiveType.Int32,
                PrimitiveType.UInt32,
                PrimitiveType.Int64,
                PrimitiveType.UInt64,
                PrimitiveType.Decimal,
                PrimitiveType.Double,
                PrimitiveType.Boolean,
                PrimitiveType.Time,
                PrimitiveType.ElapsedTime,
                PrimitiveType.RecipeTime
            }.AsReadOnly();
        }

        private static ICollection<PrimitiveType> _supportedNumericTypeForIndexing;
    }
}
