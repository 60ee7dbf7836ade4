/*
 * Converts parsed legacy script statements into operator token nodes, each hung under the caller's
 * token node and paired with a block of named properties. Most converters follow one sequence:
 * create the operator node, attach it, seed a property dictionary with a fixed "Type", parse the
 * statement's operands into the node, and then map the node's children by position to named
 * connections before CreateBlock consumes the dictionary. The order matters, because
 * SetConnectionNode reads children that exist only after parsing. Some converters also read
 * literal parameters from the statement tree by position. Others take values from fixed lookup
 * tables, with a default when no entry matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.BindingSystem;

namespace Domain.Core.Common.Compatibility.Legacy
{
    internal partial class CompoundStatementsHandler
    {
        /// <summary>
        /// Builds a NumericToString operator with optional formatting flags read from the call's
        /// parameter list. Destination and Source come from the first two parsed children.
        /// </summary>
        private void CreateNumericToString(ScriptNode rootNode, TokenNode tokenNode)
        {
            var numericToStringOperatorNode =
                CreateNewTokenNode(TokenTypes.NumericToStringOperator, tokenNode);

            tokenNode.AddChild(numericToStringOperatorNode);

            var numericToStringOperatorProperties = new Dictionary<string, object?>
            {
                { "Type", "NumericToString" }
            };

            // Formatting parameters are read only for an expression statement whose first child
            // has at least two children; the second of those holds the parameter list.
            if (rootNode is ExpressionStatementNode && rootNode.Children.FirstOrDefault().As<ScriptNode>() is { Children.Count: > 1 } minNode)
            {
                var nodeParameters = minNode.Children[1].As<ScriptNode>();
                // More than three parameters are required before indexes 2 and 3 are read with
                // ElementAt, so those reads cannot run past the end. Index 4 uses
                // ElementAtOrDefault because a fifth parameter may be absent; in that case null is
                // passed to the converter.
                if (nodeParameters.Children.OfType<ScriptNode>().Count() > 3)
                {
                    // Each property is set only when its conversion succeeds, so a parameter that
                    // fails to convert leaves the key out rather than storing a default.
                    if (PrimitiveValueConverter.TryConvert(nodeParameters.Children.OfType<ScriptNode>().ElementAt(2), out bool isZeroSuppressValue))
                        numericToStringOperatorProperties["IsZeroSuppress"] = isZeroSuppressValue;

                    if (PrimitiveValueConverter.TryConvert(nodeParameters.Children.OfType<ScriptNode>().ElementAt(3), out NumericDataFormats dataFormatValue))
                        numericToStringOperatorProperties["DataFormat"] = PrimitiveValueConverter.ConvertToString(dataFormatValue);

                    if (PrimitiveValueConverter.TryConvert(nodeParameters.Children.OfType<ScriptNode>().ElementAtOrDefault(4), out int integerDigitValue))
                        numericToStringOperatorProperties["IntegerDigits"] = integerDigitValue;
                }
            }

            // Parsing must come before the connections, because SetConnectionNode looks up
            // children that ParseRootNode adds to the operator node.
            ParseRootNode(rootNode, numericToStringOperatorNode);

            var index = 0;
            // Post-increment gives Destination child 0 and Source child 1.
            SetConnectionNode(numericToStringOperatorProperties, "Destination", numericToStringOperatorNode, index++);
            SetConnectionNode(numericToStringOperatorProperties, "Source", numericToStringOperatorNode, index);

            CreateBlock(numericToStringOperatorNode, numericToStringOperatorProperties);
        }

        /// <summary>
        /// Mirrors CreateNumericToString, except parameter index 3 is read as an integer count of
        /// source decimal places instead of a data format.
        /// </summary>
        private void CreateFloatToString(ScriptNode rootNode, TokenNode tokenNode)
        {
            var floatToStringOperatorNode =
                CreateNewTokenNode(TokenTypes.FloatToStringOperator, tokenNode);

            tokenNode.AddChild(floatToStringOperatorNode);

            var floatToStringOperatorProperties = new Dictionary<string, object?>
            {
                { "Type", "FloatToString" }
            };

            if (rootNode is ExpressionStatementNode && rootNode.Children.FirstOrDefault().As<ScriptNode>() is { Children.Count: > 1 } minNode)
            {
                var nodeParameters = minNode.Children[1].As<ScriptNode>();
                if (nodeParameters.Children.OfType<ScriptNode>().Count() > 3)
                {
                    if (PrimitiveValueConverter.TryConvert(nodeParameters.Children.OfType<ScriptNode>().ElementAt(2), out bool isZeroSuppressValue))
                        floatToStringOperatorProperties["IsZeroSuppress"] = isZeroSuppressValue;

                    if (PrimitiveValueConverter.TryConvert(nodeParameters.Children.OfType<ScriptNode>().ElementAt(3), out int sourceFloatDecimalPlacesValue))
                        floatToStringOperatorProperties["SourceFloatDecimalPlaces"] = sourceFloatDecimalPlacesValue;

                    if (PrimitiveValueConverter.TryConvert(nodeParameters.Children.OfType<ScriptNode>().ElementAtOrDefault(4), out int integerDigitValue))
                        floatToStringOperatorProperties["IntegerDigits"] = integerDigitValue;
                }
            }

            ParseRootNode(rootNode, floatToStringOperatorNode);

            var index = 0;
            SetConnectionNode(floatToStringOperatorProperties, "Destination", floatToStringOperatorNode, index++);
            SetConnectionNode(floatToStringOperatorProperties, "Source", floatToStringOperatorNode, index);

            CreateBlock(floatToStringOperatorNode, floatToStringOperatorProperties);
        }

        /// <summary>
        /// Builds a StringToNumeric operator whose only optional setting is the data format at
        /// parameter index 2.
        /// </summary>
        private void CreateStringToNumeric(ScriptNode rootNode, TokenNode tokenNode)
        {
            var stringToNumericOperatorNode =
                CreateNewTokenNode(TokenTypes.StringToNumericOperator, tokenNode);

            tokenNode.AddChild(stringToNumericOperatorNode);

            var stringToNumericOperatorProperties = new Dictionary<string, object?>
            {
                { "Type", "StringToNumeric" }
            };

            if (rootNode is ExpressionStatementNode && rootNode.Children.FirstOrDefault().As<ScriptNode>() is { Children.Count: > 1 } minNode)
            {
                var nodeParameters = minNode.Children[1].As<ScriptNode>();
                // The guard only needs two parameters, yet index 2 is read. ElementAtOrDefault
                // keeps this from throwing: with exactly two parameters it yields null, and
                // DataFormat is set only if the converter accepts that.
                if (nodeParameters.Children.OfType<ScriptNode>().Count() > 1)
                {
                    if (PrimitiveValueConverter.TryConvert(nodeParameters.Children.OfType<ScriptNode>().ElementAtOrDefault(2), out NumericDataFormats dataFormatValue))
                        stringToNumericOperatorProperties["DataFormat"] = PrimitiveValueConverter.ConvertToString(dataFormatValue);
                }
            }

            ParseRootNode(rootNode, stringToNumericOperatorNode);

            var index = 0;
            SetConnectionNode(stringToNumericOperatorProperties, "Destination", stringToNumericOperatorNode, index++);
            SetConnectionNode(stringToNumericOperatorProperties, "Source", stringToNumericOperatorNode, index);

            CreateBlock(stringToNumericOperatorNode, stringToNumericOperatorProperties);
        }

        /// <summary>
        /// Builds a left/right substring operator that is always fixed to extract from the left. No
        /// parameters are inspected.
        /// </summary>
        private void ExtractStringLeftRightToString(ScriptNode rootNode, TokenNode tokenNode)
        {
            var extractStringLeftRightOperatorNode =
                CreateNewTokenNode(TokenTypes.ExtractStringLeftRightOperator, tokenNode);

            tokenNode.AddChild(extractStringLeftRightOperatorNode);

            var extractStringLeftRightOperatorProperties = new Dictionary<string, object?>
            {
                { "Type", "ExtractStringLeftRight" },
                {"SelectedWayToExtract", "FromLeft"}
            };

            ParseRootNode(rootNode, extractStringLeftRightOperatorNode);

            // Children map in order: 0 to Destination, 1 to LeftCondition and 2 to Source. Any
            // slot beyond the parsed child count is left out of the dictionary.
            var index = 0;
            SetConnectionNode(extractStringLeftRightOperatorProperties, "Destination", extractStringLeftRightOperatorNode, index++);
            SetConnectionNode(extractStringLeftRightOperatorProperties, "LeftCondition", extractStringLeftRightOperatorNode, index++);
            SetConnectionNode(extractStringLeftRightOperatorProperties, "Source", extractStringLeftRightOperatorNode, index);

            CreateBlock(extractStringLeftRightOperatorNode, extractStringLeftRightOperatorProperties);
        }

        /// <summary>
        /// Builds a middle-substring operator with four positional connections, from Destination at
        /// child 0 through Source at child 3.
        /// </summary>
        private void ExtractStringMiddleToString(ScriptNode rootNode, TokenNode tokenNode)
        {
            var extractStringLeftRightOperatorNode =
                CreateNewTokenNode(TokenTypes.ExtractStringMiddleOperator, tokenNode);

            tokenNode.AddChild(extractStringLeftRightOperatorNode);

            var extractStringLeftRightOperatorProperties = new Dictionary<string, object?>
            {
                { "Type", "ExtractExtractStringMiddle" }
            };

            ParseRootNode(rootNode, extractStringLeftRightOperatorNode);

            var index = 0;
            SetConnectionNode(extractStringLeftRightOperatorProperties, "Destination", extractStringLeftRightOperatorNode, index++);
            SetConnectionNode(extractStringLeftRightOperatorProperties, "LeftCondition", extractStringLeftRightOperatorNode, index++);
            SetConnectionNode(extractStringLeftRightOperatorProperties, "RightCondition", extractStringLeftRightOperatorNode, index++);
            SetConnectionNode(extractStringLeftRightOperatorProperties, "Source", extractStringLeftRightOperatorNode, index);

            CreateBlock(extractStringLeftRightOperatorNode, extractStringLeftRightOperatorProperties);
        }

        /// <summary>
        /// Builds a string-length operator with Destination at child 0 and Source at child 1.
        /// </summary>
        private void CreateStringLength(ScriptNode rootNode, TokenNode tokenNode)
        {
            var getStringLengthOperatorNode =
                CreateNewTokenNode(TokenTypes.GetStringLengthOperator, tokenNode);

            tokenNode.AddChild(getStringLengthOperatorNode);

            var getStringLengthOperatorProperties = new Dictionary<string, object?>
            {
                { "Type", "GetStringLength" }
            };

            ParseRootNode(rootNode, getStringLengthOperatorNode);

            var index = 0;
            SetConnectionNode(getStringLengthOperatorProperties, "Destination", getStringLengthOperatorNode, index++);
            SetConnectionNode(getStringLengthOperatorProperties, "Source", getStringLengthOperatorNode, index);

            CreateBlock(getStringLengthOperatorNode, getStringLengthOperatorProperties);
        }

        /// <summary>
        /// Stores the unique id of the token at the given child position under the property name.
        /// If the node has no child at that index, the key is left unset rather than written as
        /// null. If the child exists but has no token, the key is written with a null value.
        /// </summary>
        private void SetConnectionNode(Dictionary<string, object?> propertyDictionary, string propertyName,
         TokenNode parenrNode, int connectionIndex)
        {
            if (parenrNode.Children.Count > connectionIndex)
                propertyDictionary[propertyName] = parenrNode.Children[connectionIndex].Token?.UniqueId;
        }

        /// <summary>
        /// Builds a search operator whose connections are ordered differently from the others: the
        /// search string is child 0, the array to search is child 1, and Result is the last, child
        /// 2.
        /// </summary>
        private void CreateSearchString(ScriptNode rootNode, TokenNode tokenNode)
        {
            var searchStringOperatorNode =
                CreateNewTokenNode(TokenTypes.SearchStringOperator, tokenNode);

            tokenNode.AddChild(searchStringOperatorNode);

            var searchStringOperatorProperties = new Dictionary<string, object?>
            {
                { "Type", "SearchString" }
            };

            ParseRootNode(rootNode, searchStringOperatorNode);

            var index = 0;
            SetConnectionNode(searchStringOperatorProperties, "SearchString", searchStringOperatorNode, index++);
            SetConnectionNode(searchStringOperatorProperties, "StringArrayForSearch", searchStringOperatorNode, index++);
            SetConnectionNode(searchStringOperatorProperties, "Result", searchStringOperatorNode, index);

            CreateBlock(searchStringOperatorNode, searchStringOperatorProperties);
        }

        /// <summary>
        /// Builds an assignment operator. CreateAssignmentOperatorToken runs on the new node before
        /// the statement's children are parsed into it, and no property block is created here.
        /// </summary>
        private void CreateAssignment(ScriptNode rootNode, TokenNode tokenNode)
        {
            var numericAssignmentOperatorNode =
                CreateNewTokenNode(TokenTypes.NumericAssignmentOperator, tokenNode);

            tokenNode.AddChild(numericAssignmentOperatorNode);
            CreateAssignmentOperatorToken(numericAssignmentOperatorNode, rootNode);
            ParseRootNode(rootNode, numericAssignmentOperatorNode);
        }

        /// <summary>
        /// Chooses the beep mode from the text of the first child's first child. That path is
        /// reached with First and an indexer, so it throws when either level is empty.
        /// </summary>
        private void CreateBeep(ScriptNode node, TokenNode tokenNode)
        {
            var nodeType = node.Children.First().As<ScriptNode>().Children[0].As<ScriptNode>().ToString();
            BeepOperationType type;
            switch (nodeType)
            {
                case "BeepOff":
                    type = BeepOperationType.Off;
                    break;
                case "BeepOneShot":
                    type = BeepOperationType.OneShot;
                    break;
                case "BeepOn":
                // Any text other than "BeepOff" or "BeepOneShot" falls through to On, so an
                // unrecognised name produces a continuous beep rather than an error.
                default:
                    type = BeepOperationType.On;
                    break;
            }

            var beepNode = CreateNewTokenNode(TokenTypes.BeepOperator, tokenNode);
            tokenNode.AddChild(beepNode);
            // The operation type is stored as a long cast of the enum value, not as its name.
            CreateBlock(beepNode,
                new Dictionary<string, object?>
                {
                    { "Type", "Beep" }, {"OperationType", (long)type }
                });
        }

        /// <summary>
        /// Maps the node's runtime class name, without namespace, to an arithmetic, bitwise or
        /// shift operator token. For example, a node whose class is ModuloExpressionNode yields
        /// ModOperator. Unlisted class names fall back to AddOperator. The table is rebuilt on
        /// every call.
        /// </summary>
        private static TokenTypes GetBinaryOperatorTokenType(ScriptNode rootNode)
        {
            var tokenTypeMappings = new Dictionary<string, TokenTypes>
            {
                {"AddExpressionNode",TokenTypes.AddOperator },
                {"SubtractExpressionNode",TokenTypes.SubOperator },
                {"MultiplyExpressionNode",TokenTypes.MulOperator },
                {"DivideExpressionNode",TokenTypes.DivOperator },
                {"ModuloExpressionNode",TokenTypes.ModOperator },
                {"BitwiseAndExpressionNode",TokenTypes.AndOperator },
                {"BitwiseOrExpressionNode",TokenTypes.OrOperator },
                {"ExclusiveOrExpressionNode",TokenTypes.XorOperator },
                {"LeftShiftExpressionNode",TokenTypes.LeftShiftOperator },
                {"RightShiftExpressionNode",TokenTypes.RightShiftOperator },
            };

            var tokenType = TokenTypes.AddOperator;
            var nodeType = rootNode.GetType().Name;
            if (tokenTypeMappings.TryGetValue(nodeType, out var resultType))
                tokenType = resultType;

            return tokenType;
        }

        /// <summary>
        /// Builds a binary arithmetic or bitwise operator node. The operands are parsed with
        /// ParseRootScriptNode, not with the ParseRootNode used by the other converters.
        /// </summary>
        private void CreateBinaryOperation(ScriptNode rootNode, TokenNode tokenNode)
        {
            var binaryNode =
                CreateNewTokenNode(GetBinaryOperatorTokenType(rootNode), tokenNode);

            tokenNode.AddChild(binaryNode);
            CreateBinaryOperatorToken(binaryNode, rootNode);
            ParseRootScriptNode(rootNode, binaryNode);
        }

        /// <summary>
        /// Builds a blink operator with two colours and a speed taken from fixed positions in the
        /// call's parameter list.
        /// </summary>
        private void CreateBlink(ScriptNode node, TokenNode tokenNode)
        {
            var colorBlinkOperatorNode =
                CreateNewTokenNode(TokenTypes.ColorBlinkOperator, tokenNode);

            tokenNode.AddChild(colorBlinkOperatorNode);

            var blinkActionStatement = node.Children.First().As<ScriptNode>();
            // The parameter node is indexed directly up to position 5, so it must have at least
            // six children, or this throws. Position 0 is the blink target, positions 1 and 2 give
            // the first colour's index flag and value, 3 and 4 the second colour's, and 5 the
            // speed.
            var compoundStatement = blinkActionStatement.Children[1].As<ScriptNode>();
            var colorBlinkOperatorProperties = new Dictionary<string, object?>
            {
                { "Type", "Blink" },
                { "Blink1", CreateColorValueFromString(compoundStatement.Children[1],compoundStatement.Children[2]) },
                { "Blink2", CreateColorValueFromString(compoundStatement.Children[3],compoundStatement.Children[4]) },
            };

            // BlinkSpeed is added only when position 5 converts to a long. A converted value with
            // no table entry becomes High.
            if (PrimitiveValueConverter.TryConvert(compoundStatement.Children[5], out long blinkSpeedValue))
                colorBlinkOperatorProperties["BlinkSpeed"] = GetBlinkSpeedValue(blinkSpeedValue);

            CreateBlock(colorBlinkOperatorNode, colorBlinkOperatorProperties);

            // The block is created before the target at parameter position 0 is parsed in as the
            // operator's child.
            ParseFromCompoundStatement(blinkActionStatement.Children[1].Children[0].As<ScriptNode>(),
            colorBlinkOperatorNode);
        }

        /// <summary>
        /// Looks up the named speed for a numeric code and falls back to High when the code has no
        /// entry.
        /// </summary>
        private static string GetBlinkSpeedValue(long speed) => BlinkSpeeds.TryGetValue(speed, out var blinkSpeedValue)
            ? blinkSpeedValue
            : High;

        /// <summary>
        /// Looks up the named self-download mode for a numeric code and falls back to Active when
        /// the code has no entry.
        /// </summary>
        private static string GetSelfDownloadModeValue(long mode) => SelfDownloadModes.TryGetValue(mode, out var selfDownloadModeValue)
    ? selfDownloadModeValue
    : Active;

        /// <summary>
        /// Builds a colour description from two parameter nodes.
        /// </summary>
        private static IDictionary<string, object?> CreateColorValueFromString(TreeNodeBase<ScriptNode> colorIndexEnabled, TreeNodeBase<ScriptNode> color)
        {
            var resultDictionary = new Dictionary<string, object?>();

            // ColorIndexEnabled is true unless the flag converts to false. A flag that cannot be
            // converted therefore counts as enabled.
            resultDictionary["ColorIndexEnabled"] =
                !PrimitiveValueConverter.TryConvert(colorIndexEnabled, out bool colorIndexEnabledValue) || colorIndexEnabledValue;

            // A colour that cannot be converted to a long is stored as 0.
            resultDictionary["Color"] = PrimitiveValueConverter.TryConvert(color, out long colorValue) ? colorValue : 0L;

            return resultDictionary;
        }

        /// <summary>
        /// Builds a block-trend operator. When the statement has no children, the operator node is
        /// still attached but no block is created.
        /// </summary>
        private void CreateBlockTrend(ScriptNode rootNode, TokenNode tokenNode)
        {
            var blockTrendOperatorNode = CreateNewTokenNode(TokenTypes.BlockTrendOperator, tokenNode);
            tokenNode.AddChild(blockTrendOperatorNode);

            var blockTrendOperatorProperties = new Dictionary<string, object?>
            {
                { "Type", "BlockTrend" }
            };

            if (rootNode.Children.Count > 0)
            {
                var firstCompoundStatement = rootNode.Children.First().As<ScriptNode>();
                // With fewer than two children there is no parameter list, so the block carries
                // only its Type.
                if (firstCompoundStatement.Children.Count >= 2)
                {
                    var nodeParameters = firstCompoundStatement.Children[1].As<ScriptNode>();
                    // The object name is the first parameter's text without namespace, or an empty
                    // string when there is no such parameter.
                    string selectedObjectName = nodeParameters.Children?.OfType<ScriptNode>().FirstOrDefault()?.ToStringExcludingNameSpace() ??
                                                 string.Empty;
                    blockTrendOperatorProperties["SelectedObjectName"] = selectedObjectName;
                    // An operation that is missing or cannot be converted defaults to "Clear".
                    blockTrendOperatorProperties["Operation"] = PrimitiveValueConverter.TryConvert(
                    nodeParameters.Children?.OfType<ScriptNode>().ElementAtOrDefault(1),
                    out BlockTrendOperations operation)
                        ? PrimitiveValueConverter.ConvertToString(operation)
                        : "Clear";

                    // The channel list is the third parameter's text, defaulting to "-1" when
                    // absent.
                    string channels = nodeParameters.Children?.OfType<ScriptNode>().ElementAtOrDefault(2)
                                            ?.ToString() ?? "-1";
                    // Square brackets are stripped so that list text such as "[1,2]" is stored as
                    // "1,2".
                    channels = channels.Replace("[", "").Replace("]", "");
                    blockTrendOperatorProperties["Channels"] = channels;
                }

                CreateBlock(blockTrendOperatorNode, blockTrendOperatorProperties);
            }
        }

        /// <summary>
        /// Passes CreateBoolAssignmentOperatorToken as the builder for a boolean assignment
        /// operator, leaving node creation and parsing to CreateTokenWithChild.
        /// </summary>
        private void CreateBoolAssignment(ScriptNode rootNode, TokenNode tokenNode)
        {
            CreateTokenWithChild(TokenTypes.BoolAssignmentOperator, CreateBoolAssignmentOperatorToken, rootNode, tokenNode);
        }

        /// <summary>
        /// Builds a Cancel operator whose block holds only its Type. The statement node is not
        /// read.
        /// </summary>
        private void CreateCancel(ScriptNode rootNode, TokenNode tokenNode)
        {
            var cancelNode =
                CreateNewTokenNode(TokenTypes.CancelOperator, tokenNode);

            tokenNode.AddChild(cancelNode);

            CreateBlock(cancelNode,
                new Dictionary<string, object?>
                {
                    { "Type", "Cancel" }
                });
        }

        /// <summary>
        /// Builds a blink-cancel operator, then parses the statement's first parameter into it.
        /// </summary>
        private void CreateCancelBlink(ScriptNode rootNode, TokenNode tokenNode)
        {
            var cancelBlinkOperatorNode =
                CreateNewTokenNode(TokenTypes.CancelBlinkOperator, tokenNode);

            tokenNode.AddChild(cancelBlinkOperatorNode);

            var cancelBlinkOperatorProperties = new Dictionary<string, object?>
            {
                { "Type", "CancelBlink" }
            };

            // BlinkTarget takes the unique id of the new node's first child token, and is null
            // when there is no child or no token.
            Guid? targetValue =
            cancelBlinkOperatorNode.Children.FirstOrDefault()?.Token?.UniqueId;

            cancelBlinkOperatorProperties["BlinkTarget"] = targetValue;

            CreateBlock(cancelBlinkOperatorNode, cancelBlinkOperatorProperties);

            // The parameter list is the first statement's second child, and its first entry is
            // parsed as the operator's child. Either level being absent makes this throw.
            var compoundStatement = rootNode.Children.First().As<ScriptNode>();
            ParseFromCompoundStatement(compoundStatement.Children[1].Children[0].As<ScriptNode>(),
              cancelBlinkOperatorNode);
        }


        /// <summary>
        /// Passes CreateClearOperationLogOperatorToken as the builder for the clear-log operator
        /// and leaves node creation to CreateTokenNode.
        /// </summary>
        private void CreateClearOperationLog(ScriptNode rootNode, TokenNode tokenNode)
        {
            CreateTokenNode(TokenTypes.ClearOperationLogOperator, CreateClearOperationLogOperatorToken, rootNode, tokenNode);
        }
    }
}
