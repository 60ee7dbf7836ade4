/*
 * Turns a parsed script tree into the dictionaries and named formula expressions that the screen
 * output collects. Every node passes through one dispatcher that switches on the node's type text
 * and recurses into children first. Each node yields one of three shapes: a constant under
 * ConstantValue, an object/property reference, or a reference to a formula it has just registered,
 * as "Expressions"/name with property "ResultValue". Identifiers resolve against the binding
 * value's sources, and array accesses with computed indices build nested indirect-variable tables
 * added to the screen output. The screen output and the string-operand flag are shared by the
 * whole recursion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Bellero.Shared.Extensions;
using Domain.Core.VariableManagement;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Generates expression for the ScriptNode
    /// </summary>
    internal partial class ExpressionGenerator
    {
        /// <summary>
        /// Source of the binding sources that identifiers are matched against and of the binding
        /// type that decides root-level wrapping. The constructor accepts null here; only the
        /// binding and indirect-array paths throw when they need it.
        /// </summary>
        private readonly BindingValue _bindingValue;
        private readonly CodeGenerationContext _codeGenerationContext;
        /// <summary>
        /// Optional screen id, passed on when creating the local variable service and when
        /// populating the local variable section.
        /// </summary>
        private readonly Guid? _screenId;
        private readonly IServiceFactory _serviceFactory;
        /// <summary>
        /// Taken from the generation context; used to load an object's properties by id or by full
        /// name (ids, dimensions, alarm variable bindings).
        /// </summary>
        private readonly IPropertyValueCache _propertyValueCache;
        /// <summary>
        /// Collects every output of a run: registered formula expressions and their running names,
        /// variable tables, recipe entries. It is also passed to the exception helper so failures
        /// carry its context.
        /// </summary>
        private readonly ScreenOutput _screenOutput;
        /// <summary>
        /// Filled on first use by the LocalVariableService property; stays null until a local
        /// variable is actually resolved.
        /// </summary>
        private ILocalVariableService _localVariableService;

        /// <summary>
        /// Marks that a string or character literal, or a string-typed binding, has been seen. It
        /// is only ever set to true here, so once raised it marks the operands of every later
        /// binary expression this instance builds as string operands.
        /// </summary>
        private bool _containsStringOperand;
        /// <summary>
        /// Splits a dimension text such as "3..7" into its lower and upper bound in TryParseRange.
        /// </summary>
        private static readonly string[] RangeSeparator = new[] { ".." };
        /// <summary>
        /// The capture group makes Regex.Split keep the delimiters as tokens, so "A[0].B" splits
        /// into A, [, 0, ], an empty string, ., B; GetArgsInfo then drops the empty entries.
        /// </summary>
        private static readonly Regex ArrayPatternRegEx = new Regex(@"(\.|\[|\]|\,)", RegexOptions.Compiled);

        /// <summary>
        /// Inclusive index bounds of one array dimension as produced by TryParseRange, e.g.
        /// dimension "10" gives 0 to 9 and "3..7" gives 3 to 7.
        /// </summary>
        internal class DimensionRange
        {
            public DimensionRange(int startIndex, int endIndex)
            {
                StartIndex = startIndex;
                EndIndex = endIndex;
            }

            public int StartIndex { get; }
            public int EndIndex { get; }
        }

        /// <summary>
        /// Only the generation context and the screen output are required; binding value, screen id
        /// and service factory may be null and are checked, if at all, where they are first used.
        /// </summary>
        public ExpressionGenerator(BindingValue bindingValue, CodeGenerationContext codeGenerationContext, Guid? screenId,
                                   IServiceFactory serviceFactory, ScreenOutput screenOutput)
        {
            _bindingValue = bindingValue;
            _codeGenerationContext = codeGenerationContext ?? throw new ArgumentNullException(nameof(codeGenerationContext));
            _screenId = screenId;
            _serviceFactory = serviceFactory;
            _propertyValueCache = codeGenerationContext.PropertyValueCache;
            _screenOutput = screenOutput ?? throw new ArgumentNullException(nameof(screenOutput));
        }

        /// <summary>
        /// Every recursive call comes through here, so a null child node anywhere in the tree
        /// raises a code-generation exception carrying the screen output. The check runs before the
        /// async work starts, so the exception is thrown by the call itself rather than stored in
        /// the returned task.
        /// </summary>
        public Task<IDictionary<string, object>> GenerateScriptNodeInfoAsync(ScriptNode scriptNode)
        {
            if (scriptNode == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Argument scriptNode cannot be null", _screenOutput);
            }

            return GenerateScriptNodeInfoInternalAsync(scriptNode);
        }

        /// <summary>
        /// Maps each node type to its generator. Identifiers and member accesses share the binding
        /// path; arithmetic, bitwise, shift, comparison and logical operators all go through
        /// GenerateBinaryExpressionInfo with an operator token; logical and bitwise not share the
        /// increment/decrement generator with their own token. An unrecognized type returns null
        /// instead of throwing, so callers receive a null dictionary.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateScriptNodeInfoInternalAsync(ScriptNode scriptNode)
        {
            switch (scriptNode.Type)
            {
                case CodeGeneratorHelper.SimpleMemberAccessExpression:
                    return await GenerateBindingExpressionInfoAsync(scriptNode).ConfigureAwait(false);
                case CodeGeneratorHelper.IdentifierName:
                    return await GenerateBindingExpressionInfoAsync(scriptNode).ConfigureAwait(false);
                case CodeGeneratorHelper.ElementAccessExpression:
                    return await GenerateElementAccessExpressionInfo(scriptNode).ConfigureAwait(false);
                case CodeGeneratorHelper.BracketArgumentList:
                    return await GenerateBracketedArgumentExpressionInfoAsync(scriptNode).ConfigureAwait(false);
                case "Argument":
                    return await GenerateArgumentInfoAsync(scriptNode).ConfigureAwait(false);
                case CodeGeneratorHelper.ParenthesizedExpression:
                    return await GenerateParenthesizedExpressionInfoAsync(scriptNode).ConfigureAwait(false);
                case CodeGeneratorHelper.InvocationExpression:
                    return await GenerateInvocationExpressionInfo(scriptNode).ConfigureAwait(false);
                case CodeGeneratorHelper.AddExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "+").ConfigureAwait(false);
                case CodeGeneratorHelper.SubtractExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "-").ConfigureAwait(false);
                case CodeGeneratorHelper.MultiplyExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "*").ConfigureAwait(false);
                case CodeGeneratorHelper.DivideExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "/").ConfigureAwait(false);
                case CodeGeneratorHelper.ModuloExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "%").ConfigureAwait(false);
                case CodeGeneratorHelper.ExclusiveOrExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "^").ConfigureAwait(false);
                case CodeGeneratorHelper.BitwiseAndExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "&").ConfigureAwait(false);
                case CodeGeneratorHelper.BitwiseOrExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "|").ConfigureAwait(false);
                case CodeGeneratorHelper.GreaterThanExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, ">").ConfigureAwait(false);
                case "GreaterThanOrEqualExpression":
                    return await GenerateBinaryExpressionInfo(scriptNode, ">=").ConfigureAwait(false);
                case CodeGeneratorHelper.LessThanExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "<").ConfigureAwait(false);
                case "LessThanOrEqualExpression":
                    return await GenerateBinaryExpressionInfo(scriptNode, "<=").ConfigureAwait(false);
                case CodeGeneratorHelper.EqualsExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "==").ConfigureAwait(false);
                case CodeGeneratorHelper.NotEqualsExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "!=").ConfigureAwait(false);
                case CodeGeneratorHelper.LogicalAndExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "&&").ConfigureAwait(false);
                case CodeGeneratorHelper.LogicalOrExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, "||").ConfigureAwait(false);
                case "LeftShiftExpression":
                    return await GenerateBinaryExpressionInfo(scriptNode, "<<").ConfigureAwait(false);
                case "RightShiftExpression":
                    return await GenerateBinaryExpressionInfo(scriptNode, ">>").ConfigureAwait(false);
                case CodeGeneratorHelper.CoalesceExpression:
                    return await GenerateBinaryExpressionInfo(scriptNode, ">>>").ConfigureAwait(false);
                case CodeGeneratorHelper.CharacterLiteralExpression:
                    return GenerateCharacterLiteralExpressionInfo(scriptNode);
                case CodeGeneratorHelper.StringLiteralExpression:
                    return GenerateStringLiteralExpressionInfo(scriptNode);
                case CodeGeneratorHelper.NumericLiteralExpression:
                    return GenerateNumericLiteralExpressionInfo(scriptNode);
                case "TrueLiteralExpression":
                    return GenerateTrueLiteralExpressionInfo(scriptNode);
                case "FalseLiteralExpression":
                    return GenerateFalseLiteralExpressionInfo(scriptNode);
                case CodeGeneratorHelper.PreDecrementExpression:
                    return await GenerateIncrementDecrementExpressionInfoAsync(scriptNode, "--x").ConfigureAwait(false);
                case CodeGeneratorHelper.PostDecrementExpression:
                    return await GenerateIncrementDecrementExpressionInfoAsync(scriptNode, "x--").ConfigureAwait(false);
                case CodeGeneratorHelper.PreIncrementExpression:
                    return await GenerateIncrementDecrementExpressionInfoAsync(scriptNode, "++x").ConfigureAwait(false);
                case CodeGeneratorHelper.PostIncrementExpression:
                    return await GenerateIncrementDecrementExpressionInfoAsync(scriptNode, "x++").ConfigureAwait(false);
                case "LogicalNotExpression":
                    return await GenerateIncrementDecrementExpressionInfoAsync(scriptNode, "!").ConfigureAwait(false);
                case "BitwiseNotExpression":
                    return await GenerateIncrementDecrementExpressionInfoAsync(scriptNode, "~").ConfigureAwait(false);
                case "UnaryMinusExpression":
                    return await GenerateUnaryMinusExpressionInfoAsync(scriptNode).ConfigureAwait(false);
                case "UnaryPlusExpression":
                    return await GenerateUnaryPlusExpressionInfoAsync(scriptNode).ConfigureAwait(false);
                case CodeGeneratorHelper.CastExpression:
                    return await GenerateCastExpressionInfoAsync(scriptNode).ConfigureAwait(false);
                default:
                    return null;
            }
        }

        /// <summary>
        /// A cast wraps its first child in the function that GetCastExpressionFormula returns for
        /// the upper-cased cast keyword, as formula "F(E)" for function F and operand expression E.
        /// A cast node without children registers nothing and returns an empty dictionary.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateCastExpressionInfoAsync(ScriptNode scriptNode)
        {
            if (scriptNode.Children.Count > 0)
            {
                IDictionary<string, object> dictionary = await GenerateScriptNodeInfoAsync(scriptNode.Children[0].As<ScriptNode>()).ConfigureAwait(false);
                string nextExpressionName = _screenOutput.GetNextExpressionName();
                string expressionName = "Expression" + nextExpressionName;
                // Receives the placeholder values GetExpressionInfo takes out of the operand; they
                // are stored with the expression under ScreenOutput.Values so the formula text and
                // its values stay paired.
                List<object> values = new List<object>(1);
                ExpressionInfo expressionInfo = CodeGeneratorHelper.GetExpressionInfo(dictionary, values);
                // The node must be a CastExpressionNode to expose the cast keyword; any other node
                // type with the cast Type text is rejected here.
                if (!(scriptNode is CastExpressionNode castExpressionNode))
                {
                    throw CodeGenerationExceptionHelper.CreateException("InvalidCast: Script node is not of the expected type",
                                                                        scriptNode,
                                                                        _screenOutput);
                }

                // The keyword is upper-cased with the invariant culture, so "int" and "Int" both
                // look up "INT" and the result does not depend on the current culture.
                string formula = string.Format(CultureInfo.InvariantCulture,
                                               "{0}({1})",
                                               CodeGeneratorHelper.GetCastExpressionFormula(
                                                   (castExpressionNode.CastExpression.ToUpper(CultureInfo.InvariantCulture))),
                                               expressionInfo.Expression);
                // Registers the formula under a fresh name; the dictionary returned below points
                // at that name with property "ResultValue", the same reference shape every
                // composite node returns, so a parent can use the result like any other object
                // property.
                _screenOutput.AddExpression(new Dictionary<string, object>
                {
                    {"Type", CodeGeneratorHelper.Formula},
                    {CodeGeneratorHelper.Formula, formula},
                    {ScreenOutput.Values, values},
                    {"Name", expressionName}
                });

                return new Dictionary<string, object>
                {
                    [CodeGeneratorHelper.ObjectKey] = new List<object> { "Expressions", expressionName },
                    [CodeGeneratorHelper.PropertyKey] = new List<object> { "ResultValue" }
                };
            }

            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Below the root, +x is simply x: the child's info is returned unchanged. Only when the
        /// parent is a top-level assignment or equals node (one with no parent of its own) does the
        /// code reach the wrapping below, and even then a non-constant operand is returned as is.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateUnaryPlusExpressionInfoAsync(ScriptNode scriptNode)
        {
            var parentNode = scriptNode.Parent;
            if (!(parentNode is SimpleAssignmentExpressionNode) || parentNode.Parent != null)
            {
                parentNode = scriptNode.Parent;
                if (!(parentNode is EqualsExpressionNode) || parentNode.Parent != null)
                {
                    // First throws InvalidOperationException when the node has no children.
                    var rightHandSide = scriptNode.Children.First().As<ScriptNode>();
                    return await GenerateScriptNodeInfoAsync(rightHandSide).ConfigureAwait(false);
                }
            }

            // On the root path a missing child becomes null and is rejected by
            // GenerateScriptNodeInfoAsync with a code-generation exception.
            var childNode = scriptNode.Children.FirstOrDefault()?.As<ScriptNode>();
            var identifierDictionary = await GenerateScriptNodeInfoAsync(childNode).ConfigureAwait(false);
            if (!identifierDictionary.ContainsKey(CodeGeneratorHelper.ConstantValue))
            {
                return identifierDictionary;
            }

            object targetData = CodeGeneratorHelper.GetTargetData(identifierDictionary);
            List<object> values = new List<object>(1);
            // The formula is the operand expression alone, with no sign and no added parentheses,
            // unlike the literal wrappers, which emit "(E)".
            string expression = CodeGeneratorHelper.GetExpressionInfo(CodeGeneratorHelper.GetReplacedStringObject(targetData), values).Expression;
            {
                string nextExpressionName = _screenOutput.GetNextExpressionName();
                string expressionName = "Expression" + nextExpressionName;
                _screenOutput.AddExpression(new Dictionary<string, object>
                {
                    {"Type", CodeGeneratorHelper.Formula},
                    {CodeGeneratorHelper.Formula, expression},
                    {ScreenOutput.Values, values},
                    {"Name", expressionName}
                });

                return new Dictionary<string, object>
                {
                    [CodeGeneratorHelper.ObjectKey] = new List<object> { "Expressions", expressionName },
                    [CodeGeneratorHelper.PropertyKey] = new List<object> { "ResultValue" }
                };
            }
        }

        /// <summary>
        /// Below the root, negation is not emitted as a formula: a constant has its sign folded
        /// into the value, and a non-constant is only flagged, so the sign is applied later by the
        /// consumer that reads IsUnaryMinus, such as the increment/decrement generator. At a
        /// top-level assignment or equals, the flag on a non-constant is inverted, and a constant
        /// becomes its own "-E" expression.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateUnaryMinusExpressionInfoAsync(ScriptNode scriptNode)
        {
            var parentNode = scriptNode.Parent;
            if (!(parentNode is SimpleAssignmentExpressionNode) || parentNode.Parent != null)
            {
                parentNode = scriptNode.Parent;
                if (!(parentNode is EqualsExpressionNode) || parentNode.Parent != null)
                {
                    var operandDictionary = await GenerateScriptNodeInfoAsync(scriptNode.Children.First().As<ScriptNode>()).ConfigureAwait(false);
                    if (!operandDictionary.ContainsKey(CodeGeneratorHelper.ConstantValue))
                    {
                        // The flag travels inside the operand's own dictionary;
                        // GenerateIncrementDecrementExpressionInfoAsync reads it back through
                        // IsUnaryMinusExpressionNode and prefixes "-".
                        operandDictionary.Add(CodeGeneratorHelper.IsUnaryMinus, true);
                        return operandDictionary;
                    }
                    // A negated constant stays a constant, so a parent operator can still inline
                    // it instead of referring to a separate expression.
                    CodeGeneratorHelper.SetConstantValueWithUnaryMinusPrefix(operandDictionary);
                    return operandDictionary;
                }
            }

            var childNode = scriptNode.Children.FirstOrDefault()?.As<ScriptNode>();
            var identifierDictionary = await GenerateScriptNodeInfoAsync(childNode).ConfigureAwait(false);
            // At the root, an IsUnaryMinus flag on a non-constant operand must be in boolean form,
            // or generation fails. A missing flag counts as false. The flag is then inverted, so a
            // double negation cancels out.
            if (!identifierDictionary.ContainsKey(CodeGeneratorHelper.ConstantValue))
            {
                bool isUnaryMinus = false;
                if (identifierDictionary.TryGetValue(CodeGeneratorHelper.IsUnaryMinus, out var value) && !PrimitiveValueConverter.TryConvert(value, out isUnaryMinus))
                {
                    throw CodeGenerationExceptionHelper.CreateException("Property IsUnaryMinus is not of the expected type",
                                                                        scriptNode,
                                                                        _screenOutput);
                }
                identifierDictionary[CodeGeneratorHelper.IsUnaryMinus] = !isUnaryMinus;
                return identifierDictionary;
            }

            // Root-level negated constant: GetExpressionInfo turns the constant into expression E,
            // and the registered formula is "-E".
            object targetData = CodeGeneratorHelper.GetTargetData(identifierDictionary);
            List<object> values = new List<object>(1);
            ExpressionInfo expressionInfo = CodeGeneratorHelper.GetExpressionInfo(CodeGeneratorHelper.GetReplacedStringObject(targetData), values);
            string formula = "-" + expressionInfo.Expression;
            string nextExpressionName = _screenOutput.GetNextExpressionName();
            string expressionName = "Expression" + nextExpressionName;
            _screenOutput.AddExpression(new Dictionary<string, object>
            {
                {"Type", CodeGeneratorHelper.Formula},
                {CodeGeneratorHelper.Formula, formula},
                {ScreenOutput.Values, values},
                {"Name", expressionName}
            });

            return new Dictionary<string, object>
            {
                [CodeGeneratorHelper.ObjectKey] = new List<object> { "Expressions", expressionName },
                [CodeGeneratorHelper.PropertyKey] = new List<object> { "ResultValue" }
            };
        }

        /// <summary>
        /// Serves pre/post increment and decrement as well as logical and bitwise not; the token
        /// ("--x", "x++", "!", "~") is handed to GetExpressionStringFromLogicOperator with the
        /// operand as the only info. A node without children returns an empty dictionary and
        /// registers nothing.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateIncrementDecrementExpressionInfoAsync(ScriptNode scriptNode, string incrementDecrementOperatorType)
        {
            if (scriptNode.Children.Count < 1)
            {
                return new Dictionary<string, object>();
            }
            // The count check above guarantees one child, so this is null only when that child is
            // not a ScriptNode.
            var childNode = scriptNode.Children.FirstOrDefault()?.As<ScriptNode>();
            var identifierDictionary = await GenerateScriptNodeInfoAsync(childNode).ConfigureAwait(false);
            // Read before the operand is flattened, because the negation flagged by a unary minus
            // below the root must be applied to the expression text here.
            bool isUnaryMinus = CodeGeneratorHelper.IsUnaryMinusExpressionNode(identifierDictionary);

            object targetData = CodeGeneratorHelper.GetTargetData(identifierDictionary);
            List<object> values = new List<object>(1);
            ExpressionInfo expressionInfo = CodeGeneratorHelper.GetExpressionInfo(CodeGeneratorHelper.GetReplacedStringObject(targetData), values);
            // Example: for -x++ the operand arrives flagged, so expression E becomes "-E" before
            // the "x++" token is applied.
            if (isUnaryMinus)
            {
                expressionInfo.Expression = "-" + expressionInfo.Expression;
            }
            string expressionString = CodeGeneratorHelper.GetExpressionStringFromLogicOperator(incrementDecrementOperatorType, expressionInfo, null);
            string nextExpressionName = _screenOutput.GetNextExpressionName();
            string expressionName = "Expression" + nextExpressionName;
            _screenOutput.AddExpression(new Dictionary<string, object>
            {
                {"Type", CodeGeneratorHelper.Formula},
                {CodeGeneratorHelper.Formula, expressionString},
                {ScreenOutput.Values, values},
                {"Name", expressionName}
            });

            return new Dictionary<string, object>
            {
                [CodeGeneratorHelper.ObjectKey] = new List<object> { "Expressions", expressionName },
                [CodeGeneratorHelper.PropertyKey] = new List<object> { "ResultValue" }
            };
        }

        /// <summary>
        /// A false literal stays the constant false, to be inlined by its parent, unless its parent
        /// is a top-level assignment or equals node; only then is it registered as its own
        /// "(false)"-style expression, because at the root the value must be an expression
        /// reference.
        /// </summary>
        private IDictionary<string, object> GenerateFalseLiteralExpressionInfo(ScriptNode scriptNode)
        {
            var falseLiteralNodeDictionary = new Dictionary<string, object>
            {
                [CodeGeneratorHelper.ConstantValue] = false
            };
            var parentNode = scriptNode.Parent;
            if (parentNode is SimpleAssignmentExpressionNode && parentNode.Parent == null)
            {
                return GetExpressionInfo(falseLiteralNodeDictionary);
            }

            parentNode = scriptNode.Parent;
            return parentNode is EqualsExpressionNode && parentNode.Parent == null
                       ? GetExpressionInfo(falseLiteralNodeDictionary)
                       : falseLiteralNodeDictionary;
        }

        /// <summary>
        /// Same rule as the false literal: the constant true, wrapped into a parenthesized
        /// expression only directly under a top-level assignment or equals node.
        /// </summary>
        private IDictionary<string, object> GenerateTrueLiteralExpressionInfo(ScriptNode scriptNode)
        {
            var trueLiteralNodeDictionary = new Dictionary<string, object>
            {
                [CodeGeneratorHelper.ConstantValue] = true
            };
            var parentNode = scriptNode.Parent;
            if (parentNode is SimpleAssignmentExpressionNode && parentNode.Parent == null)
            {
                return GetExpressionInfo(trueLiteralNodeDictionary);
            }

            parentNode = scriptNode.Parent;
            return parentNode is EqualsExpressionNode && parentNode.Parent == null
                       ? GetExpressionInfo(trueLiteralNodeDictionary)
                       : trueLiteralNodeDictionary;
        }

        /// <summary>
        /// Shared wrapper for the boolean literals: flattens the constant into expression E,
        /// registers formula "(E)" under a new name and returns the standard reference to its
        /// ResultValue.
        /// </summary>
        private IDictionary<string, object> GetExpressionInfo(Dictionary<string, object> identifierDictionary)
        {
            object targetData = CodeGeneratorHelper.GetTargetData(identifierDictionary);
            List<object> values = new List<object>(1);
            ExpressionInfo expressionInfo = CodeGeneratorHelper.GetExpressionInfo(CodeGeneratorHelper.GetReplacedStringObject(targetData), values);
            string formula = string.Format(CultureInfo.InvariantCulture, "({0})", expressionInfo.Expression);
            string nextExpressionName = _screenOutput.GetNextExpressionName();
            string expressionName = "Expression" + nextExpressionName;

            _screenOutput.AddExpression(new Dictionary<string, object>
            {
                {"Type", CodeGeneratorHelper.Formula},
                {CodeGeneratorHelper.Formula, formula},
                {ScreenOutput.Values, values},
                {"Name", expressionName}
            });

            return new Dictionary<string, object>
            {
                [CodeGeneratorHelper.ObjectKey] = new List<object> { "Expressions", expressionName },
                [CodeGeneratorHelper.PropertyKey] = new List<object> { "ResultValue" }
            };
        }

        /// <summary>
        /// The numeric type is chosen by the presence of a dot alone: "42" takes the long branch,
        /// "3.5" the double branch. Text that fails to convert is kept as the original string, so
        /// the constant is still present but untyped.
        /// </summary>
        private IDictionary<string, object> GenerateNumericLiteralExpressionInfo(ScriptNode scriptNode)
        {
            var identifierDictionary = new Dictionary<string, object>();
            if (!scriptNode.Expression.Contains('.'))
            {
                if (!PrimitiveValueConverter.TryConvert(scriptNode.Expression, out long longValue))
                {
                    identifierDictionary[CodeGeneratorHelper.ConstantValue] = scriptNode.Expression;
                }
                else
                {
                    identifierDictionary[CodeGeneratorHelper.ConstantValue] = longValue;
                }
            }
            else
            {
                if (!PrimitiveValueConverter.TryConvert(scriptNode.Expression, out double doubleValue))
                {
                    identifierDictionary[CodeGeneratorHelper.ConstantValue] = scriptNode.Expression;
                }
                else
                {
                    identifierDictionary[CodeGeneratorHelper.ConstantValue] = doubleValue;
                }
            }

            // Same root rule as the other literals: below the root the constant is returned for
            // the parent to inline; directly under a top-level assignment or equals it becomes an
            // "(E)" expression.
            var parentNode = scriptNode.Parent;
            if (!(parentNode is SimpleAssignmentExpressionNode) || parentNode.Parent != null)
            {
                parentNode = scriptNode.Parent;

                if (!(parentNode is EqualsExpressionNode) || parentNode.Parent != null)
                {
                    return identifierDictionary;
                }
            }

            object targetData = CodeGeneratorHelper.GetTargetData(identifierDictionary);
            List<object> values = new List<object>(1);
            ExpressionInfo expressionInfo = CodeGeneratorHelper.GetExpressionInfo(CodeGeneratorHelper.GetReplacedStringObject(targetData), values);
            string formula = string.Format(CultureInfo.InvariantCulture, "({0})", expressionInfo.Expression);
            string nextExpressionName = _screenOutput.GetNextExpressionName();
            string expressionName = "Expression" + nextExpressionName;
            _screenOutput.AddExpression(new Dictionary<string, object>
            {
                {"Type", CodeGeneratorHelper.Formula},
                {CodeGeneratorHelper.Formula, formula},
                {ScreenOutput.Values, values},
                {"Name", expressionName}
            });

            return new Dictionary<string, object>
            {
                [CodeGeneratorHelper.ObjectKey] = new List<object> { "Expressions", expressionName },
                [CodeGeneratorHelper.PropertyKey] = new List<object> { "ResultValue" }
            };
        }

        /// <summary>
        /// Raises the string-operand flag for the whole instance. Below the root the quote-replaced
        /// text is kept as the constant, and the binary and parenthesized generators later pass it
        /// through TrimStringLiteral; at the root the text is cleaned here before being wrapped.
        /// </summary>
        private IDictionary<string, object> GenerateStringLiteralExpressionInfo(ScriptNode scriptNode)
        {
            var identifierDictionary = new Dictionary<string, object>();
            _containsStringOperand = true;
            var replacedQuotesString = CodeGeneratorHelper.ReplaceQuotesInString(scriptNode.Expression);

            identifierDictionary[CodeGeneratorHelper.ConstantValue] = replacedQuotesString;
            var parentNode = scriptNode.Parent;

            if (!(parentNode is SimpleAssignmentExpressionNode) || parentNode.Parent != null)
            {
                parentNode = scriptNode.Parent;

                if (!(parentNode is EqualsExpressionNode) || parentNode.Parent != null)
                {
                    return identifierDictionary;
                }
            }

            // Trim('"') removes every leading and trailing double quote and Replace drops every
            // single quote anywhere, so replaced text "it's" (with its double quotes) becomes its.
            replacedQuotesString = replacedQuotesString.Trim('"').Replace("'", string.Empty);
            identifierDictionary[CodeGeneratorHelper.ConstantValue] = replacedQuotesString;
            {
                object targetData = CodeGeneratorHelper.GetTargetData(identifierDictionary);
                List<object> values = new List<object>(1);
                ExpressionInfo expressionInfo = CodeGeneratorHelper.GetExpressionInfo(CodeGeneratorHelper.GetReplacedStringObject(targetData), values);
                string formula = string.Format(CultureInfo.InvariantCulture, "({0})", expressionInfo.Expression);
                string nextExpressionName = _screenOutput.GetNextExpressionName();
                string expressionName = "Expression" + nextExpressionName;
                _screenOutput.AddExpression(new Dictionary<string, object>
                {
                    {"Type", CodeGeneratorHelper.Formula},
                    {CodeGeneratorHelper.Formula, formula},
                    {ScreenOutput.Values, values},
                    {"Name", expressionName}
                });

                return new Dictionary<string, object>
                {
                    [CodeGeneratorHelper.ObjectKey] = new List<object> { "Expressions", expressionName },
                    [CodeGeneratorHelper.PropertyKey] = new List<object> { "ResultValue" }
                };
            }
        }

        /// <summary>
        /// Character literals raise the same flag and then follow exactly the string literal path,
        /// including the root-level quote stripping.
        /// </summary>
        private IDictionary<string, object> GenerateCharacterLiteralExpressionInfo(ScriptNode scriptNode)
        {
            _containsStringOperand = true;
            return GenerateStringLiteralExpressionInfo(scriptNode);
        }

        /// <summary>
        /// Converts every index expression of one bracket list and stores them in order under
        /// BracketedArgs; the stored List of dictionaries matches the IList type that
        /// GetBracketedItemsAsync tests for.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateBracketedArgumentExpressionInfoAsync(ScriptNode scriptNode)
        {
            var elementList = await GetBracketedArgumentsAsync(scriptNode).ToListAsync().ConfigureAwait(false);
            return new Dictionary<string, object>
            {
                [CodeGeneratorHelper.BracketedArgs] = elementList
            };
        }

        /// <summary>
        /// Children are generated one after another, never concurrently, so expressions registered
        /// by the indices get names in left-to-right order. Children that are not ScriptNode are
        /// skipped by OfType.
        /// </summary>
        private async IAsyncEnumerable<IDictionary<string, object>> GetBracketedArgumentsAsync(ScriptNode scriptNode)
        {
            foreach (var childNode in scriptNode.Children.OfType<ScriptNode>())
            {
                yield return await GenerateScriptNodeInfoAsync(childNode).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Passes the inner node's info through without emitting any grouping of its own. Only with
        /// exactly one child is a constant string trimmed with TrimStringLiteral; with any other
        /// child count the first child's info is returned untouched.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateParenthesizedExpressionInfoAsync(ScriptNode scriptNode)
        {
            var identifierDictionary = await GenerateScriptNodeInfoAsync(scriptNode.Children.FirstOrDefault().As<ScriptNode>()).ConfigureAwait(false);
            if (scriptNode.Children.Count != 1)
            {
                return identifierDictionary;
            }

            if (identifierDictionary != null && identifierDictionary.ContainsKey(CodeGeneratorHelper.ConstantValue))
            {
                if (identifierDictionary[CodeGeneratorHelper.ConstantValue] is string stringValue)
                {
                    identifierDictionary[CodeGeneratorHelper.ConstantValue] = CodeGeneratorHelper.TrimStringLiteral(stringValue);
                }
            }
            return identifierDictionary;
        }

        /// <summary>
        /// Expects the callee as the first child and the argument list as the second; fewer than
        /// two children, or children that are not ScriptNode, raise a code-generation exception.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateInvocationExpressionInfo(ScriptNode scriptNode)
        {
            if (scriptNode.Children.Count <= 1)
            {
                throw CodeGenerationExceptionHelper.CreateException("Invocation Expression node not in expected format",
                                                                    scriptNode,
                                                                    _screenOutput);
            }

            if (!(scriptNode.Children[0] is ScriptNode invocationExpressionNode) ||
                !(scriptNode.Children[1] is ScriptNode argumentNode))
            {
                throw CodeGenerationExceptionHelper.CreateException("InvalidOperation: Child node is not of type ScriptNode",
                                                                    scriptNode,
                                                                    _screenOutput);
            }

            // One value list is shared by both arguments, so the first argument's placeholder
            // values come before the second's in the registered expression.
            var values = new List<object>(2);
            // The callee text passes through RemoveIfStartsWith with the "$Math." prefix, ignoring
            // case, before GetExpressionFromBlockType maps it to the formula function name.
            var invocationExpressionType = invocationExpressionNode.Expression.RemoveIfStartsWith("$Math.", StringComparison.InvariantCultureIgnoreCase);
            string formula;
            // The formula shape follows the argument count: none gives the bare function, one
            // gives "F(a)", and two or more give "F(a,b)"; only the first two arguments are read.
            switch (argumentNode.Children.Count)
            {
                case 0:
                    formula = string.Format(CultureInfo.InvariantCulture,
                                            "{0}",
                                            CodeGeneratorHelper.GetExpressionFromBlockType(invocationExpressionType));
                    break;
                case 1:
                {
                    var firstExpressionInfo = await GetChildExpressionInfoAsync(argumentNode.Children[0].As<ScriptNode>(), values).ConfigureAwait(false);
                    formula = string.Format(CultureInfo.InvariantCulture,
                                            "{0}({1})",
                                            CodeGeneratorHelper.GetExpressionFromBlockType(invocationExpressionType),
                                            firstExpressionInfo.Expression);
                    break;
                }
                default:
                {
                    var firstExpressionInfo = await GetChildExpressionInfoAsync(argumentNode.Children[0].As<ScriptNode>(), values).ConfigureAwait(false);
                    var secondExpressionInfo = await GetChildExpressionInfoAsync(argumentNode.Children[1].As<ScriptNode>(), values).ConfigureAwait(false);
                    formula = string.Format(CultureInfo.InvariantCulture,
                                            "{0}({1},{2})",
                                            CodeGeneratorHelper.GetExpressionFromBlockType(invocationExpressionType),
                                            firstExpressionInfo.Expression, secondExpressionInfo.Expression);
                    break;
                }
            }

            string nextExpressionName = _screenOutput.GetNextExpressionName();
            string expressionName = "Expression" + nextExpressionName;
            _screenOutput.AddExpression(new Dictionary<string, object>
            {
                {"Type", CodeGeneratorHelper.Formula},
                {CodeGeneratorHelper.Formula, formula},
                {ScreenOutput.Values, values},
                {"Name", expressionName}
            });
            return new Dictionary<string, object>
            {
                [CodeGeneratorHelper.ObjectKey] = new List<object> { "Expressions", expressionName },
                [CodeGeneratorHelper.PropertyKey] = new List<object> { "ResultValue" }
            };
        }

        /// <summary>
        /// Generates one argument, takes its target data and flattens it into an expression,
        /// appending that argument's placeholder values to the caller's list.
        /// </summary>
        private async Task<ExpressionInfo> GetChildExpressionInfoAsync(ScriptNode argumentNodeChild, IList<object> values)
        {
            var childNodeInfo = await GenerateScriptNodeInfoAsync(argumentNodeChild).ConfigureAwait(false);
            var targetValue = CodeGeneratorHelper.GetTargetData(childNodeInfo);
            return CodeGeneratorHelper.GetExpressionInfo(CodeGeneratorHelper.GetReplacedStringObject(targetValue), values);
        }

        /// <summary>
        /// An argument node is transparent: its first child's info is returned; First throws when
        /// it has none.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateArgumentInfoAsync(ScriptNode scriptNode)
        {
            return await GenerateScriptNodeInfoAsync(scriptNode.Children.First().As<ScriptNode>()).ConfigureAwait(false);
        }

        /// <summary>
        /// The first and last children are the operands; with more than two children the middle
        /// ones are not read. The left side is generated before the right, so its sub-expressions
        /// are registered and named first, and its placeholder values precede the right side's in
        /// the shared list.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateBinaryExpressionInfo(ScriptNode scriptNode, string binaryOperatorType)
        {
            if (scriptNode.Children.Count < 2)
            {
                throw CodeGenerationExceptionHelper.CreateException("Binary expression node has less than two children",
                                                                    scriptNode,
                                                                    _screenOutput);
            }
            var leftChildNode = scriptNode.Children.FirstOrDefault().As<ScriptNode>();
            var left = await GenerateScriptNodeInfoAsync(leftChildNode).ConfigureAwait(false);
            var rightChildNode = scriptNode.Children.LastOrDefault().As<ScriptNode>();
            var right = await GenerateScriptNodeInfoAsync(rightChildNode).ConfigureAwait(false);
            // String constants have their literal quoting trimmed before flattening, so an operand
            // built from a string literal below the root enters the formula without the quotes it
            // still carries.
            if (left != null && left.ContainsKey(CodeGeneratorHelper.ConstantValue))
            {
                if (left[CodeGeneratorHelper.ConstantValue] is string leftStringValue)
                {
                    left[CodeGeneratorHelper.ConstantValue] = CodeGeneratorHelper.TrimStringLiteral(leftStringValue);
                }
            }
            if (right != null && right.ContainsKey(CodeGeneratorHelper.ConstantValue))
            {
                if (right[CodeGeneratorHelper.ConstantValue] is string rightStringValue)
                {
                    right[CodeGeneratorHelper.ConstantValue] = CodeGeneratorHelper.TrimStringLiteral(rightStringValue);
                }
            }
            var leftValue = CodeGeneratorHelper.GetTargetData(left);
            var rightValue = CodeGeneratorHelper.GetTargetData(right);
            var values = new List<object>(2);
            var leftInfo = CodeGeneratorHelper.GetExpressionInfo(CodeGeneratorHelper.GetReplacedStringObject(leftValue), values);
            // Both sides take the instance-wide flag, not a per-operand one, so one string operand
            // anywhere earlier marks both operands here as strings.
            leftInfo.IsStringOperand = _containsStringOperand;
            var rightInfo = CodeGeneratorHelper.GetExpressionInfo(CodeGeneratorHelper.GetReplacedStringObject(rightValue), values);
            rightInfo.IsStringOperand = _containsStringOperand;
            // The helper receives the right operand before the left; keep this argument order when
            // changing either side.
            var expression = CodeGeneratorHelper.GetExpressionStringFromLogicOperator(binaryOperatorType, rightInfo, leftInfo);
            // A non-null formula type is stored with the expression under FormulaType; for
            // operators where the helper returns null the entry is left out.
            var formulaType = CodeGeneratorHelper.GetFormulaTypeForLogicalBinaryOperators(binaryOperatorType);
            var nextExpressionName = _screenOutput.GetNextExpressionName();
            var expressionName = "Expression" + nextExpressionName;
            if (formulaType == null)
            {
                _screenOutput.AddExpression(new Dictionary<string, object>
                {
                    {"Type", CodeGeneratorHelper.Formula},
                    {CodeGeneratorHelper.Formula, expression},
                    {ScreenOutput.Values, values},
                    {"Name", expressionName}
                });
            }
            else
            {
                _screenOutput.AddExpression(new Dictionary<string, object>
                {
                    {"Type", CodeGeneratorHelper.Formula},
                    {CodeGeneratorHelper.Formula, expression},
                    {CodeGeneratorHelper.FormulaType, formulaType},
                    {ScreenOutput.Values, values},
                    {"Name", expressionName}
                });
            }

            return new Dictionary<string, object>
            {
                [CodeGeneratorHelper.ObjectKey] = new List<object> { "Expressions", expressionName },
                [CodeGeneratorHelper.PropertyKey] = new List<object> { "ResultValue" }
            };
        }

        /// <summary>
        /// Resolves an array element access. The base identifier is the first node in the flattened
        /// first child that is not itself an element access, so a[i][j] resolves to a. Only bracket
        /// lists owned directly by this access are collected; a bracket inside an index expression
        /// is left to that index's own generation. Global variables with a computed index get an
        /// indirect-variable table; global variables with constant indices are only registered;
        /// local variables always take the local indirect path. Null is returned when no base node
        /// is found.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateElementAccessExpressionInfo(ScriptNode scriptNode)
        {
            // Flatten is applied to the first child, which for chained accesses is itself an
            // element access; skipping those nodes reaches the innermost base.
            var childNode = scriptNode.Children.First().Flatten().FirstOrDefault(x => !(x is ElementAccessExpressionNode));
            if (childNode != null)
            {
                var bracketedListNodes = scriptNode.Flatten().OfType<BracketedArgumentListNode>().Where(child => IsChildBracket(child, scriptNode)).ToArray();
                var (bracketedElements, isIndirect) = await GetBracketedItemsAsync(bracketedListNodes, scriptNode).ConfigureAwait(false);
                var indirectValues = GetScriptNodeInfo(childNode, isIndirect, scriptNode.Expression);
                // GetScriptNodeInfo always sets ObjectType, so this lookup cannot miss.
                if (indirectValues[CodeGeneratorHelper.ObjectType].ToString() == CodeGeneratorHelper.Variables)
                {
                    if (isIndirect)
                    {
                        await UpdateIndirectDictionaryAsync(indirectValues, bracketedElements.ToArray(), scriptNode.Expression).ConfigureAwait(false);
                    }
                    else
                    {
                        // With constant indices the binding source must match the whole access
                        // text exactly; its object id is required to register the variable section
                        // and a code-generation exception is raised otherwise.
                        var variableAsSource = _bindingValue.BindingSources.FirstOrDefault(source => source.ObjectType == ObjectType.Variables &&
                                                                                                     source.ObjectFullName == scriptNode.Expression);
                        if (variableAsSource == null || !variableAsSource.ObjectId.HasValue)
                        {
                            throw CodeGenerationExceptionHelper.CreateException("BindingSource Object Id cannot be null", scriptNode, _screenOutput);
                        }
                        await CodeGeneratorHelper.PopulateVariableSectionAndGetVariableIdAsync(_screenOutput,
                                                                                               _propertyValueCache,
                                                                                               variableAsSource.ObjectId.Value,
                                                                                               variableAsSource.ObjectFullName).ConfigureAwait(false);
                    }
                }
                else
                {
                    // The local path uses the default array path, built with "0", of the base
                    // expression, stripped of its local-variable prefix, to find the local
                    // variable's binding source.
                    string defaultPath = ExpressionHelper.GetDefaultArrayPath(scriptNode.Children.First().As<ScriptNode>().ToExpressionString(), "0");
                    defaultPath = RemoveLocalVariablePrefix(defaultPath);
                    await UpdateLocalVariableIndirectDictionaryAsync(indirectValues, bracketedElements.ToArray(), defaultPath).ConfigureAwait(false);
                }

                return indirectValues;
            }

            return null;
        }

        /// <summary>
        /// Removes as many leading characters as LocalVariableKey has, without comparing them to
        /// the key, so the caller must pass a path that starts with it; a shorter string makes
        /// Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private static string RemoveLocalVariablePrefix(string variableBaseArrayPath)
        {
            var defaultVarName = variableBaseArrayPath.Substring(BindingConstants.LocalVariableKey.Length, variableBaseArrayPath.Length - BindingConstants.LocalVariableKey.Length);
            return defaultVarName;
        }

        /// <summary>
        /// Reduces each bracket list to one or more entries and reports whether any index is
        /// non-constant. One constant index adds its value; one computed index adds its dictionary
        /// and sets indirect; a multi-index list where any entry has more than one key is added
        /// whole and sets indirect; a list of single-key entries adds each constant value. Example:
        /// A[1][i] yields 1, then i's dictionary, with indirect true.
        /// </summary>
        private async Task<(IEnumerable<object>, bool)> GetBracketedItemsAsync(IEnumerable<BracketedArgumentListNode> bracketedListNode, ScriptNode scriptNode)
        {
            var isIndirect = false;
            List<object> bracketedElements = new List<object>();
            foreach (BracketedArgumentListNode bracketedArgumentListNode in bracketedListNode)
            {
                var indirectIdentifierDictionary = await GenerateScriptNodeInfoAsync(bracketedArgumentListNode).ConfigureAwait(false);
                // A bracket list whose generation gives no BracketedArgs entry, or one of another
                // type, cannot be indexed and raises a code-generation exception.
                if (!indirectIdentifierDictionary.TryGetValue(CodeGeneratorHelper.BracketedArgs, out var elementList) ||
                    !(elementList is IList<IDictionary<string, object>> list))
                {
                    throw CodeGenerationExceptionHelper.CreateException("ScriptNode does not contain a given key or the value is not of required type. Key:BracketedArgs",
                                                                        scriptNode,
                                                                        _screenOutput);
                }
                if (list.Count == 1)
                {
                    var dictionaryItem = list.First();
                    if (dictionaryItem.TryGetValue(CodeGeneratorHelper.ConstantValue, out var constantValue))
                    {
                        bracketedElements.Add(constantValue);
                    }
                    else
                    {
                        isIndirect = true;
                        bracketedElements.Add(dictionaryItem);
                    }
                }
                else if (list.Any(y => y.Count > 1))
                {
                    isIndirect = true;
                    bracketedElements.Add(list);
                }
                else if (list.All(y => y.Count == 1))
                {
                    list.ForEach(b =>
                    {
                        if (b.TryGetValue(CodeGeneratorHelper.ConstantValue, out var key))
                        {
                            bracketedElements.Add(key);
                        }
                    });
                }
                else
                {
                    // Reached only when no entry has more than one key but some entry has none; a
                    // null placeholder keeps the position in the element list.
                    bracketedElements.Add(null);
                }
            }

            return (bracketedElements, isIndirect);
        }

        /// <summary>
        /// Builds the starting reference for an element access. A base starting with "$Local.", in
        /// any case, is a local variable; anything else is a global variable. With an indirect
        /// index the name is the base identifier alone, because the tables built later refer to the
        /// base; with constant indices it is the full access text, for locals without the prefix.
        /// The target property starts as the value key.
        /// </summary>
        private static IDictionary<string, object> GetScriptNodeInfo(ScriptNode left, bool isIndirect, string parentExpression)
        {
            if (left.Expression.StartsWith("$Local.", StringComparison.OrdinalIgnoreCase))
            {
                return new Dictionary<string, object>
                {
                    [CodeGeneratorHelper.ObjectType] = CodeGeneratorHelper.LocalVariables,
                    [CodeGeneratorHelper.ObjectName] = isIndirect ? left.Expression : RemoveLocalVariablePrefix(parentExpression),
                    [CodeGeneratorHelper.TargetProperty] = new List<string> { CodeGeneratorHelper.ValueKey }
                };
            }

            return new Dictionary<string, object>
            {
                [CodeGeneratorHelper.ObjectType] = CodeGeneratorHelper.Variables,
                [CodeGeneratorHelper.ObjectName] = isIndirect ? left.Expression : parentExpression,
                [CodeGeneratorHelper.TargetProperty] = new List<string> { CodeGeneratorHelper.ValueKey }
            };
        }

        /// <summary>
        /// Builds the indirect-variable table for a global array read with computed indices and
        /// repoints the reference at it. Without a primary binding source or elements it returns,
        /// leaving the base reference from GetScriptNodeInfo in place, as it does when the number
        /// of "[" tokens in the base path differs from the number of bracket elements. Example:
        /// base "A[0,0]" has one "[" token and matches a single multi-index element.
        /// </summary>
        private async Task UpdateIndirectDictionaryAsync(IDictionary<string, object> indirectValues, object[] indirectElements, string bindingText)
        {
            if (_bindingValue == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Binding Value cannot be null in indirect binding code generation. Binding Text: " + bindingText, _screenOutput);
            }

            var primaryBindingSource = ExpressionHelper.GetPrimaryBindingSourceForIndirectArray(ObjectType.Variables, bindingText, _bindingValue.BindingSources);
            if (primaryBindingSource == null || indirectElements == null)
            {
                return;
            }

            var baseArrayPath = primaryBindingSource.ObjectFullName;
            var argsInfo = GetArgsInfo(baseArrayPath);
            if (primaryBindingSource.PropertyFullName != null)
            {
                // The binding source's property path, when present, replaces the default value key
                // as the property read from the resolved element.
                indirectValues[CodeGeneratorHelper.TargetProperty] = new List<string> { primaryBindingSource.PropertyFullName };
            }
            if (argsInfo.Item1.Count != indirectElements.Length)
            {
                return;
            }

            IDictionary<string, object> variableTable = null;
            if (!primaryBindingSource.ObjectId.HasValue)
            {
                throw CodeGenerationExceptionHelper.CreateException("Object Id of bindingSource cannot be null during code generation. Binding Text: " + bindingText, _screenOutput);
            }

            PropertyInfoCollection propInfoCollection = await _propertyValueCache.GetPropertiesAsync(primaryBindingSource.ObjectType, primaryBindingSource.ObjectId.Value, primaryBindingSource.ScreenId).ConfigureAwait(false)
                                                        ?? throw new ObjectNotFoundException(primaryBindingSource.ObjectId.Value, primaryBindingSource.ObjectType);
            // The root variable's Id becomes the first VarId in the chain; when the property is
            // missing, 0 is used.
            object parentVarId = propInfoCollection.TryGetPropertyValue<long>(CodeGeneratorHelper.Id, out long rootVarId) ? rootVarId : 0L;

            // Elements and their "[" token positions are walked from the last bracket to the
            // first. Each computed index builds a table whose VarId is the previous table, or the
            // root id for the first one, so tables nest. Example: A[i][j] builds j's table on the
            // root id, then i's table around it, and i's table is the result. Constant elements
            // match neither case and leave the chain unchanged.
            foreach ((object element, int index) in indirectElements.Reverse().Zip(argsInfo.Item1.Reverse(), (x, y) => (x, y)))
            {
                switch (element)
                {
                    case IDictionary<string, object> dictionaryItem:
                        variableTable = await GetArrayIndirectDictionaryAsync(parentVarId,
                                                                              propInfoCollection,
                                                                              index,
                                                                              dictionaryItem,
                                                                              argsInfo.Item2,
                                                                              baseArrayPath,
                                                                              primaryBindingSource.ScreenId).ConfigureAwait(false);
                        parentVarId = variableTable;
                        break;
                    case IList<IDictionary<string, object>> dictionaryItems:
                        variableTable = await GetMultiDimensionIndirectDictionaryAsync(parentVarId,
                                                                                         index,
                                                                                         dictionaryItems,
                                                                                         argsInfo.Item2,
                                                                                         propInfoCollection,
                                                                                         baseArrayPath,
                                                                                         primaryBindingSource.ScreenId).ConfigureAwait(false);
                        parentVarId = variableTable;
                        break;
                }
            }

            // When every element was constant no table was built, and the indirect path cannot
            // continue.
            if (variableTable == null)
            {
                throw new InvalidDataException("Variable Information not found.");
            }

            // The name counts from the current variable list, e.g. with three variables already
            // present the table is named _IndirectVariable4, and the reference is then pointed at
            // it as a global variable.
            string variableName = "_IndirectVariable" + (_screenOutput.Variables.Count + 1).ConvertToString();
            variableTable.Add("Name", variableName);
            _screenOutput.Variables.Add(variableTable);
            indirectValues[CodeGeneratorHelper.ObjectType] = CodeGeneratorHelper.Variables;
            indirectValues[CodeGeneratorHelper.ObjectName] = variableName;
        }

        /// <summary>
        /// Resolves a local array with computed indices. The binding source must be a local
        /// variable whose name equals the base path or starts with the base path followed by "[",
        /// and it must have an object id; unlike the global path, a missing source or element list
        /// throws. Only the first bracket element selects the shape passed to the helper: a
        /// multi-index list is converted entry by entry, a single computed index becomes a one-item
        /// list, and otherwise the elements are passed as they are.
        /// </summary>
        private async Task UpdateLocalVariableIndirectDictionaryAsync(IDictionary<string, object> indirectValues, object[] indirectElements, string baseArrayPath)
        {
            if (_bindingValue == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Binding Value cannot be null in indirect binding code generation", _screenOutput);
            }

            var localVariableSource = _bindingValue.BindingSources.FirstOrDefault(source => source.ObjectType == ObjectType.LocalVariables &&
                                                                                            (source.ObjectFullName == baseArrayPath ||
                                                                                             source.ObjectFullName.StartsWith(baseArrayPath + "[", StringComparison.InvariantCulture)));
            if (localVariableSource == null || indirectElements == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("BindingSource is null or Indirect elements is null", _screenOutput);
            }

            if (localVariableSource.PropertyFullName != null)
            {
                indirectValues[CodeGeneratorHelper.TargetProperty] = new List<string> { localVariableSource.PropertyFullName };
            }

            if (!localVariableSource.ObjectId.HasValue)
            {
                throw CodeGenerationExceptionHelper.CreateException("BindingSource Object Id cannot be null", _screenOutput);
            }

            if (indirectElements.FirstOrDefault() is IList<IDictionary<string, object>> elementList)
            {
                var dictionaryItems = ProcessElementList(elementList);
                await BindingGeneratorHelper.PopulateIndirectLocalVariableSectionAsync(indirectValues,
                                                                                       _screenOutput,
                                                                                       localVariableSource.ObjectId.Value,
                                                                                       baseArrayPath,
                                                                                       LocalVariableService,
                                                                                       dictionaryItems).ConfigureAwait(false);
            }
            else if (indirectElements.FirstOrDefault() is IDictionary<string, object> dictionaryItemForVar)
            {
                var simpleIndexForVar = new List<object> { GetIndexValue(dictionaryItemForVar) };
                await BindingGeneratorHelper.PopulateIndirectLocalVariableSectionAsync(indirectValues,
                                                                                       _screenOutput,
                                                                                       localVariableSource.ObjectId.Value,
                                                                                       baseArrayPath,
                                                                                       LocalVariableService,
                                                                                       simpleIndexForVar).ConfigureAwait(false);
            }
            else
            {
                await BindingGeneratorHelper.PopulateIndirectLocalVariableSectionAsync(indirectValues,
                                                                                       _screenOutput,
                                                                                       localVariableSource.ObjectId.Value,
                                                                                       baseArrayPath,
                                                                                       LocalVariableService,
                                                                                       indirectElements).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Turns one index entry into what the local variable helper consumes. Null stays null, a
        /// constant yields its raw value, and a reference with object type, name and target
        /// property is rebuilt as an object/property pair such as [LocalVariables, name] with its
        /// properties. Any other dictionary, such as an existing Expressions reference, is returned
        /// unchanged.
        /// </summary>
        private static object GetIndexValue(IDictionary<string, object> dict)
        {
            if (dict == null)
            {
                return null;
            }

            if (dict.TryGetValue(BindingConstants.ConstantValue, out object val))
            {
                return val;
            }

            if (!dict.TryGetValue(CodeGeneratorHelper.ObjectType, out var objectType))
                return dict;
            if (!dict.TryGetValue(CodeGeneratorHelper.ObjectName, out var objectName))
                return dict;
            if (!dict.TryGetValue(CodeGeneratorHelper.TargetProperty, out var targetProperties))
                return dict;
            var indexDictionary = new Dictionary<string, object>();
            indexDictionary.Add(CodeGeneratorHelper.ObjectKey, new[] { objectType, objectName });
            indexDictionary.Add(CodeGeneratorHelper.PropertyKey, targetProperties);
            return indexDictionary;
        }

        /// <summary>
        /// Applies GetIndexValue to every entry, keeping the index order of the multi-index list.
        /// </summary>
        private static List<object> ProcessElementList(IList<IDictionary<string, object>> list)
        {
            return list.Select(GetIndexValue).ToList();
        }

        /// <summary>
        /// Resolves an identifier or member access against the binding sources; both the binding
        /// value and a non-empty source list are required. For a Source-type binding whose node
        /// sits directly under a top-level assignment or equals node, the reference is wrapped in a
        /// registered "(E)" expression; otherwise the plain reference is returned for the parent to
        /// use.
        /// </summary>
        private async Task<IDictionary<string, object>> GenerateBindingExpressionInfoAsync(ScriptNode scriptNode)
        {
            if (_bindingValue == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Binding Value cannot be null in binding code generation", scriptNode, _screenOutput);
            }

            var bindingSources = _bindingValue.BindingSources;
            if (bindingSources == null || bindingSources.Count == 0)
            {
                throw CodeGenerationExceptionHelper.CreateException("BindingSource cannot be null or empty", scriptNode, _screenOutput);
            }

            var luaDictionary = await GetLuaDictionaryForScriptNodeAsync(scriptNode, bindingSources).ConfigureAwait(false);
            if ((_bindingValue.BindingType == BindingType.Source) &&
                ((scriptNode.Parent is SimpleAssignmentExpressionNode) && scriptNode.Parent.Parent == null ||
                 (scriptNode.Parent is EqualsExpressionNode) && scriptNode.Parent.Parent == null))
            {
                var targetData = CodeGeneratorHelper.GetTargetData(luaDictionary);
                var values = new List<object>(1);
                var expression = CodeGeneratorHelper.GetExpressionInfo(CodeGeneratorHelper.GetReplacedStringObject(targetData), values).Expression;
                expression = string.Format(CultureInfo.InvariantCulture, "({0})", expression);
                string formula = expression;
                string nextExpressionName = _screenOutput.GetNextExpressionName();
                string expressionName = "Expression" + nextExpressionName;
                _screenOutput.AddExpression(new Dictionary<string, object>
                {
                    {"Type", CodeGeneratorHelper.Formula},
                    {CodeGeneratorHelper.Formula, formula},
                    {ScreenOutput.Values, values},
                    {"Name", expressionName}
                });

                return new Dictionary<string, object>
                {
                    [CodeGeneratorHelper.ObjectKey] = new List<object> { "Expressions", expressionName },
                    [CodeGeneratorHelper.PropertyKey] = new List<object> { "ResultValue" }
                };
            }
            return luaDictionary;
        }

        /// <summary>
        /// Text recognised as an indirect array access goes through the element-access path. Other
        /// text is matched to one binding source; when that source has a property path and its
        /// resolved type is STRING, the string-operand flag is raised before the reference is
        /// built. Without a property path the type lookup is skipped.
        /// </summary>
        private async Task<IDictionary<string, object>> GetLuaDictionaryForScriptNodeAsync(ScriptNode scriptNode, ICollection<BindingSource> bindingSources)
        {
            var scriptNodeBindingType = ConverterFunctions.GetBindingTypeFromExpressionPrefix(scriptNode.Expression);
            if (BindingHelper.IsArrayIndirect(scriptNode.Expression))
            {
                return await GetArrayIndirectInfoForSimpleMemberAccessNode(scriptNode, bindingSources, scriptNodeBindingType).ConfigureAwait(false);
            }

            var bindingSource = GetMappedBindingSource(bindingSources, scriptNode.Expression);

            if (bindingSource?.PropertyFullName == null)
            {
                return await GetBindingSourceDictionaryAsync(bindingSource).ConfigureAwait(false);
            }

            var (type, _) = await ExpressionHelper.GetTypeFromBindingSource(_propertyValueCache, bindingSource, scriptNodeBindingType).ConfigureAwait(false);
            if (type == PrimitiveType.STRING)
            {
                _containsStringOperand = true;
            }

            return await GetBindingSourceDictionaryAsync(bindingSource).ConfigureAwait(false);
        }

        /// <summary>
        /// Reuses the element-access generation and then requires its result to carry both
        /// ObjectType and ObjectName. The target property defaults to an empty list when absent.
        /// The primary source is found from the node text read with the binding value's type, but
        /// the node's own prefix-derived type decides whether the variable section is populated
        /// (everything except Target) and how the string type is resolved.
        /// </summary>
        private async Task<IDictionary<string, object>> GetArrayIndirectInfoForSimpleMemberAccessNode(ScriptNode scriptNode,
                                                                                                      ICollection<BindingSource> bindingSources,
                                                                                                      BindingType bindingType)
        {
            var dic = await GenerateElementAccessExpressionInfo(scriptNode).ConfigureAwait(false);
            if (!dic.TryGetValue(CodeGeneratorHelper.ObjectType, out var objectType) || objectType == null || !dic.TryGetValue(CodeGeneratorHelper.ObjectName, out var objectName) || objectName == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("The keys ObjectType or ObjectName are not present in the dictionary",
                                                                    scriptNode,
                                                                    _screenOutput);
            }

            IList<string> target = new List<string>();
            if (dic.TryGetValue(CodeGeneratorHelper.TargetProperty, out var targetProperty) && targetProperty is IList<string> propertyList)
            {
                target = propertyList;
            }

            if (_bindingValue == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Binding Value cannot be null in binding code generation", scriptNode, _screenOutput);
            }

            var bindingSourceInfo = ExpressionHelper.GetBindingSourceInfo(scriptNode.Expression, _bindingValue.BindingType);
            var bindingSource = ExpressionHelper.GetPrimaryBindingSourceForIndirectArray(bindingSourceInfo.ObjectType, bindingSourceInfo.ObjectFullName, bindingSources);
            if (bindingSource == null)
            {
                throw new BindingException("BindingSource is null");
            }

            if (bindingSource.ObjectId.HasValue && bindingType != BindingType.Target)
            {
                await CodeGeneratorHelper.PopulateVariableSectionAndGetVariableIdAsync(_screenOutput,
                                                                                       _propertyValueCache,
                                                                                       bindingSource.ObjectId.Value,
                                                                                       bindingSource.ObjectFullName).ConfigureAwait(false);
            }

            {
                // A string-typed element raises the shared flag, so binary expressions built later
                // treat their operands as strings.
                var (type, _) = await ExpressionHelper.GetTypeFromBindingSource(_propertyValueCache, bindingSource, bindingType).ConfigureAwait(false);
                if (type == PrimitiveType.STRING)
                {
                    _containsStringOperand = true;
                }
                return new Dictionary<string, object>
                {
                    [CodeGeneratorHelper.ObjectType] = objectType.ToString(),
                    [CodeGeneratorHelper.ObjectName] = objectName.ToString(),
                    [CodeGeneratorHelper.TargetProperty] = target
                };
            }
        }

        /// <summary>
        /// Guards the binding value before the core lookup, which reads its binding type.
        /// </summary>
        private BindingSource GetMappedBindingSource(IEnumerable<BindingSource> bindingSources, string scriptNodeExpression)
        {
            if (_bindingValue == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("Binding Value cannot be null in binding code generation. ScriptNode Expression: " + scriptNodeExpression, _screenOutput);
            }

            return GetMappedBindingSourceCore(bindingSources, scriptNodeExpression);
        }

        /// <summary>
        /// For global and local variables, an array path containing "[" is first replaced by its
        /// default array path built with "0". A source then matches in one of two ways: same object
        /// type, object name and property; or an object name equal to the joined object and
        /// property names with the value key or no property. The second alternative does not
        /// compare object types.
        /// </summary>
        private BindingSource GetMappedBindingSourceCore(IEnumerable<BindingSource> bindingSources, string scriptNodeExpression)
        {
            var bindingSourceInfo = ExpressionHelper.GetBindingSourceInfo(scriptNodeExpression, _bindingValue.BindingType);
            if ((bindingSourceInfo.ObjectType == ObjectType.Variables || bindingSourceInfo.ObjectType == ObjectType.LocalVariables) &&
                bindingSourceInfo.ObjectFullName.Contains('['))
            {
                bindingSourceInfo.ObjectFullName = ExpressionHelper.GetDefaultArrayPathOrSame(bindingSourceInfo.ObjectFullName, "0");
            }

            string bindingSourceInfoObjectFullName = string.IsNullOrEmpty(bindingSourceInfo.PropertyFullName)
                                                         ? bindingSourceInfo.ObjectFullName
                                                         : PropertyExtensions.JoinPropertyNames(bindingSourceInfo.ObjectFullName, bindingSourceInfo.PropertyFullName);
            return bindingSources.FirstOrDefault(source => AreObjectTypesMatching(source, bindingSourceInfo) && source.ObjectFullName == bindingSourceInfo.ObjectFullName &&
                                                           source.PropertyFullName == bindingSourceInfo.PropertyFullName
                                                           ||
                                                           source.ObjectFullName == bindingSourceInfoObjectFullName &&
                                                           (source.PropertyFullName == CodeGeneratorHelper.ValueKey || source.PropertyFullName == null));
        }

        /// <summary>
        /// Types match when equal; in addition, a Screen reference accepts a Screen, PopupScreen or
        /// Report source.
        /// </summary>
        private static bool AreObjectTypesMatching(BindingSource source, BindingSourceInfo bindingSourceInfo)
        {
            bool matching = source.ObjectType == bindingSourceInfo.ObjectType;
            if (!matching)
            {
                matching = bindingSourceInfo.ObjectType == ObjectType.Screen &&
                           source.ObjectType is ObjectType.Screen or ObjectType.PopupScreen or ObjectType.Report;
            }

            return matching;
        }

        /// <summary>
        /// Builds the object/property reference for one binding source by object type; the
        /// variable, local variable and Alarm2 cases also register the variable in the screen
        /// output. Any type not listed raises a code-generation exception naming the type.
        /// </summary>
        private async Task<IDictionary<string, object>> GetBindingSourceDictionaryAsync(BindingSource bindingSource)
        {
            switch (bindingSource.ObjectType)
            {
                case ObjectType.Variable:
                    return await GetVariablePropertiesAsync(bindingSource).ConfigureAwait(false);
                case ObjectType.Source:
                    return GetTargetProperties(bindingSource);
                case ObjectType.ReportGraphic:
                    return GetGraphicObjectProperties(bindingSource);
                case ObjectType.Report:
                    return GetMasterScreenProperties(bindingSource);
                case ObjectType.Screen:
                case ObjectType.PopupScreen:
                    return GetScreenProperties(bindingSource);
                case ObjectType.Alarm:
                    return GetAllAlarmProperties(bindingSource);
                case ObjectType.DataSamplingAlarm:
                case ObjectType.DataInputAlarm:
                    return GetAlarmGroupProperties(bindingSource);
                case ObjectType.Alarm2:
                    return await GetAlarmPropertiesAsync(bindingSource).ConfigureAwait(false);
                case ObjectType.OperationLog:
                    return GetOperationLogProperties(bindingSource);
                case ObjectType.Logging:
                    return GetLoggingProperties(bindingSource);
                case ObjectType.Recipe:
                    return GetRecipeControlProperties(bindingSource);
                case ObjectType.RecipeIngredient:
                    return GetIngredientProperties(bindingSource);
                case ObjectType.LocalVariables:
                    return await GetLocalVariablePropertiesAsync(bindingSource).ConfigureAwait(false);
                case ObjectType.Equipment:
                    return GetEquipmentProperties(bindingSource);
                default:
                    throw CodeGenerationExceptionHelper.CreateException(
                        $"Not a supported binding source object type {bindingSource.ObjectType}",
                        _screenOutput);
            }
        }

        /// <summary>
        /// The ingredient name must have exactly three dot-separated parts, e.g. "R.G.I" registers
        /// an ingredient entry with R, G and I, and any other count throws with the actual part
        /// count. The reference points at the full name under "Recipes" with the property path
        /// split on dots.
        /// </summary>
        private IDictionary<string, object> GetIngredientProperties(BindingSource bindingSource)
        {
            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("propertyFullName cannot be null",
                                                                    _screenOutput);
            }

            var objectFullName = bindingSource.ObjectFullName;
            var objectNameArray = objectFullName.Split('.');
            if (objectNameArray.Length != 3)
            {
                throw CodeGenerationExceptionHelper.CreateException(
                    $"ObjectFullName does not contain the required parts. ObjectFullName: {objectFullName}, Actual Parts: {objectNameArray.Length}, Expected Parts: {3}",
                    _screenOutput);
            }
            _screenOutput.AddRecipe(new RecipeIngredientInfo(objectFullName, bindingSource.ObjectType.ToString(),
                                                             objectNameArray[0], objectNameArray[1], objectNameArray[2]));
            var propertyFullNameArray = propertyFullName.Split('.');
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> {"Recipes", objectFullName } },
                { CodeGeneratorHelper.PropertyKey, propertyFullNameArray }
            };
        }

        /// <summary>
        /// Registers a recipe control entry for the object and returns a reference under "Recipes"
        /// with the dotted property path split into segments; a missing property path throws.
        /// </summary>
        private IDictionary<string, object> GetRecipeControlProperties(BindingSource bindingSource)
        {
            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("propertyFullName cannot be null",
                                                                    _screenOutput);
            }

            var objectFullName = bindingSource.ObjectFullName;
            _screenOutput.AddRecipe(new RecipeControlInfo(objectFullName, bindingSource.ObjectType.ToString(), 1));
            var propertyFullNameArray = propertyFullName.Split('.');
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> {"Recipes", objectFullName } },
                { CodeGeneratorHelper.PropertyKey, propertyFullNameArray }
            };
        }

        /// <summary>
        /// Global variable reference: the property path is split on dots, or defaults to the value
        /// key when absent, and the variable is registered in the screen output's variable section
        /// by its object id before the reference is returned.
        /// </summary>
        private async Task<IDictionary<string, object>> GetVariablePropertiesAsync(BindingSource bindingSource)
        {
            if (!bindingSource.ObjectId.HasValue)
            {
                throw CodeGenerationExceptionHelper.CreateException("ObjectId of BindingSource cannot be null in code generation",
                                                                    _screenOutput);
            }

            var objectFullName = bindingSource.ObjectFullName;
            var propertyFullName = bindingSource.PropertyFullName;
            var variablePropertyNameArray = propertyFullName == null ? new[] { CodeGeneratorHelper.ValueKey } : propertyFullName.Split('.');
            await CodeGeneratorHelper.PopulateVariableSectionAndGetVariableIdAsync(_screenOutput,
                                                                                   _propertyValueCache,
                                                                                   bindingSource.ObjectId.Value,
                                                                                   objectFullName).ConfigureAwait(false);
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> { "Variables", objectFullName } },
                { CodeGeneratorHelper.PropertyKey, variablePropertyNameArray }
            };
        }

        /// <summary>
        /// Local variable counterpart of GetVariablePropertiesAsync; registration goes through the
        /// local variable helper with the lazily created service, the generation context and the
        /// screen id.
        /// </summary>
        private async Task<IDictionary<string, object>> GetLocalVariablePropertiesAsync(BindingSource bindingSource)
        {
            if (!bindingSource.ObjectId.HasValue)
            {
                throw CodeGenerationExceptionHelper.CreateException("ObjectId of BindingSource cannot be null in code generation",
                                                                    _screenOutput);
            }

            var objectFullName = bindingSource.ObjectFullName;
            var propertyFullName = bindingSource.PropertyFullName;
            var propertyFullNameArray = propertyFullName == null ? new[] { CodeGeneratorHelper.ValueKey } : propertyFullName.Split('.');

            await BindingGeneratorHelper.PopulateLocalVariableSectionAndGetVariableIdAsync(
                _screenOutput, bindingSource.ObjectId.Value, objectFullName,
                propertyFullName, LocalVariableService,
                _codeGenerationContext, _screenId).ConfigureAwait(false);

            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> { "LocalVariables", objectFullName } },
                { CodeGeneratorHelper.PropertyKey, propertyFullNameArray }
            };
        }

        /// <summary>
        /// Created once from the service factory with the context's store info and the screen id,
        /// then reused for every later local variable in this generator.
        /// </summary>
        private ILocalVariableService LocalVariableService => _localVariableService ?? (_localVariableService = _serviceFactory.GetService<ILocalVariableService>(
                                                                                            _codeGenerationContext.StoreInfo,
                                                                                            _screenId));
        /// <summary>
        /// The first segment of the property path names the target configuration and the rest is
        /// split on dots: "T1.A.B" gives target T1 and properties A, B. Without a dot the target is
        /// null and the whole text is the single property, because IndexOf gives -1 and
        /// Substring(0) keeps everything.
        /// </summary>
        private static IDictionary<string, object> GetTargetProperties(BindingSource bindingSource)
        {
            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw new InvalidOperationException("propertyFullName cannot be null");
            }

            int indexOfTargetPath = propertyFullName.IndexOf('.');
            string targetPath = indexOfTargetPath == -1 ? null : propertyFullName.Substring(0, indexOfTargetPath);
            propertyFullName = propertyFullName.Substring(indexOfTargetPath + 1);
            var propertyFullNameArray = propertyFullName.Split('.');
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> { "TargetConfigurations", targetPath } },
                { CodeGeneratorHelper.PropertyKey, propertyFullNameArray }
            };
        }

        /// <summary>
        /// The equipment name is the second dot segment of the object name, e.g. "A.B.C" gives B; a
        /// name with no dot throws IndexOutOfRangeException. The property path defaults to the
        /// value key.
        /// </summary>
        private static IDictionary<string, object> GetEquipmentProperties(BindingSource bindingSource)
        {
            var equipmentName = bindingSource.ObjectFullName.Split('.')[1];
            var variablePropertyNameArray = bindingSource.PropertyFullName == null ? new[] { CodeGeneratorHelper.ValueKey } : bindingSource.PropertyFullName.Split('.');
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> { "Equipments", equipmentName } },
                { CodeGeneratorHelper.PropertyKey, variablePropertyNameArray }
            };
        }

        /// <summary>
        /// Graphic objects are referenced under "Container" by full name, with properties from
        /// GetObjectProperties.
        /// </summary>
        private static IDictionary<string, object> GetGraphicObjectProperties(BindingSource bindingSource)
        {
            string graphicObjectFullName = bindingSource.ObjectFullName;
            var graphicPropertyNameArray = CodeGeneratorHelper.GetObjectProperties(bindingSource.PropertyFullName);
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> { "Container", graphicObjectFullName } },
                { CodeGeneratorHelper.PropertyKey, graphicPropertyNameArray }
            };
        }

        /// <summary>
        /// When a property path exists, its first segment is decoded by GetMasterScreenBindingInfo
        /// into the object to address and the property to read, and both replace the originals.
        /// Without a property path the object name stays and the property list is null.
        /// </summary>
        private static IDictionary<string, object> GetMasterScreenProperties(BindingSource bindingSource)
        {
            var propertyString = bindingSource.PropertyFullName?.Split('.');
            string masterScreenName = bindingSource.ObjectFullName;
            if (propertyString != null && propertyString.Length > 0)
            {
                var (reportObjectName, property) = MasterScreenBindingScriptGenerator.GetMasterScreenBindingInfo(propertyString[0]);
                masterScreenName = reportObjectName;
                propertyString[0] = property;
            }
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> { "Container", masterScreenName } },
                { CodeGeneratorHelper.PropertyKey, propertyString }
            };
        }

        /// <summary>
        /// The object path starts at "Parent" and adds the screen name except for popup screens. A
        /// property path beginning with "Parent" and having more segments is rewritten by
        /// GetUpdatedScreenPropertyNames.
        /// </summary>
        private static IDictionary<string, object> GetScreenProperties(BindingSource bindingSource)
        {
            var objectName = new List<string> { "Parent" };
            if (bindingSource.ObjectType != ObjectType.PopupScreen)
            {
                objectName.Add(bindingSource.ObjectFullName);
            }
            IList<object> propertyNameArray = bindingSource.PropertyFullName.Split('.');
            if (propertyNameArray != null && propertyNameArray.Count > 1 &&
                propertyNameArray[0].ToString() == "Parent")
            {
                propertyNameArray = CodeGeneratorHelper.GetUpdatedScreenPropertyNames(propertyNameArray);
            }
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, objectName },
                { CodeGeneratorHelper.PropertyKey, propertyNameArray }
            };
        }

        /// <summary>
        /// All-alarm properties address the single "Alarm" object, so the whole dotted property
        /// path is the reference.
        /// </summary>
        private static IDictionary<string, object> GetAllAlarmProperties(BindingSource bindingSource)
        {
            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw new InvalidOperationException("propertyFullName cannot be null");
            }

            var propertyFullNameArray = propertyFullName.Split('.');
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> { "Alarm" } },
                { CodeGeneratorHelper.PropertyKey, propertyFullNameArray }
            };
        }

        /// <summary>
        /// The property ExportData.FolderName, in any case, is mapped to
        /// ExportData.OutputFolderName before splitting; every other path passes unchanged.
        /// </summary>
        private static IDictionary<string, object> GetOperationLogProperties(BindingSource bindingSource)
        {
            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw new InvalidOperationException("propertyFullName cannot be null");
            }
            if (string.Compare(propertyFullName, "ExportData.FolderName", StringComparison.OrdinalIgnoreCase) == 0)
            {
                propertyFullName = "ExportData.OutputFolderName";
            }
            var propertyFullNameArray = propertyFullName.Split('.');
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> { "OperationLog"} },
                { CodeGeneratorHelper.PropertyKey, propertyFullNameArray }
            };
        }

        /// <summary>
        /// The group's object name becomes the first property segment under "Alarm": object DS1
        /// with property Enabled gives DS1, Enabled. Missing property or object names throw.
        /// </summary>
        private static IDictionary<string, object> GetAlarmGroupProperties(BindingSource bindingSource)
        {
            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw new InvalidOperationException("propertyFullName cannot be null");
            }
            var objectFullName = bindingSource.ObjectFullName;
            if (objectFullName == null)
            {
                throw new InvalidOperationException("objectFullName cannot be null");
            }
            propertyFullName = objectFullName + '.' + propertyFullName;
            return new Dictionary<string, object>
            {
                {CodeGeneratorHelper.ObjectKey, new List<string> {"Alarm"}},
                {CodeGeneratorHelper.PropertyKey, propertyFullName.Split('.')}
            };
        }

        /// <summary>
        /// The object name needs at least two dots. Its last segment is prefixed to the property
        /// path with no separator, and the text between the first and last dot becomes the variable
        /// name: object "P.V.N" with property ".Value" gives N, Value on variable V. The variable
        /// registered is the first source of the alarm's VariableName binding, so that binding must
        /// have a source with an id.
        /// </summary>
        private async Task<IDictionary<string, object>> GetAlarmPropertiesAsync(BindingSource bindingSource)
        {
            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("propertyFullName cannot be null", _screenOutput);
            }
            var objectFullName = bindingSource.ObjectFullName;
            if (objectFullName == null)
            {
                throw CodeGenerationExceptionHelper.CreateException("objectFullName cannot be null", _screenOutput);
            }
            var indexOfTargetPath = objectFullName.LastIndexOf('.');
            if (indexOfTargetPath == -1)
            {
                throw CodeGenerationExceptionHelper.CreateException($"Object name is not in the expected format. ObjectFullName: {objectFullName}",
                                                                    _screenOutput);
            }
            propertyFullName = objectFullName.Substring(indexOfTargetPath + 1) + propertyFullName;

            var indexOfPath = objectFullName.IndexOf('.');
            if (indexOfPath == -1 || indexOfPath >= indexOfTargetPath)
            {
                throw CodeGenerationExceptionHelper.CreateException($"Object name is not in the expected format. ObjectFullName: {objectFullName}",
                                                                    _screenOutput);
            }
            objectFullName = objectFullName.Substring(indexOfPath + 1, indexOfTargetPath - indexOfPath - 1);
            var propertyFullNameArray = propertyFullName.Split('.');
            // A missing object id throws before the properties are loaded; an id with no stored
            // object throws ObjectNotFoundException.
            var variable = await _propertyValueCache.GetPropertiesAsync(ObjectType.Alarm2, bindingSource.ObjectId ?? throw CodeGenerationExceptionHelper.CreateException("ObjectId of BindingSource cannot be null in code generation",
                                                                                                                                                                                                            _screenOutput)).ConfigureAwait(false);
            if (variable == null)
            {
                throw new ObjectNotFoundException(bindingSource.ObjectId.Value, bindingSource.ObjectType);
            }
            if (!variable.TryGetPropertyValue<BindingValue>(CodeGeneratorHelper.VariableName, out var variableNameValue))
            {
                throw CodeGenerationExceptionHelper.CreateException("VariableName key is not found", _screenOutput);
            }
            var variableAsSource = variableNameValue.BindingSources.FirstOrDefault();
            if (variableAsSource == null || !variableAsSource.ObjectId.HasValue)
            {
                throw CodeGenerationExceptionHelper.CreateException("variableAsSource cannot be null",
                                                                    _screenOutput);
            }
            await CodeGeneratorHelper.PopulateVariableSectionAndGetVariableIdAsync(_screenOutput,
                                                                                   _propertyValueCache,
                                                                                   variableAsSource.ObjectId.Value,
                                                                                   objectFullName).ConfigureAwait(false);
            return new Dictionary<string, object>
            {
                { CodeGeneratorHelper.ObjectKey, new List<string> { "Variables", objectFullName } },
                { CodeGeneratorHelper.PropertyKey, propertyFullNameArray }
            };
        }

        /// <summary>
        /// Drops the first property segment and prefixes the object name: object L1 with property
        /// X.Y.Z gives L1, Y, Z under "Logging"; a property without a dot is kept whole, as L1, X.
        /// </summary>
        private static IDictionary<string, object> GetLoggingProperties(BindingSource bindingSource)
        {
            var propertyFullName = bindingSource.PropertyFullName;
            if (propertyFullName == null)
            {
                throw new InvalidOperationException("propertyFullName cannot be null");
            }

            int indexOfPath = propertyFullName.IndexOf('.');
            propertyFullName = indexOfPath == -1 ? propertyFullName : propertyFullName.Substring(indexOfPath + 1);

            propertyFullName = bindingSource.ObjectFullName + '.' + propertyFullName;
            var propertyFullNameArray = propertyFullName.Split('.');
            return new Dictionary<string, object>
            {
                {CodeGeneratorHelper.ObjectKey, new List<string> {"Logging"}},
                {CodeGeneratorHelper.PropertyKey, propertyFullNameArray}
            };
        }

        /// <summary>
        /// Walks up from a bracket list and returns true when the access node is reached before any
        /// other bracket list, so an index nested inside another index does not count. Reaching the
        /// top of the tree returns false.
        /// </summary>
        private static bool IsChildBracket(ScriptNode childNode, ScriptNode scriptNode)
        {
            while (childNode?.Parent != null)
            {
                if (childNode.Parent.Equals(scriptNode))
                {
                    return true;
                }

                if (childNode.Parent is BracketedArgumentListNode)
                {
                    return false;
                }

                childNode = childNode.Parent.As<ScriptNode>();
            }

            return false;
        }

        /// <summary>
        /// One level of an indirect-variable table. VarId holds either a numeric id or the next
        /// inner table, which is how nested indices chain. Offset is the index element's target
        /// data, Boundary the id distance between neighbouring elements, and Range the index
        /// bounds.
        /// </summary>
        private static IDictionary<string, object> CreateIndirectVariableData(object varId, IDictionary<string, object> offset, IDictionary<string, object> range, long boundary = 0)
        {
            return new Dictionary<string, object>
            {
                [CodeGeneratorHelper.VarId] = varId,
                [CodeGeneratorHelper.Offset] = CodeGeneratorHelper.GetTargetData(offset),
                [CodeGeneratorHelper.Boundary] = boundary,
                [CodeGeneratorHelper.Range] = range
            };
        }

        /// <summary>
        /// Returns the path tokens and the positions of each "[" token: "A[0].B[0]" gives A, [, 0,
        /// ], ., B, [, 0, ] with positions 1 and 6. Those positions pair with bracket elements and
        /// locate index values.
        /// </summary>
        private static Tuple<IList<int>, IList<string>> GetArgsInfo(string target)
        {
            var argsInfo = ArrayPatternRegEx.Split(target).Where(x => !string.IsNullOrEmpty(x)).ToArray();
            var splitIndices = new List<int>();
            for (int i = 0; i < argsInfo.Length; i++)
            {
                var arg = argsInfo[i];
                if (arg == "[")
                {
                    splitIndices.Add(i);
                }
            }

            return new Tuple<IList<int>, IList<string>>(splitIndices, argsInfo);
        }

        /// <summary>
        /// The token at index is a "[" or "," and the token after it is the index value. The parent
        /// array is the text of the tokens before parentIndex, and its Dimension property is
        /// required. Comma-separated dimensions are picked by (index - parentIndex) / 2, because
        /// index tokens alternate with commas. The boundary is computed further down.
        /// </summary>
        private async Task<(long, DimensionRange)> GetBoundaryAndRangeInfoAsync(string varName, int index, int parentIndex, IEnumerable<string> argsInfo, Guid? screenId)
        {
            var varPropInfoCollection = await _propertyValueCache.GetPropertiesByNameAsync(ObjectType.Variables, varName).ConfigureAwait(false)
                                        ?? throw CodeGenerationExceptionHelper.CreateException($"Variable {varName} is not found", _screenOutput);
            var argsInfoClone = argsInfo.ToList();
            var parentArray = string.Join(string.Empty, argsInfoClone.Take(parentIndex));
            var parentArrayValueCollection = await _propertyValueCache.GetPropertiesByNameAsync(ObjectType.Variables, parentArray).ConfigureAwait(false)
                                             ?? throw CodeGenerationExceptionHelper.CreateException($"Parent Array variable {parentArray} is not found", _screenOutput);
            if (!parentArrayValueCollection.TryGetPropertyValue<string>(CodeGeneratorHelper.Dimension, out string dimensionValue) || string.IsNullOrEmpty(dimensionValue))
            {
                throw CodeGenerationExceptionHelper.CreateException($"Dimension for Parent Array variable {parentArray} is not found",
                                                                    _screenOutput);
            }

            string range = dimensionValue;
            if (dimensionValue.Contains(','))
            {
                int dimensionIndex = (index - parentIndex) / 2;
                range = dimensionValue.Split(',')[dimensionIndex];
            }
            var dimensions = TryParseRange(range);
            varPropInfoCollection.TryGetPropertyValue<long>(CodeGeneratorHelper.Id, out long parentVarId);
            // Bumping the index token by one names the next element: base "A[0]" becomes "A[1]".
            // If its id is 104 and the base id 100, the boundary is 4; when the next element does
            // not exist the boundary is 1.
            var boundary = argsInfoClone[index + 1].TryParseToInt32OrDefault();
            argsInfoClone[index + 1] = (boundary + 1).ConvertToString();
            var updatedPath = string.Join(string.Empty, argsInfoClone);
            var key = await _propertyValueCache.GetPropertiesByNameAsync(ObjectType.Variables, updatedPath, screenId).ConfigureAwait(false);
            if (key == null)
            {
                return (1, dimensions);
            }

            key.TryGetPropertyValue<long>(CodeGeneratorHelper.Id, out long keyValue);
            return (keyValue - parentVarId, dimensions);
        }

        /// <summary>
        /// Copies one dimension's inclusive bounds into the Min/Max dictionary used as an indirect
        /// table's Range.
        /// </summary>
        private static IDictionary<string, object> GetRangeDataAsync(DimensionRange dimensions)
        {
            var min = dimensions.StartIndex;
            var max = dimensions.EndIndex;
            IDictionary<string, object> rangeData = new Dictionary<string, object>
            {
                { CodeGeneratorHelper.Min, min },
                { CodeGeneratorHelper.Max, max }
            };

            return rangeData;
        }

        /// <summary>
        /// "10" means ten elements, 0 to 9; "3..7" gives 3 to 7 and "7..3" is reordered to the
        /// same. Empty parts are dropped, so "..5" counts as "5", 0 to 4. Empty, non-numeric or
        /// three-part text gives null.
        /// </summary>
        private static DimensionRange TryParseRange(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            var parts = input.Split(RangeSeparator, StringSplitOptions.RemoveEmptyEntries);

            switch (parts.Length)
            {
                case 1:
                    if (!PrimitiveValueConverter.TryConvert(parts[0], out int value))
                    {
                        return null;
                    }
                    return new DimensionRange(0, value - 1);

                case 2 when PrimitiveValueConverter.TryConvert(parts[0], out int x) && PrimitiveValueConverter.TryConvert(parts[1], out int y):
                    if (x <= y)
                    {
                        return new DimensionRange(x, y);
                    }

                    return new DimensionRange(y, x);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Single-index table: the bracket position serves as both index and parent position, so
        /// the whole dimension text and the token after "[" are used. The variable's type, in hex
        /// form, is attached.
        /// </summary>
        private async Task<IDictionary<string, object>> GetArrayIndirectDictionaryAsync(object varId,
                                                                                        PropertyInfoCollection propertyValues,
                                                                                        int index,
                                                                                        IDictionary<string, object> element,
                                                                                        IEnumerable<string> argsInfo,
                                                                                        string baseArrayPath,
                                                                                        Guid? screenId)
        {
            var (boundary, dimensions) = await GetBoundaryAndRangeInfoAsync(baseArrayPath, index, index, argsInfo, screenId).ConfigureAwait(false);
            var type = CodeGeneratorHelper.GetVariableTypeInHexValue(propertyValues);
            var rangeData = GetRangeDataAsync(dimensions);
            IDictionary<string, object> variableRecords = CreateIndirectVariableData(varId, element, rangeData, boundary);
            variableRecords[CodeGeneratorHelper.VariableType] = type;
            return variableRecords;
        }

        /// <summary>
        /// Multi-index table for one "[a,b,...]" list. Entries are walked from last to first; index
        /// i sits at token position index + 2i. Constant entries are skipped. Each computed entry
        /// builds a table whose VarId is the previously built one, so the first computed index ends
        /// up outermost. With only constants, the empty starting dictionary is returned carrying
        /// just the type.
        /// </summary>
        private async Task<IDictionary<string, object>> GetMultiDimensionIndirectDictionaryAsync(object varId, int index, IList<IDictionary<string, object>> elements, IList<string> argsInfo, PropertyInfoCollection propertyValues, string baseArrayPath, Guid? bindingSourceScreenId)
        {
            IDictionary<string, object> variableRecords = new Dictionary<string, object>();
            for (int i = elements.Count - 1; i >= 0; i--)
            {
                var element = elements[i];
                if (element.ContainsKey(CodeGeneratorHelper.ConstantValue))
                {
                    continue;
                }

                var inputIndex = index + (i * 2);
                var (boundary, dimensions) = await GetBoundaryAndRangeInfoAsync(baseArrayPath, inputIndex, index, argsInfo, bindingSourceScreenId).ConfigureAwait(false);
                var rangeData = GetRangeDataAsync(dimensions);
                variableRecords = CreateIndirectVariableData(varId, element, rangeData, boundary);
                varId = variableRecords;
            }
            var type = CodeGeneratorHelper.GetVariableTypeInHexValue(propertyValues);
            variableRecords[CodeGeneratorHelper.VariableType] = type;
            return variableRecords;
        }
    }
}
