/*
 * Turns parsed legacy script nodes into a tree of token nodes and registers handlers for
 * expression nodes. Most Create methods make a token of one operator type, attach it under the
 * parent token, and build a block from a parameter dictionary read at fixed child positions of the
 * script node. Several of them also pass nested script nodes back to ParseFromCompoundStatement,
 * so that nested statements end up under the new token. GetTokenType chooses between bool, string
 * and numeric assignment from a screen object's property type. The OnLoad methods fill _NodeTable
 * with lambdas keyed by expression node name, and each lambda hands off to ParseExpressionNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility.Legacy
{
    internal partial class CompoundStatementsHandler
    {
        /// <summary>
        /// Reads the text of the first child's first child. The text "Target.Reboot" exactly gives
        /// Reboot, and any other text gives Shutdown. The node must have both levels of children,
        /// because First and the [0] index throw on an empty list.
        /// </summary>
        private void CreateRuntimeApp(ScriptNode rootNode, TokenNode tokenNode)
        {
            var runtimeOperationType = rootNode.Children.First().As<ScriptNode>().Children[0].As<ScriptNode>().ToString()
                                       == "Target.Reboot"
                                           ? RuntimeOperationType.Reboot
                                           : RuntimeOperationType.Shutdown;
            var newToken = CreateNewTokenNode(TokenTypes.RuntimeApplicationOperator, tokenNode);
            tokenNode.AddChild(newToken);
            CreateBlock(newToken, new Dictionary<string, object> {{"Type", "RuntimeApplication"}, {"OperationType", runtimeOperationType.ToString()}});
        }

        private void CreateScreenChange(ScriptNode rootNode, TokenNode tokenNode)
        {
            var newToken = CreateNewTokenNode(TokenTypes.ScreenChangeOperator, tokenNode);
            tokenNode.AddChild(newToken);
            var parameters = new Dictionary<string, object> {{"Type", "ScreenChange"}};
            // The Source key is added only if the new token already has a first child whose Token
            // is set. That Token is cast to PropertyObject for its UniqueId, and the cast throws
            // on any other type.
            var sceneToken = newToken.Children.Count > 0 ? newToken.Children[0] : null;
            if (sceneToken?.Token != null) parameters.Add("Source", ((PropertyObject) sceneToken.Token).UniqueId);
            CreateBlock(newToken, parameters);

            // Nested statements are parsed after the block is built and hang under the new token.
            // First throws if the root has no ScriptNode child.
            foreach (var subRootNode in rootNode.Children.OfType<ScriptNode>().First().Children.OfType<ScriptNode>())
                ParseFromCompoundStatement(subRootNode, newToken);
        }

        private void CreateSecurity(ScriptNode rootNode, TokenNode tokenNode)
        {
            var newToken = CreateNewTokenNode(TokenTypes.SecurityOperator, tokenNode);
            tokenNode.AddChild(newToken);
            // Login is kept when the root has no children. Otherwise the value comes from the last
            // child of the first grandchild.
            var accessLevel = SecurityOperationType.Login;
            if (rootNode.Children.Count > 0)
                PrimitiveValueConverter.TryConvert(rootNode.Children.First().Children.First().Children.Last(), out accessLevel);

            CreateBlock(newToken,
                new Dictionary<string, object>
                {
                    {"Type", "Security"},
                    {"OperationType", (long) (int) accessLevel}
                });
        }

        private void CreateSelfDownload(ScriptNode rootNode, TokenNode tokenNode)
        {
            var newToken = CreateNewTokenNode(TokenTypes.SelfDownload, tokenNode);
            tokenNode.AddChild(newToken);

            var parameters = new Dictionary<string, object> {{"Type", "SelfDownload"}};
            // The nesting checks guard each level before it is indexed. The download node needs
            // more than five children before positions 4 and 5 are read.
            if (rootNode.Children.Count > 0)
            {
                var secondRootNode = rootNode.Children.First().As<ScriptNode>();
                if (secondRootNode.Children.Count > 1)
                {
                    var downloadNode = secondRootNode.Children[1].As<ScriptNode>();
                    if (downloadNode.Children.Count > 5)
                    {
                        // With six children, element 4 becomes Mode through
                        // GetSelfDownloadModeValue and element 5 becomes PortNumber. Each key is
                        // set only if its conversion to int succeeds.
                        if (PrimitiveValueConverter.TryConvert<int>(downloadNode.Children?.OfType<ScriptNode>().ElementAt(4), out var i))
                            parameters["Mode"] = GetSelfDownloadModeValue(i);

                        if (PrimitiveValueConverter.TryConvert<int>(downloadNode.Children?.OfType<ScriptNode>().ElementAt(5), out var j)) parameters["PortNumber"] = j;
                    }
                }
            }

            CreateBlock(newToken, parameters);

            // This reaches the same second child of the first child that the download node came
            // from. Its first four ScriptNode children are parsed as nested statements, and the
            // loop runs only when there are at least four children. So in the six-child example,
            // elements 0 to 3 become statements and elements 4 and 5 are settings.
            var rootFirstChild = rootNode.Children.FirstOrDefault();
            if (rootFirstChild != null)
                if (rootFirstChild.Children.Count > 1)
                {
                    var targetNode = rootFirstChild.Children.OfType<ScriptNode>().ElementAt(1);
                    if (targetNode.Children.Count > 3)
                        for (var i = 0; i < 4; i ++)
                            ParseFromCompoundStatement(targetNode.Children.OfType<ScriptNode>().ElementAt(i), newToken);
                }
        }

        private void CreateSlideFrameChange(ScriptNode rootNode, TokenNode tokenNode)
        {
            CreateTokenNode(TokenTypes.ChangeSlideFrameOperator, CreateSlideFrameChangeOperatorToken, rootNode, tokenNode);
        }

        private void CreateStringAssignment(ScriptNode rootNode, TokenNode tokenNode)
        {
            CreateTokenWithChild(TokenTypes.StringAssignmentOperator, CreateStringAssignmentOperatorToken, rootNode, tokenNode);
        }

        /// <summary>
        /// Creates the token, attaches it to the parent, then lets tokenFn fill it from the source
        /// script node.
        /// </summary>
        private void CreateTokenNode(TokenTypes type, Action<TokenNode, ScriptNode> tokenFn, ScriptNode rootNode, TokenNode tokenNode)
        {
            var newToken = CreateNewTokenNode(type, tokenNode);
            tokenNode.AddChild(newToken);
            tokenFn(newToken, rootNode);
        }

        /// <summary>
        /// Differs from CreateTokenNode because the nested statements are parsed first, so tokenFn
        /// runs with those children already attached to the new token.
        /// </summary>
        private void CreateTokenWithChild(TokenTypes type, Action<TokenNode, ScriptNode> tokenFn, ScriptNode rootNode, TokenNode tokenNode)
        {
            var newToken = CreateNewTokenNode(type, tokenNode);
            tokenNode.AddChild(newToken);
            if (IsValidChildrenCount(rootNode))
            {
                // ElementAt(1) cannot run past the end here, because IsValidChildrenCount has
                // confirmed at least two ScriptNode children under the first one.
                var childNode = rootNode.Children.OfType<ScriptNode>().FirstOrDefault()?.Children.OfType<ScriptNode>().ElementAt(1);
                if (childNode != null)
                    foreach (var subRootNode in childNode.Children.OfType<ScriptNode>())
                        ParseFromCompoundStatement(subRootNode, newToken);
            }

            tokenFn(newToken, rootNode);
        }

        private void CreateTrendGraph(ScriptNode rootNode, TokenNode tokenNode)
        {
            var newToken = CreateNewTokenNode(TokenTypes.TrendGraphOperator, tokenNode);
            tokenNode.AddChild(newToken);
            var parameters = new Dictionary<string, object> {{"Type", "TrendGraph"}};
            // Both early returns leave the new token attached with no block created.
            if (rootNode.Children.Count <= 0)
                return;

            var trendNode = rootNode.Children.First().As<ScriptNode>();
            if (trendNode.Children.Count < 2)
                return;

            var castedNameNode = trendNode.Children[1].As<ScriptNode>();
            // The object name is the first ScriptNode child with its namespace removed, or an
            // empty string when there is none.
            var objectName = castedNameNode.Children?.OfType<ScriptNode>().FirstOrDefault()?.ToStringExcludingNameSpace() ?? string.Empty;
            parameters["SelectedObjectName"] = objectName;
            // ElementAtOrDefault yields null when position 1 is missing, and the conversion result
            // is stored as the Operation string either way.
            PrimitiveValueConverter.TryConvert<TrendGraphOperations>(castedNameNode.Children?.OfType<ScriptNode>().ElementAtOrDefault(1), out var trendGraphOperations);
            parameters["Operation"] = PrimitiveValueConverter.ConvertToString(trendGraphOperations);
            // Only the four listed operations add extra keys. Any other operation stores only
            // SelectedObjectName and Operation.
            switch (trendGraphOperations)
            {
                case TrendGraphOperations.SetDataPointSize:
                case TrendGraphOperations.SetMaxDataPoints:
                    // DataPoint falls back to 1 when position 2 is missing or does not convert to
                    // int.
                    parameters["DataPoint"] = PrimitiveValueConverter.TryConvert<int>(castedNameNode.Children?.OfType<ScriptNode>().ElementAtOrDefault(2), out var dataPoint) ? dataPoint : 1;
                    break;
                case TrendGraphOperations.SetRefreshFrequency:
                case TrendGraphOperations.SetSampleFrequency:
                {
                    // Frequency comes from position 2, with the same fallback of 1. Unit comes
                    // from position 3.
                    parameters["Frequency"] = PrimitiveValueConverter.TryConvert<int>(castedNameNode.Children?.OfType<ScriptNode>().ElementAtOrDefault(2), out var frequency) ? frequency : 1;
                    PrimitiveValueConverter.TryConvert<FrequencyUnits>(castedNameNode.Children?.OfType<ScriptNode>().ElementAtOrDefault(3), out var unit);
                    parameters["Unit"] = PrimitiveValueConverter.ConvertToString(unit);
                    break;
                }
            }

            CreateBlock(newToken, parameters);
        }

        private void CreateWebBrowserChange(ScriptNode rootNode, TokenNode tokenNode)
        {
            CreateTokenNode(TokenTypes.WebBrowser, CreateWebBrowserOperatorToken, rootNode, tokenNode);
        }

        private ScriptNode GetNodeWithoutNamespace(ScriptNode node)
        {
            // The node is returned unchanged when it is null, because ?? true takes that branch.
            // It is also returned unchanged when its text contains "[undefined]".
            if (node?.ToString()?.Contains("[undefined]") ?? true) return node;

            var nameWithoutNamespace = node.GetNameWithoutNamespace();

            // Otherwise the name without its namespace is parsed again into a new ScriptNode, and
            // the parser's out value is discarded.
            return ExpressionParser.CreateParser().Parse(nameWithoutNamespace, out var _);
        }

        private TokenTypes GetTokenType(ScriptNode node)
        {
            // Walks down the first children to the leftmost leaf.
            var firstChild = node.Children[0];
            while (firstChild.Children.Any()) firstChild = firstChild.Children.First();

            // Starts from the last child of the first child and walks down the last children to
            // the rightmost leaf. This can be null when the first child has no children.
            var secondChild = node.Children[0].Children.LastOrDefault();
            while (secondChild != null && secondChild.Children.Any()) secondChild = secondChild.Children.Last();

            // A leftmost leaf that is not an identifier, and any identifier type other than Object
            // or Variable, gives a numeric assignment.
            if (!(firstChild is IdentifierNameNode left)) return TokenTypes.NumericAssignmentOperator;

            switch (left.IdentifierType)
            {
                case ObjectTypeHelper.ObjectType.Object:
                    return GetTokenTypeOfScreenObject(left, secondChild.As<ScriptNode>());
                case ObjectTypeHelper.ObjectType.Variable:
                    return GetTokenTypeOfVariable();
            }

            return TokenTypes.NumericAssignmentOperator;
        }

        private TokenTypes GetTokenTypeOfScreenObject(ScriptNode left, ScriptNode right)
        {
            // Searches the screen and all its descendants for the first element whose name equals
            // the identifier without its namespace. The comparison is ordinal, so it is
            // case-sensitive.
            var screenObject = _SectionMigrator.Screen.EnumerateSelfAndAllChildren()
                .FirstOrDefault(x => string.Equals(x.Name, left.ToStringExcludingNameSpace(), StringComparison.Ordinal));

            // The property is looked up by the full text of the right-hand leaf.
            var screenObjectProperty = screenObject?.GetProperty(right.ToString());

            // A missing object or property gives a numeric assignment.
            if (screenObjectProperty == null) return TokenTypes.NumericAssignmentOperator;

            // The type string "Bool" maps to bool assignment and "String" to string assignment.
            // Every other type is treated as numeric.
            switch (screenObjectProperty.Type)
            {
                case "Bool":
                    {
                        return TokenTypes.BoolAssignmentOperator;
                    }
                case "String":
                    {
                        return TokenTypes.StringAssignmentOperator;
                    }
                default: return TokenTypes.NumericAssignmentOperator;
            }
        }

        /// <summary>
        /// Variables get a numeric assignment whatever their type.
        /// </summary>
        private static TokenTypes GetTokenTypeOfVariable()
        {
            return TokenTypes.NumericAssignmentOperator;
        }

        private bool IsValidChildrenCount(ScriptNode rootNode)
        {
            var firstNode = rootNode.Children.OfType<ScriptNode>().FirstOrDefault();

            // True only when the first ScriptNode child has at least two ScriptNode children.
            // Take(2) stops counting once it reaches two.
            return firstNode != null && firstNode.Children.OfType<ScriptNode>().Take(2).Count() > 1;
        }

        /// <summary>
        /// Each of the five arithmetic handlers gets its token type from the node through
        /// GetBinaryOperatorTokenType and passes a check for two children. The indexer assignment
        /// replaces any handler already stored under the same key.
        /// </summary>
        private void OnLoadArthmeticExpressionNode()
        {
            // Get Arthmetic Operator Expression tokens
            _NodeTable["AddExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(GetBinaryOperatorTokenType(r), r, t,
                    CreateBinaryOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };

            _NodeTable["SubtractExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(GetBinaryOperatorTokenType(r), r, t,
                    CreateBinaryOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            _NodeTable["MultiplyExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(GetBinaryOperatorTokenType(r), r, t,
                    CreateBinaryOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            _NodeTable["DivideExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(GetBinaryOperatorTokenType(r), r, t,
                    CreateBinaryOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            _NodeTable["ModuloExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(GetBinaryOperatorTokenType(r), r, t,
                    CreateBinaryOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
        }

        private void OnLoadCompoundScriptNode(IList<TreeNodeBase<ScriptNode>> children, TokenNode newToken)
        {
            // A null list adds nothing. Entries that are not ScriptNode are skipped, and each
            // remaining node is parsed under newToken in order.
            if (children == null) return;
            foreach (var node in children.OfType<ScriptNode>()) ParseFromCompoundStatement(node, newToken);
        }

        private void OnLoadConditionalExpressionNode()
        {
            // All six comparison handlers map to ComparisonOperator, share one token builder, and
            // check for two children.
            _NodeTable["EqualsExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(TokenTypes.ComparisonOperator, r, t,
                    CreateComparisonOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            _NodeTable["NotEqualsExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(TokenTypes.ComparisonOperator, r, t,
                    CreateComparisonOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            _NodeTable["LessThanExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(TokenTypes.ComparisonOperator, r, t,
                    CreateComparisonOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            _NodeTable["LessThanOrEqualExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(TokenTypes.ComparisonOperator, r, t,
                    CreateComparisonOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            _NodeTable["GreaterThanExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(TokenTypes.ComparisonOperator, r, t,
                    CreateComparisonOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            _NodeTable["GreaterThanOrEqualExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(TokenTypes.ComparisonOperator, r, t,
                    CreateComparisonOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            // Logical handlers are registered as part of loading the conditional ones, so calling
            // this method fills both groups.
            OnLoadLogicalExpressionNode();
        }

        private void OnLoadLogicalExpressionNode()
        {
            // And and Or both map to LogicalConditionOperator with two operands.
            _NodeTable["LogicalAndExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(TokenTypes.LogicalConditionOperator, r, t,
                    CreateLogicalConditionOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            _NodeTable["LogicalOrExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(TokenTypes.LogicalConditionOperator, r, t,
                    CreateLogicalConditionOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 2);
                    });
            };
            // Logical not and bitwise not both map to NotOperator with a single operand.
            _NodeTable["LogicalNotExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(TokenTypes.NotOperator, r, t,
                    CreateNotOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 1);
                    });
            };

            _NodeTable["BitwiseNotExpressionNode"] = (r, t) =>
            {
                ParseExpressionNode(TokenTypes.NotOperator, r, t,
                    CreateNotOperatorToken,
                    n =>
                    {
                        CheckChildren(n, 1);
                    });
            };
            // Cast nodes go straight to ParseCastExpressionNode without a child check.
            _NodeTable["CastExpressionNode"] = ParseCastExpressionNode;
        }
    }
}
