/*
 * Validates converter property values and converter expressions, and works out the output type of
 * a converter expression. The range validators and IsNotEqual read values from the property map in
 * FunctionParameter and return null when the value is valid, or an ErrorInfo otherwise. Expression
 * checks go through ValidateExpressionAndGetOutputType. It parses the text, checks that it renders
 * back unchanged, walks the node tree with IsExpressionInvalid to collect operators and member
 * types into one ExpressionInfo, and then picks Number or StringResource. ValidateExpression keeps
 * the error half of that result, while GetConverterOutputTypeAsync keeps the type half with errors
 * suppressed.
 */
using Bellero.Shared;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.Intellisense.Internals;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Domain.Core.ConverterManagement
{
    /// <summary>
    /// Static holder of validation functions; each public method takes one FunctionParameter and
    /// signals success by returning null rather than an error object.
    /// </summary>
    [CustomFunctionProvider(false)]
    public static class ConverterFunctions
    {
        /// <summary>
        /// Passes when the stored value of the validated property converts to DateTime; otherwise
        /// it returns an invalid-format error for that property. It throws if props is null or the
        /// property is absent from PropertyValues, so callers must put the validated property into
        /// the map.
        /// </summary>
        [Function]
        public static object ValidateRangeDateTime(FunctionParameter props)
        {
            if (props == null)
                throw Exceptions.ArgumentNull(nameof(props));
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            // The value is looked up in PropertyValues by full name rather than read from
            // PropertyToBeValidated, so the map decides what is checked.
            if (!props.PropertyValues.TryGetValue(propertyFullName, out var property))
                throw Exceptions.KeyNotFoundException(nameof(propertyFullName));
            // Only whether the conversion succeeds matters; the converted value is discarded.
            if (PrimitiveValueConverter.TryConvert<DateTime>(property.Value, out _))
                return null;
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "ERROR_MESSAGE_INVALID_FORMAT",
                PropertyFullName = propertyFullName
            };
        }

        /// <summary>
        /// Passes only when the stored value is a BindingValue whose BindingType is LanguageText; a
        /// plain string or any other binding kind yields an invalid-format error.
        /// </summary>
        [Function]
        public static object ValidateRangeLanguageText(FunctionParameter props)
        {
            if (props == null)
                throw Exceptions.ArgumentNull(nameof(props));

            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;
            if (!props.PropertyValues.TryGetValue(propertyFullName, out var property))
                throw Exceptions.KeyNotFoundException(nameof(propertyFullName));
            if (property.Value is BindingValue languageTextValue && languageTextValue.BindingType.Equals(BindingType.LanguageText))
                return null;
            return new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = "ERROR_MESSAGE_INVALID_FORMAT",
                PropertyFullName = propertyFullName
            };
        }

        /// <summary>
        /// Rejects a limit that equals its partner limit. Example: validating FromMin with FromMin
        /// 5 and FromMax 5 returns ERROR_MESSAGE_EQUIVALENT naming both properties, while FromMax 6
        /// gives null.
        /// </summary>
        [Function]
        public static object IsNotEqual(FunctionParameter props)
        {
            if (props == null)
                throw Exceptions.ArgumentNull(nameof(props));
            var propertyFullName = props.PropertyToBeValidated.PropertyFullName;

            // Each of the four limit names is paired with its opposite, FromMin with FromMax and
            // ToMin with ToMax; any other property name gets no partner.
            var propertyToBeComparedFullName = propertyFullName switch
            {
                nameof(Constants.FromMin) => Constants.FromMax,
                nameof(Constants.FromMax) => Constants.FromMin,
                nameof(Constants.ToMin) => Constants.ToMax,
                nameof(Constants.ToMax) => Constants.ToMin,
                _ => null
            };
            // Calling this for a property outside the four pairs throws instead of returning an
            // ErrorInfo.
            if (propertyToBeComparedFullName == null)
                throw Exceptions.NotSupported(ServiceErrorMessages
                    .InstanceCannotBeNull(nameof(propertyToBeComparedFullName)));

            if (!props.PropertyValues.TryGetValue(propertyFullName, out var property))
                throw Exceptions.KeyNotFoundException(nameof(propertyFullName));
            if (!props.PropertyValues.TryGetValue(propertyToBeComparedFullName, out var propertyToBeCompared))
                throw Exceptions.KeyNotFoundException(nameof(propertyToBeComparedFullName));
            // Both values must convert to int, and a non-numeric limit throws NotSupported rather
            // than producing a validation error. minLimit always holds the validated side, so
            // validating FromMax puts the FromMax value into minLimit.
            if (!PrimitiveValueConverter.TryConvert<int>(property.Value, out var minLimit))
                throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(nameof(Constants.Value)));
            if (!PrimitiveValueConverter.TryConvert<int>(propertyToBeCompared.Value, out var maxLimit))
                throw Exceptions.NotSupported(ServiceErrorMessages.InvalidType(nameof(Constants.Value)));
            if (minLimit == maxLimit)
                return new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = "ERROR_MESSAGE_EQUIVALENT",
                    PropertyFullName = propertyFullName,
                    Metadata = new Dictionary<string, object>
                    {
                        {"Parameters", new List<string> {propertyFullName, propertyToBeComparedFullName}}
                    }
                };

            return null;
        }

        /// <summary>
        /// Letters accepted after an odd run of backslashes in string and character literals;
        /// IsInvalidLiteralExpression marks any other letter there as unrecognized.
        /// </summary>
        private static readonly char[] EscapeSequenceCharacters = new[] {'0', 'a', 'b', 'f', 'n', 'r', 't', 'v'};

        /// <summary>
        /// Validates the expression property being checked and returns null or an ErrorInfo; the
        /// output type computed along the way is dropped.
        /// </summary>
        [Function]
        public static async Task<object> ValidateExpression(FunctionParameter props)
        {
            if (props == null)
                throw Exceptions.ArgumentNull(nameof(props));

            BindingValue? expressionValue;
            string bindingText;
            if (props.PropertyToBeValidated.Value is BindingValue bindingValue)
            {
                // An undefined binding is reported before any parsing, under its own error key.
                if (bindingValue.IsUndefined)
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Error,
                        ErrorMessageKey = "ERROR_MESSAGE_UNDEFINED",
                        PropertyFullName = props.PropertyToBeValidated.PropertyFullName,
                        Metadata = new Dictionary<string, object>
                        {
                            {"Parameters", new List<object> {props.PropertyToBeValidated.PropertyFullName}}
                        }
                    };
                // Every binding source must carry a property name; a source without one rejects
                // the expression before it is parsed.
                if (bindingValue.BindingSources.Any(x => x.PropertyFullName == null))
                    return new ErrorInfo
                    {
                        ErrorLevel = ErrorLevel.Error,
                        ErrorMessageKey = "ERROR_MESSAGE_INVALID_EXPRESSION",
                        PropertyFullName = props.PropertyToBeValidated.PropertyFullName,
                        Metadata = new Dictionary<string, object>
                        {
                            {"Parameters", new List<object> {props.PropertyToBeValidated.PropertyFullName}}
                        }
                    };
                expressionValue = bindingValue;
                bindingText = bindingValue.BindingText;
            }
            else
            {
                // A plain value has no binding sources, so its string form is parsed as the
                // expression text.
                expressionValue = null;
                bindingText = PrimitiveValueConverter.ConvertToString(props.PropertyToBeValidated.Value);
            }

            // returnError true makes failures come back as ErrorInfo in Item1.
            return (await ValidateExpressionAndGetOutputType(
                props.ValidationContext,
                expressionValue,
                bindingText,
                props.PropertyToBeValidated.PropertyFullName,
                true).ConfigureAwait(false)).Item1;
        }

        /// <summary>
        /// Returns the primitive output type of the converter with the given id, or Undefined when
        /// it has no expression or the expression fails validation.
        /// </summary>
        internal static Task<PrimitiveType> GetConverterOutputTypeAsync(Guid converterId, IValidationContext validationContext)
        {
            return GetConverterOutputTypeCoreAsync(converterId, validationContext);
        }

        private static async Task<PrimitiveType> GetConverterOutputTypeCoreAsync(Guid converterId, IValidationContext validationContext)
        {
            // The converter's properties come from the validation context cache, looked up by
            // object type and id.
            var properties = await validationContext.Cache.GetPropertiesAsync(ObjectType.Converter, converterId).ConfigureAwait(false);
            // A null property set is treated like a missing Expression property, and both give
            // Undefined.
            var expression = properties != null && properties.TryGetPropertyValue(Constants.Expression, out var value) ? value : null;
            if (expression == null)
                return PrimitiveType.Undefined;

            string expressionText;
            BindingValue? expressionValue;
            if (expression is BindingValue bindingValue)
            {
                if (bindingValue.IsUndefined)
                    return PrimitiveType.Undefined;
                expressionValue = bindingValue;
                expressionText = bindingValue.BindingText;
            }
            else
            {
                expressionValue = null;
                expressionText = PrimitiveValueConverter.ConvertToString(expression);
            }

            // returnError false suppresses ErrorInfo creation, and every failure path then puts
            // Undefined in Item2, so callers see only the type.
            return (await ValidateExpressionAndGetOutputType(
                validationContext,
                expressionValue,
                expressionText,
                Constants.Expression,
                false).ConfigureAwait(false)).Item2;
        }

        /// <summary>
        /// Core check shared by both entry points; it returns (error, type), where error is null on
        /// success and type is Undefined on every failure path. The catch blocks turn exceptions
        /// from parsing and from the tree walk into error keys, so they do not escape to the
        /// caller.
        /// </summary>
        private static async Task<(ErrorInfo?, PrimitiveType)> ValidateExpressionAndGetOutputType(IValidationContext validationContext, BindingValue? expressionValue, string bindingText, string propertyFullName, bool returnError)
        {
            try
            {
                // The text is parsed into a tree and then itemized as a value expression; the root
                // is kept because string-concatenation flags are set on it at the end.
                var scriptNode = ExpressionHelper.GetScriptNodeByExpression(bindingText, out _);
                var expressionStatement = ExpressionHelper.GetItemizedExpression(scriptNode, BindingType.Value);
                // Round-trip check: the itemized expression, rendered back to text, must equal the
                // input once spaces are removed and case is ignored. For example, "A + b" and
                // "a+B" match, while text that the parser dropped or rewrote does not and is
                // reported as an invalid expression.
                if (!string.Equals(expressionStatement.ToExpressionString().Replace(" ", string.Empty), bindingText.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase))
                    return GetErrorInfo(null, "ERROR_MESSAGE_INVALID_EXPRESSION", propertyFullName, returnError);
                // One ExpressionInfo is shared across the whole recursive walk and collects every
                // operator and member type name found.
                var expressionInfo = new ExpressionInfo();
                if (await IsExpressionInvalid(expressionStatement.Node, expressionValue, validationContext, expressionInfo).ConfigureAwait(false))
                {
                    // A bad escape in a literal is reported ahead of a type mismatch, because
                    // IsInvalidLiteralExpression sets this flag just before the walk stops.
                    if (expressionInfo.DoesContainUnrecognizedLiterals)
                        return GetErrorInfo(new Dictionary<string, object>
                            {
                                {"Parameters", new List<object> {propertyFullName}}
                            }, "ERROR_MESSAGE_INVALID_LITERAL", propertyFullName, returnError);
                    return GetErrorInfo(new Dictionary<string, object>
                    {
                        {"Parameters", new List<object> {propertyFullName}}
                    }, "ERROR_MESSAGE_TYPE_MISMATCH", propertyFullName, returnError);
                }
                // Any string member makes this a string expression, which is allowed only when
                // every member is a string and every operator is "+". Example: 'a' + 'b' gives
                // StringResource, 'a' + 2 or 'a' * 'b' give a type mismatch, and 1 + 2 gives
                // Number.
                PrimitiveType typeOfExpressionOutput;
                if (expressionInfo.ExpressionMemberTypes.Any(member =>
                    member.Equals(PrimitiveType.StringResource.ToString(), StringComparison.OrdinalIgnoreCase)))
                {
                    if (expressionInfo.ExpressionOperators.Any(op => op != "+") ||
                        !expressionInfo.ExpressionMemberTypes.All(member =>
                            member.Equals(PrimitiveType.StringResource.ToString(),
                                StringComparison.OrdinalIgnoreCase)))
                        return GetErrorInfo(new Dictionary<string, object>
                        {
                            {"Parameters", new List<object> {propertyFullName}}
                        }, "ERROR_MESSAGE_TYPE_MISMATCH", propertyFullName, returnError);
                    typeOfExpressionOutput = PrimitiveType.StringResource;
                }
                else
                    typeOfExpressionOutput = PrimitiveType.Number;
                // A member whose data type resolved to Undefined fails the expression even after
                // an output type has been chosen.
                if (expressionInfo.ExpressionMemberTypes.Any(member =>
                    member.Equals(PrimitiveType.Undefined.ToString(), StringComparison.OrdinalIgnoreCase)))
                    return GetErrorInfo(new Dictionary<string, object>
                        {
                            {"Parameters", new List<object> {propertyFullName}}
                        }, "ERROR_MESSAGE_TYPE_MISMATCH", propertyFullName, returnError);
                // All is true on an empty list, so an expression with no recorded members also
                // reaches the operator test; when that test passes, the nodes are flagged as a
                // string concatenation.
                if (expressionInfo.ExpressionMemberTypes.All(member =>
                    member.Equals(PrimitiveType.StringResource.ToString(), StringComparison.OrdinalIgnoreCase)))
                {
                    if (expressionInfo.ExpressionOperators.All(op => op == "+"))
                        SetStringConcatenateFlagForNodeChildren(scriptNode);
                }
                // Success returns no error together with the chosen type.
                return (null, typeOfExpressionOutput);
            }
            catch (ParameterCountMismatchException parameterCountMismatchException)
            {
                // Parameter count errors carry the property, the offending expression, and the
                // wrong and expected counts as message parameters.
                return GetErrorInfo(new Dictionary<string, object>
                {
                    {
                        "Parameters",
                        new List<object>
                        {
                            propertyFullName,
                            parameterCountMismatchException.Expression,
                            parameterCountMismatchException.WrongParameterCount,
                            parameterCountMismatchException.CorrectParameterCount
                        }
                    }
                }, "ERROR_MESSAGE_PARAMETER_COUNT_MISMATCH_IN_EXPRESSION", propertyFullName, returnError);
            }
            catch (InvalidInvocationNodeException invalidInvocationNodeException)
            {
                // Here the message parameters hold only the failing expression, not the property
                // name.
                return GetErrorInfo(new Dictionary<string, object>
                {
                    {
                        "Parameters",
                        new List<object>
                        {
                            invalidInvocationNodeException.Expression
                        }
                    }
                }, "ERROR_MESSAGE_INVALID_MATH_NODE", propertyFullName, returnError);
            }
            catch (OperatorNotSupportedException operatorNotSupportedException)
            {
                // On the type-only path an unsupported operator gives the same result as any other
                // failure.
                if (!returnError)
                    return (null, PrimitiveType.Undefined);
                // The operator name from the exception selects a specific message key; any other
                // name falls back to the generic unsupported-operator key.
                var errorMessageKey = operatorNotSupportedException.Operator switch
                {
                    "PreIncrement" => "ERROR_MESSAGE_PRE_INCREMENT_OPERATOR_NOT_SUPPORTED",
                    "PreDecrement" => "ERROR_MESSAGE_PRE_DECREMENT_OPERATOR_NOT_SUPPORTED",
                    "PostIncrement" => "ERROR_MESSAGE_POST_INCREMENT_OPERATOR_NOT_SUPPORTED",
                    "PostDecrement" => "ERROR_MESSAGE_POST_DECREMENT_OPERATOR_NOT_SUPPORTED",
                    _ => "ERROR_MESSAGE_UNDEFINED_OPERATOR_NOT_SUPPORTED"
                };
                return (new ErrorInfo
                {
                    ErrorLevel = ErrorLevel.Error,
                    ErrorMessageKey = errorMessageKey,
                    PropertyFullName = propertyFullName,
                    Metadata = new Dictionary<string, object>
                    {
                        {
                            "Parameters",
                            new List<string>
                            {
                                propertyFullName,
                                operatorNotSupportedException.Operator
                            }
                        }
                    }
                }, PrimitiveType.Undefined);
            }
            catch (Exception e)
            {
                // Any other exception is written to debug output and reported as an invalid
                // expression.
                Debug.WriteLine(e.Message);
                return GetErrorInfo(null, "ERROR_MESSAGE_INVALID_EXPRESSION", propertyFullName, returnError);
            }
        }

        /// <summary>
        /// Builds the failure tuple: the ErrorInfo is created only when returnError is true, and
        /// the type is always Undefined.
        /// </summary>
        private static (ErrorInfo?, PrimitiveType) GetErrorInfo(Dictionary<string, object>? metadata, string errorMessageKey, string propertyFullName, bool returnError)
        {
            ErrorInfo? errorInfo = returnError ? new ErrorInfo
            {
                ErrorLevel = ErrorLevel.Error,
                ErrorMessageKey = errorMessageKey,
                PropertyFullName = propertyFullName,
                Metadata = metadata
            } : default;

            return (errorInfo, PrimitiveType.Undefined);
        }

        /// <summary>
        /// Walks down the first-child chain from the root, flagging each node and its second child,
        /// and stops when the first child is missing or not a ScriptNode. Example: for ('a' + 'b')
        /// + 'c' it flags the root and 'c', then the parenthesized node, then 'a' + 'b' and 'b',
        /// then 'a', whose missing child ends the loop.
        /// </summary>
        private static void SetStringConcatenateFlagForNodeChildren(ScriptNode scriptNode)
        {
            ScriptNode? parent = scriptNode;
            while (parent != null)
            {
                parent.IsStringConcatenateExpression = true;
                if (parent.Children.Count > 1)
                {
                    if (parent.Children[1] is ScriptNode childNode)
                    {
                        childNode.IsStringConcatenateExpression = true;
                    }
                }
                parent = parent.Children.FirstOrDefault() as ScriptNode;
            }
        }

        /// <summary>
        /// Recursively walks the tree and returns true at the first invalid node; otherwise it
        /// records operators and member types into expressionInfo for the type rules in the caller.
        /// Unlisted node kinds, and null nodes produced by the `as ScriptNode` casts, reach the
        /// default arm and count as valid without recording anything.
        /// </summary>
        private static async Task<bool> IsExpressionInvalid(ScriptNode scriptNode, BindingValue? expressionValue, IValidationContext validationContext, ExpressionInfo expressionInfo)
        {
            switch (scriptNode)
            {
                // Member and element access must resolve to a binding source of the expression,
                // whose data type is then recorded.
                case SimpleMemberAccessExpressionNode or ElementAccessExpressionNode:
                {
                    if (await IsBindingSourceDataTypeInvalid(expressionValue, scriptNode.Expression, validationContext, expressionInfo).ConfigureAwait(false))
                        return true;
                    break;
                }
                case IdentifierNameNode identifierExpression:
                {
                    var identifierType = identifierExpression.IdentifierType;
                    // Named constants are accepted as they are and add no member type.
                    if (identifierType.Equals(ObjectTypeHelper.ObjectType.NamedConstant))
                        break;
                    // An identifier that renders to empty text is invalid.
                    if (string.IsNullOrEmpty(identifierExpression.ToExpressionString()))
                        return true;
                    if (await IsBindingSourceDataTypeInvalid(expressionValue, scriptNode.Expression, validationContext, expressionInfo).ConfigureAwait(false))
                        return true;
                    break;
                }
                case BinaryOperatorExpression binaryExpression:
                {
                    // The operator is recorded, then each operand is checked in order, and the
                    // first invalid operand stops the walk.
                    expressionInfo.ExpressionOperators.Add(binaryExpression.Operator);
                    foreach (var binaryExpressionChild in binaryExpression.Children)
                    {
                        if (await IsExpressionInvalid(binaryExpressionChild as ScriptNode, expressionValue, validationContext, expressionInfo).ConfigureAwait(false))
                            return true;
                    }
                    break;
                }
                case InvocationExpressionNode invocationExpression:
                {
                    // The second child of an invocation is taken as its argument list; anything
                    // else, or a list without children, skips the argument checks.
                    var argumentListNode = invocationExpression.Children[1];
                    if (argumentListNode is not ArgumentListNode {Children: { }} invocationNode)
                        break;
                    // A call with no arguments counts as one Number member, so 'a' + f() becomes a
                    // mixed expression and thus a mismatch; a call with arguments records only the
                    // members of those arguments.
                    if (invocationNode.Children == null || invocationNode.Children.Count == 0)
                        expressionInfo.ExpressionMemberTypes.Add(PrimitiveType.Number.ToString());
                    foreach (var child in invocationNode.Children)
                    {
                        // Each argument node wraps its expression, and that wrapped first child is
                        // what is checked.
                        if (await IsExpressionInvalid(child.Children.FirstOrDefault() as ScriptNode, expressionValue, validationContext, expressionInfo).ConfigureAwait(false))
                            return true;
                    }
                    break;
                }
                case ParenthesizedExpressionNode parenthesizedExpression:
                {
                    if (await IsExpressionInvalid(parenthesizedExpression.Children.FirstOrDefault() as ScriptNode, expressionValue, validationContext, expressionInfo).ConfigureAwait(false))
                        return true;
                    break;
                }
                case UnaryOperatorExpression unaryOperatorExpression:
                {
                    expressionInfo.ExpressionOperators.Add(unaryOperatorExpression.Operator);
                    if (await IsExpressionInvalid(unaryOperatorExpression.Children.FirstOrDefault() as ScriptNode, expressionValue, validationContext, expressionInfo).ConfigureAwait(false))
                        return true;
                    break;
                }
                case NumericLiteralExpressionNode:
                {
                    expressionInfo.ExpressionMemberTypes.Add(PrimitiveType.Number.ToString());
                    break;
                }
                case StringLiteralExpressionNode or CharacterLiteralExpressionNode:
                {
                    // Escape sequences are checked first; a valid literal then counts as a string
                    // member.
                    if (IsInvalidLiteralExpression(scriptNode.Expression, expressionInfo))
                        return true;
                    expressionInfo.ExpressionMemberTypes.Add(PrimitiveType.StringResource.ToString());
                    break;
                }
                case CastExpressionNode castExpressionNode:
                {
                    var castExpressionDataType = castExpressionNode.CastExpression;
                    // Only the names in SupportedCastTypes are allowed as cast targets, compared
                    // without regard to case.
                    if (!SupportedCastTypes.Contains(castExpressionDataType, StringComparer.OrdinalIgnoreCase))
                        return true;
                    // The operand is analysed with its own ExpressionInfo, so its members and
                    // operators stay out of the outer lists and the cast itself records no member
                    // type. Any string member inside the operand makes the cast invalid.
                    var castExpressionInfo = new ExpressionInfo();
                    if (await IsExpressionInvalid(
                            castExpressionNode.Children.FirstOrDefault() as ScriptNode, expressionValue,
                            validationContext, castExpressionInfo).ConfigureAwait(false)
                        || castExpressionInfo.ExpressionMemberTypes.Any(expressionMember =>
                            expressionMember.Equals(PrimitiveType.StringResource.ToString(),
                                StringComparison.OrdinalIgnoreCase)))
                        return true;
                    break;
                }
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Counts backslashes, skipping quote characters, and checks the letter that follows an odd
        /// count. It returns true and sets DoesContainUnrecognizedLiterals when that letter is not
        /// in EscapeSequenceCharacters, or when the text ends on an odd count.
        /// </summary>
        private static bool IsInvalidLiteralExpression(string scriptNodeExpression, ExpressionInfo expressionInfo)
        {
            var backslashCount = 0;
            // Quotes are removed before counting, so a backslash before a quote looks like a
            // trailing backslash: \" leaves a count of 1 and is reported as unrecognized.
            foreach (var character in scriptNodeExpression.Where(character => character != '\'' && character != '"'))
            {
                // A run of backslashes builds up the count; an even run such as \\ needs no
                // following letter.
                if (character == '\\')
                    backslashCount++;
                else if (backslashCount % 2 != 0)
                {
                    // The decrement uses up one backslash. For \\\n the count reaches 3, then n is
                    // checked and leaves 2, which stays even; for \q the q is checked against the
                    // list and fails.
                    backslashCount--;
                    if (!EscapeSequenceCharacters.Contains(character))
                    {
                        expressionInfo.DoesContainUnrecognizedLiterals = true;
                        return true;
                    }
                }
            }
            // An odd count at the end means a backslash with nothing after it.
            if (backslashCount % 2 == 0) return false;
            expressionInfo.DoesContainUnrecognizedLiterals = true;
            return true;
        }

        /// <summary>
        /// Cast target names accepted by IsExpressionInvalid; a new list is built on each access.
        /// </summary>
        private static IEnumerable<string> SupportedCastTypes => new List<string>
        {
            "BYTE",
            "DINT",
            "INT",
            "SINT",
            "UINT",
            "USINT",
            "WORD"
        };

        /// <summary>
        /// Finds the binding source that an expression member refers to and records its data type
        /// name. It returns true when no source matches, or, for indirect array access, when an
        /// index source is not of a supported numeric type or the binding text contains a boolean,
        /// character or string literal.
        /// </summary>
        private static async Task<bool> IsBindingSourceDataTypeInvalid(BindingValue? expressionValue, string expression, IValidationContext validationContext, ExpressionInfo expressionInfo)
        {
            var bindingType = GetBindingTypeFromExpressionPrefix(expression);
            var bindingSourceInfo = ExpressionHelper.GetBindingSourceInfo(expression, bindingType);
            BindingSource? bindingSource;
            // For indirect array access the primary source is picked by ExpressionHelper, and
            // every other source of the binding must have a type in the supported indexing set.
            if (BindingHelper.IsArrayIndirect(expression))
            {
                bindingSource = ExpressionHelper.GetPrimaryBindingSourceForIndirectArray(bindingSourceInfo.ObjectType, expression, expressionValue.BindingSources);
                foreach (var source in expressionValue.BindingSources)
                {
                    if (source == bindingSource)
                        continue;
                    var (type, _) = await ExpressionHelper.GetTypeFromBindingSource(validationContext.Cache, source, bindingType).ConfigureAwait(false);
                    if (!ExpressionHelper.GetSupportedNumericTypeForIndexing().Contains(type))
                        return true;
                }
                // The full binding text, not just this member, is reparsed and flattened, and a
                // boolean, character or string literal anywhere in it fails the check.
                if (ExpressionHelper.GetScriptNodeByExpression(expressionValue.BindingText, out _)
                    .Flatten().FirstOrDefault(x =>
                        x is TrueLiteralExpressionNode or FalseLiteralExpressionNode or CharacterLiteralExpressionNode
                            or StringLiteralExpressionNode) != null)
                    return true;
            }
            else
            {
                // Alarm and operation log paths containing a bracket are passed through
                // GetDefaultArrayPathOrSame with "0" before matching.
                if (bindingSourceInfo.ObjectType is ObjectType.Alarm or ObjectType.OperationLog &&
                    bindingSourceInfo.ObjectFullName.Contains('['))
                    bindingSourceInfo.ObjectFullName = ExpressionHelper.GetDefaultArrayPathOrSame(bindingSourceInfo.ObjectFullName, "0");
                // && binds tighter than ||, so a source matches either on object type, object name
                // and property name together, or when its object name equals the object name plus
                // the property name and its property is Value or null.
                bindingSource = expressionValue.BindingSources.FirstOrDefault(source =>
                    source.ObjectType == bindingSourceInfo.ObjectType &&
                    source.ObjectFullName == bindingSourceInfo.ObjectFullName &&
                    source.PropertyFullName == bindingSourceInfo.PropertyFullName ||
                    source.ObjectFullName ==
                    bindingSourceInfo.ObjectFullName + bindingSourceInfo.PropertyFullName &&
                    (source.PropertyFullName == Constants.Value || source.PropertyFullName == null));
            }

            // A member with no matching source is invalid.
            if (bindingSource == null)
                return true;
            var (dataType, _) = await ExpressionHelper.GetTypeFromBindingSource(validationContext.Cache,
                bindingSource, bindingType).ConfigureAwait(false);
            // The data type is stored by name, which the caller compares case-insensitively with
            // PrimitiveType names.
            expressionInfo.ExpressionMemberTypes.Add(dataType.ToString());
            
            return false;
        }

        /// <summary>
        /// Maps the start of an expression to a binding type using ordinal, case-sensitive prefix
        /// tests.
        /// </summary>
        internal static BindingType GetBindingTypeFromExpressionPrefix(string expression)
        {
            // Arms are tested from top to bottom and the first matching key wins; an expression
            // that matches no key is ExtendedProcedure when it starts with "$" and System
            // otherwise.
            return expression switch
            {

                { } when expression.StartsWith(BindingConstants.RecipeControlKey, StringComparison.Ordinal) => BindingType.IngredientOrRecipeControl,
                { } when expression.StartsWith(BindingConstants.IngredientKey, StringComparison.Ordinal) => BindingType.IngredientOrRecipeControl,
                { } when expression.StartsWith(BindingConstants.AlarmGroupKey, StringComparison.Ordinal) => BindingType.AlarmOrAlarmGroupOrSystemErrorGroupOrOperationLog,
                { } when expression.StartsWith(BindingConstants.AlarmKey, StringComparison.Ordinal) => BindingType.AlarmOrAlarmGroupOrSystemErrorGroupOrOperationLog,
                { } when expression.StartsWith(BindingConstants.AllAlarmKey, StringComparison.Ordinal) => BindingType.AlarmOrAlarmGroupOrSystemErrorGroupOrOperationLog,
                { } when expression.StartsWith(BindingConstants.SystemErrorGroupKey, StringComparison.Ordinal) => BindingType.AlarmOrAlarmGroupOrSystemErrorGroupOrOperationLog,
                { } when expression.StartsWith(BindingConstants.OperationLogKey, StringComparison.Ordinal) => BindingType.AlarmOrAlarmGroupOrSystemErrorGroupOrOperationLog,
                { } when expression.StartsWith(BindingConstants.ScreenKey, StringComparison.Ordinal) => BindingType.ScreenOrGraphicObject,
                { } when expression.StartsWith(BindingConstants.GraphicObjectKey, StringComparison.Ordinal) => BindingType.ScreenOrGraphicObject,
                { } when expression.StartsWith(BindingConstants.DataLoggingKey, StringComparison.Ordinal) => BindingType.DataLogging,
                { } when expression.StartsWith(BindingConstants.LocalVariableKey, StringComparison.Ordinal) => BindingType.LocalVariable,
                { } when expression.StartsWith(BindingConstants.TargetKey, StringComparison.Ordinal) => BindingType.Constant,
                _ => expression.StartsWith("$", StringComparison.Ordinal) ? BindingType.ExtendedProcedure : BindingType.System
            };
        }
    }
}
