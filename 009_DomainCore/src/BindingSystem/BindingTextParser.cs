/*
 * Turns a binding's text into a BindingTextParseResult that lists its binding sources, and
 * rewrites binding text when an object is renamed. Parsing first handles empty text and the
 * language-text and alarm-group types separately. Otherwise it parses the text as an expression
 * through ExpressionHelper, sync or async, and passes the outcome to PrepareResult. PrepareResult
 * either takes the sources from the expression tree or falls back to reading the text as a single
 * source and checking its object type against the binding type. Renaming edits matching source
 * nodes in the parsed tree for expression-like bindings, uses a plain string replace for alarm
 * groups, and otherwise rebuilds a single source from its parts. No instance state is kept, and
 * all private helpers are static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.Scripting;
using Microsoft.CodeAnalysis;
using PropertyExtensions = Domain.Core.PropertySystem.PropertyExtensions;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// The two Try methods report bad input through the returned result, while the explicit
    /// interface methods throw on null or empty arguments.
    /// </summary>
    internal class BindingTextParser : IBindingTextParser
    {
        /// <summary>
        /// Error codes handed to BindingTextParseResult.Error. They go with an ExpressionErrorSpan
        /// of (-1, -1), except when an expression fails to parse, where the parser's own span is
        /// reported.
        /// </summary>
        private const string EmptyStringError = "ERROR_EMPTY_STRING";
        private const string InvalidBindingTextError = "ERROR_INVALID_BINDING_TEXT";

        /// <summary>
        ///     Entry point for getting a <see cref="BindingTextParseResult" /> from a binding content string
        /// </summary>
        /// <param name="bindingType">The type of binding to use when parsing</param>
        /// <param name="bindingText">The content of the binding</param>
        /// <param name="screenId">
        ///     Used when deciding whether specific binding types are valid or not within the given context. Specific binding types
        ///     ie. <see cref="Common.BindingType.VariableObject" /> or <see cref="Common.BindingType.Conditional" />
        /// </param>
        /// <param name="ignoreBindingTypeValidation">When true, the object type of a single binding source is not validated</param>
        public BindingTextParseResult TryParseBindingText(
            BindingType bindingType,
            string bindingText,
            Guid? screenId,
            bool ignoreBindingTypeValidation = false)
        {
            // The special-type check returns null when it has no answer, so ?? falls through to
            // the general parse. Empty text never reaches ParseTextCore, because the special check
            // already answers it with an error.
            return ParseSpecialBindingTypes(bindingType, bindingText) ??
                   ParseTextCore(bindingType, bindingText, screenId, ignoreBindingTypeValidation);
        }

        private static BindingTextParseResult ParseSpecialBindingTypes(BindingType bindingType, string bindingText)
        {
            // Null or empty text is rejected for every binding type, before the switch runs.
            if (string.IsNullOrEmpty(bindingText))
            {
                return BindingTextParseResult.Error(new ExpressionErrorSpan(-1, -1), EmptyStringError);
            }

            // process language objects, as these have no specific object types defined for first source when being deserialized
            switch (bindingType)
            {
                // Language text succeeds with exactly one source when the helper recognises the
                // text; otherwise it is an error, and the expression parser is never tried.
                case BindingType.LanguageTableText:

                    var languageSourceInfo = ExpressionHelper.GetLanguageObjectInfo(bindingText);

                    if (languageSourceInfo != null)
                    {
                        return BindingTextParseResult.Success(new[]
                        {
                            languageSourceInfo
                        });
                    }

                    return BindingTextParseResult.Error(new ExpressionErrorSpan(-1, -1), InvalidBindingTextError);

                // Alarm groups may yield several sources; an empty list counts as invalid text.
                case BindingType.AlarmGroups:

                    var alarmGroupBindingSourceInfoList = ExpressionHelper.GetAlarmGroupObjectsInfo(bindingText);

                    if (alarmGroupBindingSourceInfoList.Count > 0)
                    {
                        return BindingTextParseResult.Success(alarmGroupBindingSourceInfoList);
                    }

                    return BindingTextParseResult.Error(new ExpressionErrorSpan(-1, -1), InvalidBindingTextError);
            }

            // Null means the text was not handled here; any other binding type goes on to the
            // general parse.
            return null;
        }

        /// <summary>
        /// Same flow as TryParseBindingText, but the expression is parsed through the async helper.
        /// ConfigureAwait(false) lets the continuation run without the caller's synchronization
        /// context.
        /// </summary>
        public async Task<BindingTextParseResult> TryParseBindingTextWithReduceAsync(
            BindingType bindingType,
            string bindingText,
            Guid? screenId,
            bool ignoreBindingTypeValidation = false)
        {
            return ParseSpecialBindingTypes(bindingType, bindingText) ??
                   await ParseTextCoreAsync(bindingType, bindingText, screenId, ignoreBindingTypeValidation).ConfigureAwait(false);
        }

        private static BindingTextParseResult ParseTextCore(
            BindingType bindingType,
            string bindingText,
            Guid? screenId,
            bool ignoreBindingTypeValidation)
        {
            // The parse flag, tree and error span are all passed on. A failed parse is not final
            // here, because PrepareResult may still accept the text as a single source.
            var isParsed = ExpressionHelper.TryParseExpression(bindingText, bindingType,
                out var expressionWrapperNode, out var error);

            return PrepareResult(bindingType, bindingText, screenId, isParsed, ignoreBindingTypeValidation,
                expressionWrapperNode, error);
        }

        private static BindingTextParseResult PrepareResult(
            BindingType bindingType,
            string bindingText,
            Guid? screenId,
            bool isParsed,
            bool ignoreBindingTypeValidation,
            ExpressionWrapperNode expressionWrapperNode,
            ExpressionErrorSpan errorSpan)
        {
            // if ignoreBindingTypeValidation then we know this is a TextBinding and not a BindingExpression
            var isBindingExpression = bindingType == BindingType.Expression && !ignoreBindingTypeValidation;

            // The tree path is taken for expression bindings or array-indirect text, and only when
            // the parse succeeded or the text must be a real expression. For example, an
            // Expression binding that fails to parse with validation on returns an error carrying
            // the parser's span. The same binding with validation ignored skips this block and is
            // read as a single source. A Variable binding with array-indirect text that parsed
            // takes its sources from the tree if the root is valid.
            if ((bindingType == BindingType.Expression || BindingHelper.IsArrayIndirect(bindingText)) &&
                (isParsed || isBindingExpression))
            {
                if (!isParsed)
                {
                    return BindingTextParseResult.Error(errorSpan, InvalidBindingTextError);
                }

                if (ValidateAndUpdateBindingSources(expressionWrapperNode, bindingType, out var bindingSources))
                {
                    return BindingTextParseResult.Success(bindingSources);
                }

                // A non-expression binding whose tree root is not acceptable does not fail here;
                // it falls through to the single-source reading below.
                if (bindingType == BindingType.Expression)
                {
                    return BindingTextParseResult.Error(new ExpressionErrorSpan(-1, -1), InvalidBindingTextError);
                }
            }

            // Screen context means a screen id was given and it is not the global script id. It
            // widens the object types accepted for Variable, LocalVariable and GraphicObject
            // bindings.
            var hasScreenContext = screenId != null &&
                                   !ScriptBlockHelper.IsGlobalScript(screenId.Value);

            return PrepareResultWithoutParse(bindingType, bindingText, hasScreenContext, ignoreBindingTypeValidation,
                isParsed);
        }

        private static BindingTextParseResult PrepareResultWithoutParse(BindingType bindingType,
            string bindingText,
            bool hasScreenContext,
            bool ignoreBindingTypeValidation,
            bool isParsed)
        {
            // Reads the whole text as one binding source, without any expression tree.
            var sourceInfo = ExpressionHelper.GetBindingSourceInfo(bindingText, bindingType);

            // unless it contains some invalid characters (ie spaces, operators etc), the bindingText must become a source
            if (sourceInfo is null)
            {
                // The object type comes only from the binding type, so a binding type missing from
                // the mapping, other than a binding expression, throws here.
                if (bindingType == BindingType.Expression)
                {
                    return BindingTextParseResult.Error(new ExpressionErrorSpan(-1, -1), InvalidBindingTextError);
                }

                // In this fallback the raw text becomes the object name, and the object type comes
                // from the binding type rather than from the text. For example, a Recipe binding
                // with text "Mix1" becomes a source named "Mix1" of type RecipeControl. This
                // source skips IsValidObjectType.
                sourceInfo = new BindingSourceInfo
                {
                    IsPrimarySource = true,
                    ObjectFullName = bindingText,
                    ObjectType = GetObjectTypeFromBindingType(bindingType)
                };
            }
            // we don't want to validate our csv file cells as it's difficult to determine and can use UserDefined variables
            // UserDefined variables are always declared in screens and sometimes don't use the special variable support prefix
            else if (!ignoreBindingTypeValidation && !IsValidObjectType(bindingType, sourceInfo,
                isFirstSource: true, hasScreenContext))
            {
                // isFirstSource is always true here, so Variable and LocalVariable bindings accept
                // only their own object type on this path.
                return BindingTextParseResult.Error(new ExpressionErrorSpan(-1, -1), InvalidBindingTextError);
            }

            // Set in both branches, so a source from GetBindingSourceInfo is marked primary too.
            // IsParsed records whether the full expression parse succeeded, even though the tree
            // was not used.
            sourceInfo.IsPrimarySource = true;
            sourceInfo.IsParsed = isParsed;
            
            return BindingTextParseResult.Success(new[] {sourceInfo});
        }

        private static async Task<BindingTextParseResult> ParseTextCoreAsync(BindingType bindingType,
            string bindingText, Guid? screenId, bool ignoreBindingTypeValidation)
        {
            // The async helper returns its three outputs as a tuple instead of out parameters;
            // after that the sync and async paths share PrepareResult.
            var (isParsed, expressionWrapperNode, errorSpan) =
                await ExpressionHelper.TryParseExpressionAsync(bindingText, bindingType)
                    .ConfigureAwait(false);

            return PrepareResult(bindingType, bindingText, screenId, isParsed, ignoreBindingTypeValidation,
                expressionWrapperNode, errorSpan);
        }

        /// <summary>
        /// Variable and LanguageTableId both map to ObjectType.Variable, and LocalVariable and
        /// LanguageTableLocalId both map to ObjectType.LocalVariable.
        /// </summary>
        private static ObjectType GetObjectTypeFromBindingType(BindingType bindingType)
        {
            return bindingType switch
            {
                BindingType.Alarm => ObjectType.Alarm,
                BindingType.Recipe => ObjectType.RecipeControl,
                BindingType.Target => ObjectType.Target,
                BindingType.GraphicObject => ObjectType.GraphicObject,
                BindingType.LanguageTableId => ObjectType.Variable,
                BindingType.Variable => ObjectType.Variable,
                BindingType.LanguageTableText => ObjectType.LanguageText,
                BindingType.LocalVariable => ObjectType.LocalVariable,
                BindingType.LanguageTableLocalId => ObjectType.LocalVariable,
                BindingType.ScanRate => ObjectType.ScanRate,
                BindingType.Logging => ObjectType.LoggingRecord,
                BindingType.Equipment => ObjectType.Equipment,
                BindingType.AlarmGroups => ObjectType.AlarmGroup,
                _ => throw new ArgumentOutOfRangeException(nameof(bindingType), bindingType, null)
            };
        }

        /// <summary>
        /// Returns false, with null sources, when the root does not suit the binding type.
        /// Otherwise it collects every BindSourceWrapperNode's BindingSourceInfo in Flatten order
        /// and marks each one parsed. A tree with no sources still returns true, with an empty
        /// list.
        /// </summary>
        private static bool ValidateAndUpdateBindingSources(
            ExpressionWrapperNode expressionWrapperNode,
            BindingType bindingType,
            out IList<BindingSourceInfo> bindingSources)
        {

            if (!IsValidRootNode(expressionWrapperNode, bindingType))
            {
                bindingSources = null;
                return false;
            }

            bindingSources = new List<BindingSourceInfo>();
            // The flag is cleared after the first item, so only the first source in Flatten order
            // gets IsPrimarySource set; later ones keep whatever value they already had.
            var isPrimarySource = true;

            foreach (var bindingSourceInfo in expressionWrapperNode.Flatten().OfType<BindSourceWrapperNode>()
                .Select(n => n.BindingSourceInfo))
            {
                if (isPrimarySource)
                {
                    bindingSourceInfo.IsPrimarySource = true;
                }

                bindingSourceInfo.IsParsed = true;
                isPrimarySource = false;
                bindingSources.Add(bindingSourceInfo);
            }

            return true;
        }

        /// <summary>
        /// Expression accepts any root. The variable and language-id types need the root itself to
        /// be a source node, though it may have children. Every other type also needs a source node
        /// that has no children, counting null Children as none, and is not an
        /// ArrayIndirectWrapperNode.
        /// </summary>
        private static bool IsValidRootNode(ExpressionWrapperNode rootNode, BindingType bindingType)
        {
            return bindingType switch
            {
                BindingType.Expression => true,
                BindingType.Variable => rootNode is BindSourceWrapperNode,
                BindingType.LocalVariable => rootNode is BindSourceWrapperNode,
                BindingType.LanguageTableId => rootNode is BindSourceWrapperNode,
                BindingType.LanguageTableLocalId => rootNode is BindSourceWrapperNode,
                _ => !(rootNode is ArrayIndirectWrapperNode) && rootNode is BindSourceWrapperNode &&
                     (rootNode.Children?.Count ?? 0) == 0
            };
        }

        /// <summary>
        /// Checks a source's object type against the binding type. For a LocalVariable binding, the
        /// result is always false without screen context. With screen context, a LocalVariable
        /// source passes in any position, while Variable, GraphicObject or Screen sources pass only
        /// when isFirstSource is false. Binding types without an arm, such as AlarmGroups, return
        /// false.
        /// </summary>
        private static bool IsValidObjectType(BindingType bindingType, BindingSourceInfo sourceInfo, bool isFirstSource,
            bool hasScreenContext)
        {
            return bindingType switch
            {
                BindingType.Alarm => sourceInfo.ObjectType switch
                {
                    ObjectType.AllAlarm => true,
                    ObjectType.SystemErrorGroup => true,
                    ObjectType.OperationLog => true,
                    ObjectType.Alarm => true,
                    ObjectType.AlarmGroup => true,
                    _ => false
                },
                BindingType.Variable => IsVariableObjectType(sourceInfo,
                    isFirstSource, hasScreenContext),
                BindingType.GraphicObject => hasScreenContext ? sourceInfo.ObjectType is ObjectType.Screen or ObjectType.GraphicObject : sourceInfo.ObjectType is ObjectType.UserDefinedVariables or ObjectType.UserDefinedVariable,
                BindingType.Target => sourceInfo.ObjectType == ObjectType.Target,
                BindingType.Recipe => sourceInfo.ObjectType is ObjectType.RecipeControl or ObjectType.Ingredient,
                BindingType.LanguageTableId => sourceInfo.ObjectType == ObjectType.Variable,
                BindingType.LanguageTableText => sourceInfo.ObjectType == ObjectType.LanguageText,
                BindingType.LocalVariable => hasScreenContext &&
                                                (sourceInfo.ObjectType == ObjectType.LocalVariable ||
                                                 !isFirstSource && sourceInfo.ObjectType is ObjectType.Variable or ObjectType.GraphicObject or ObjectType.Screen),
                BindingType.LanguageTableLocalId => hasScreenContext && sourceInfo.ObjectType == ObjectType.LocalVariable,
                BindingType.ScanRate => sourceInfo.ObjectType ==
                                                                 ObjectType.ScanRate,
                BindingType.Logging => sourceInfo.ObjectType == ObjectType.LoggingRecord,
                BindingType.Equipment => sourceInfo.ObjectType == ObjectType.Equipment,
                BindingType.Expression => sourceInfo.ObjectType switch
                {
                    ObjectType.Target => true,
                    ObjectType.Variable => true,
                    ObjectType.RecipeControl => true,
                    ObjectType.Ingredient => true,
                    ObjectType.AllAlarm => true,
                    ObjectType.AlarmGroup => true,
                    ObjectType.Alarm => true,
                    ObjectType.OperationLog => true,
                    _ => false
                },
                _ => false
            };
        }

        /// <summary>
        /// A Variable source always passes; LocalVariable, GraphicObject or Screen sources pass
        /// only when they are not the first source and screen context exists. The is ... or ...
        /// pattern binds tighter than &amp;&amp;, so hasScreenContext applies to all three types.
        /// </summary>
        private static bool IsVariableObjectType(BindingSourceInfo sourceInfo, bool isFirstSource,
            bool hasScreenContext)
        {
            var isValidContext =
                hasScreenContext && sourceInfo.ObjectType is ObjectType.LocalVariable or ObjectType.GraphicObject or ObjectType.Screen;

            return sourceInfo.ObjectType == ObjectType.Variable ||
                   !isFirstSource && isValidContext;
        }

        /// <summary>
        /// Unlike the Try methods, this throws on empty text and does no root or object-type
        /// validation. A failed parse gives an empty array, and the sources come back without
        /// IsPrimarySource or IsParsed being set.
        /// </summary>
        ICollection<BindingSourceInfo> IBindingTextParser.ParseBindingExpression(BindingType bindingType,
            string bindingText)
        {
            if (string.IsNullOrEmpty(bindingText))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(bindingText));
            }

            // Language text skips parsing and always returns a one-element array holding whatever
            // the helper returns.
            if (bindingType == BindingType.LanguageTableText)
            {
                return new[] { ExpressionHelper.GetLanguageObjectInfo(bindingText) };
            }

            if (!ExpressionHelper.TryParseExpression(bindingText, bindingType, out var expressionWrapperNode,
                out var error))
            {
                return Array.Empty<BindingSourceInfo>();
            }

            return expressionWrapperNode.Flatten().OfType<BindSourceWrapperNode>()
                .Select(wrapperNode => wrapperNode.BindingSourceInfo).ToList();
        }

        /// <summary>
        /// Rewrites bindingText so that a source named replaceInfo.OldObjectName refers to
        /// NewObjectName. Expression-like bindings are rewritten through the parsed tree. Alarm
        /// groups use a plain text replace. Anything else is rebuilt as a single source from its
        /// object and property names.
        /// </summary>
        string IBindingTextParser.ReplaceBindingSource(BindingSourceReplaceInfo replaceInfo, string bindingText,
            BindingType bindingType)
        {
            if (replaceInfo is null)
            {
                throw Exceptions.ArgumentNull(nameof(replaceInfo));
            }

            if (string.IsNullOrEmpty(bindingText))
            {
                throw Exceptions.ArgumentCannotBeEmpty(nameof(bindingText));
            }

            if (IsExpressionBinding(bindingType, bindingText))
            {
                return GetExpressionStringFromWrapperNode(replaceInfo, bindingText, bindingType);
            }

            if (bindingType == BindingType.AlarmGroups)
            {
                // Replaces every occurrence of the combined old name without parsing;
                // string.Replace(string, string) compares ordinally, so the match is
                // case-sensitive.
                return bindingText.Replace(PropertyObjectExtensions.CombineNames("AlarmGroup", replaceInfo.OldObjectName),
                    PropertyObjectExtensions.CombineNames("AlarmGroup", replaceInfo.NewObjectName));
            }

            var objectInfo = ExpressionHelper.GetBindingSourceInfo(bindingText, bindingType);

            // Text that cannot be read as a single source is returned unchanged.
            if (objectInfo is null)
            {
                return bindingText;
            }

            // A source of another object type is left alone, except that renaming an Interface
            // also applies to SimpleParameter sources.
            if (!objectInfo.ObjectType.Equals(replaceInfo.ObjectType) &&
                !IsContentReplaceBindingSource(objectInfo, replaceInfo))
            {
                return bindingText;
            }

            var prefix = ExpressionHelper.GetBindingPrefix(objectInfo!.ObjectType);

            // Matches either the object name alone or the object and property joined, both
            // case-sensitive, unlike the tree path, which compares the object name ignoring case.
            // On a match, the property is replaced only if the source has one and a new property
            // name is given.
            if (string.Equals(objectInfo!.ObjectFullName, replaceInfo.OldObjectName, StringComparison.Ordinal) ||
                string.Equals(
                    PropertyExtensions.JoinPropertyNames(objectInfo.ObjectFullName, objectInfo.PropertyFullName),
                    replaceInfo.OldObjectName,
                    StringComparison.Ordinal))
            {
                objectInfo.ObjectFullName = replaceInfo.NewObjectName;
                if (!string.IsNullOrEmpty(objectInfo.PropertyFullName) &&
                    !string.IsNullOrEmpty(replaceInfo.NewPropertyName))
                {
                    objectInfo.PropertyFullName = replaceInfo.NewPropertyName;
                }
            }

            // The text is rebuilt from its parts even when no name matched. The prefix is kept
            // only if the original text began with it, compared ignoring case. TrimEnd('.') drops
            // the separator when there is no property: object "Tank" with an empty property gives
            // "Tank." and then "Tank".
            return !bindingText.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                ? $"{objectInfo.ObjectFullName}.{objectInfo.PropertyFullName}".TrimEnd('.')
                : $"{prefix}{objectInfo.ObjectFullName}.{objectInfo.PropertyFullName}".TrimEnd('.');
        }

        /// <summary>
        /// An Interface rename targets SimpleParameter sources; every other pairing of types gives
        /// false.
        /// </summary>
        private static bool IsContentReplaceBindingSource(BindingSourceInfo bindingSourceInfo,
            BindingSourceReplaceInfo bindingSourceReplaceInfo)
        {
            return bindingSourceInfo.ObjectType == ObjectType.SimpleParameter &&
                   bindingSourceReplaceInfo.ObjectType == ObjectType.Interface;
        }

        private static void UpdateObjectNameAndPropertyName(BindingSourceReplaceInfo replaceInfo,
            BindingSourceInfo objectInfo, string replacedName)
        {
            objectInfo.ObjectFullName = replacedName;
            ReplacePropertyFullName(replaceInfo, objectInfo);
        }

        /// <summary>
        /// No new property name means no property change. With no old property name, any property
        /// is replaced; otherwise only an exact, case-sensitive match is. For example, with old
        /// "Value" and new "State", property "Value" becomes "State" and property "Alarm" stays.
        /// </summary>
        private static void ReplacePropertyFullName(BindingSourceReplaceInfo replaceInfo, BindingSourceInfo objectInfo)
        {
            if (string.IsNullOrEmpty(replaceInfo.NewPropertyName))
            {
                return;
            }

            if (string.IsNullOrEmpty(replaceInfo.OldPropertyName) ||
                objectInfo.PropertyFullName == replaceInfo.OldPropertyName)
            {
                objectInfo.PropertyFullName = replaceInfo.NewPropertyName;
            }
        }

        /// <summary>
        /// Text that fails to parse is returned unchanged. Otherwise each source node is updated in
        /// place, and the result is the tree's ToExpressionString output rather than an edit of the
        /// original text.
        /// </summary>
        private static string GetExpressionStringFromWrapperNode(BindingSourceReplaceInfo replaceInfo,
            string bindingText, BindingType bindingType)
        {
            if (!ExpressionHelper.TryParseExpression(bindingText, bindingType, out var expressionWrapperNode,
                out _))
            {
                return bindingText;
            }

            foreach (var wrapperNode in expressionWrapperNode.Flatten().OfType<BindSourceWrapperNode>())
            {
                UpdateBindSourceWrapperNodeFromReplaceInfo(replaceInfo, wrapperNode);
            }

            return expressionWrapperNode.ToExpressionString();
        }

        private static void UpdateBindSourceWrapperNodeFromReplaceInfo(BindingSourceReplaceInfo replaceInfo,
            BindSourceWrapperNode wrapperNode)
        {
            // Interface renames look for SimpleParameter nodes; any other rename looks for nodes
            // of its own object type.
            var expectedObjectType = replaceInfo.ObjectType == ObjectType.Interface
                ? ObjectType.SimpleParameter
                : replaceInfo.ObjectType;

            if (wrapperNode.BindingSourceInfo.ObjectType != expectedObjectType)
            {
                return;
            }

            var bindingSourceObjectName = wrapperNode.BindingSourceInfo.ObjectFullName;
            var bindingSourcePropertyName = wrapperNode.BindingSourceInfo.PropertyFullName;

            // The object name alone is compared ignoring case, while the joined object and
            // property name is compared exactly.
            if (string.Equals(bindingSourceObjectName, replaceInfo.OldObjectName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(
                    PropertyExtensions.JoinPropertyNames(bindingSourceObjectName, bindingSourcePropertyName),
                    replaceInfo.OldObjectName,
                    StringComparison.Ordinal))
            {
                wrapperNode.BindingSourceInfo.ObjectFullName = replaceInfo.NewObjectName;

                // ReplaceAllPropertyNames puts the new property on any node that already has a
                // property; otherwise ReplacePropertyFullName's old-name rules decide.
                if (replaceInfo.ReplaceAllPropertyNames)
                {
                    if (!string.IsNullOrEmpty(wrapperNode.BindingSourceInfo.PropertyFullName) &&
                        !string.IsNullOrEmpty(replaceInfo.NewPropertyName))
                    {
                        wrapperNode.BindingSourceInfo.PropertyFullName = replaceInfo.NewPropertyName;
                    }
                }
                else
                {
                    ReplacePropertyFullName(replaceInfo, wrapperNode.BindingSourceInfo);
                }
            }
            else
            {
                // With no direct match, array-path matching is tried instead.
                UpdateObjectAndPropertyNameFromReplaceInfo(replaceInfo, bindingSourceObjectName, wrapperNode,
                    bindingSourcePropertyName);
            }
        }

        private static void UpdateObjectAndPropertyNameFromReplaceInfo(BindingSourceReplaceInfo replaceInfo,
            string bindingSourceObjectName, BindSourceWrapperNode wrapperNode, string bindingSourcePropertyName)
        {
            // First tries the object name alone. If that changes nothing and the node has a
            // property, it tries again with the object and property joined, and the rewritten
            // joined string is then stored as ObjectFullName.
            var replacedName = ReplaceVariableObjectFullName(bindingSourceObjectName, replaceInfo);

            if (replacedName != bindingSourceObjectName)
            {
                UpdateObjectNameAndPropertyName(replaceInfo, wrapperNode.BindingSourceInfo, replacedName);
            }
            else if (!string.IsNullOrEmpty(bindingSourcePropertyName))
            {
                // special case for when the full name is 'GF[0]' and match string is 'GF[0].ValueState'
                bindingSourceObjectName =
                    PropertyExtensions.JoinPropertyNames(bindingSourceObjectName, bindingSourcePropertyName);
                replacedName = ReplaceVariableObjectFullName(bindingSourceObjectName, replaceInfo);

                if (replacedName != bindingSourceObjectName)
                {
                    UpdateObjectNameAndPropertyName(replaceInfo, wrapperNode.BindingSourceInfo, replacedName);
                }
            }
        }

        /// <summary>
        /// Only names containing '[' are considered. Indices are normalized through
        /// GetDefaultArrayPath with "0" before matching, so a rename written against index 0
        /// reaches the other indices too.
        /// </summary>
        private static string ReplaceVariableObjectFullName(string bindingSourceObjectName,
            BindingSourceReplaceInfo replaceInfo)
        {
            if (!bindingSourceObjectName.Contains('['))
            {
                return bindingSourceObjectName;
            }

            // special case where fullName is 'GF[X]' where X is index > 0
            // if replaceInfo.OldObjectName value is GF[0], going to replace GF[x] cases with GF[0] then
            // the new GF[x] after replacement will be replaced with GF[n]. 
            var objectNameWithDefaultIndex = ExpressionHelper.GetDefaultArrayPath(bindingSourceObjectName, "0");

            // If the normalized name equals the old name, the whole name becomes NewObjectName:
            // normalized "GF[0]" with old "GF[0]" and new "GH[0]" returns "GH[0]".
            if (objectNameWithDefaultIndex.Equals(replaceInfo.OldObjectName, StringComparison.Ordinal))
            {
                objectNameWithDefaultIndex = replaceInfo.NewObjectName;
                return objectNameWithDefaultIndex;
            }

            const char appendTextStart = '[';

            // If the old name is followed by '[' anywhere in the normalized name, that part is
            // replaced: normalized "GF[0]" with old "GF" and new "GH" gives "GH[0]". The returned
            // text keeps the normalized indices, not the original ones.
            if (objectNameWithDefaultIndex.Contains(replaceInfo.OldObjectName + appendTextStart))
            {
                return GetReplacedObjectName(replaceInfo, objectNameWithDefaultIndex, appendTextStart);
            }

            const char appendTextPropertySetter = '.';

            // If neither '[' nor '.' follows the old name, the original, un-normalized name comes
            // back, which the caller reads as no match.
            if (!objectNameWithDefaultIndex.Contains(replaceInfo.OldObjectName + appendTextPropertySetter))
            {
                return bindingSourceObjectName;
            }
            
            return GetReplacedObjectName(replaceInfo, objectNameWithDefaultIndex, appendTextPropertySetter);
        }

        /// <summary>
        /// string.Replace rewrites every occurrence. Appending the suffix to both names stops old
        /// "GF" from matching inside "GF2[0]".
        /// </summary>
        private static string GetReplacedObjectName(BindingSourceReplaceInfo replaceInfo,
            string objectNameWithDefaultIndex, char suffixToAppend)
        {
            objectNameWithDefaultIndex = objectNameWithDefaultIndex.Replace(
                replaceInfo.OldObjectName + suffixToAppend,
                replaceInfo.NewObjectName + suffixToAppend);

            return objectNameWithDefaultIndex;
        }

        /// <summary>
        /// Expression bindings, and variable-style bindings whose text is array-indirect, are
        /// rewritten through the parsed tree.
        /// </summary>
        private static bool IsExpressionBinding(BindingType type, string bindingText)
        {
            return type == BindingType.Expression ||
                   (IsVariableRelatedCondition(type) && BindingHelper.IsArrayIndirect(bindingText));
        }

        /// <summary>
        /// The default arm adds LanguageTableLocalId to the three listed cases; every other binding
        /// type is false.
        /// </summary>
        private static bool IsVariableRelatedCondition(BindingType type)
        {
            switch (type)
            {
                case BindingType.Variable:
                case BindingType.LanguageTableId:
                case BindingType.LocalVariable:
                    return true;
                default:
                    return type == BindingType.LanguageTableLocalId;
            }
        }
    }
}
