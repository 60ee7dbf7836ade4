/*
 * Turns a parsed script syntax tree into a tree of TokenNodes and creates a script block for each
 * token. The OnLoad methods fill _NodeTable, keyed by syntax-node type name, with handlers that
 * take a syntax node and a parent TokenNode. Most handlers add a child TokenNode under the parent
 * and recurse into the syntax children through ParseFromCompoundStatement. They then call a
 * Create...Token helper that fills an action dictionary and passes it to CreateBlock. CreateBlock
 * asks the action migrator for the block and its connection blocks, and stores both on the token
 * node.
 */
namespace Domain.Core.Common.Compatibility.Legacy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Domain.Core.BindingSystem;
    using Domain.Core.Scripting;
    using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions;
    using Domain.Core.AlarmManagement;
    using Domain.Core.RecipeManagement;

    internal partial class CompoundStatementsHandler
    {
        /// <summary>
        /// Registers the bitwise and shift binary operators and the invocation handler. Indexer
        /// assignment replaces any handler already stored under the same key, so calling this after
        /// another loader overrides that loader's entries.
        /// </summary>
        private void OnLoadShiftExpressionNode()
        {
            // Each operator handler gets its token type from the node itself through
            // GetBinaryOperatorTokenType. It parses the operands under the new operator token,
            // builds the block with CreateBinaryOperatorToken, and then runs CheckChildren with an
            // expected count of 2.
            _NodeTable[nameof(BitwiseAndExpressionNode)] =
                (r, t) =>
                    {
                        ParseExpressionNode(GetBinaryOperatorTokenType(r), r, t, CreateBinaryOperatorToken, n => CheckChildren(n, 2));
                    };

            _NodeTable[nameof(BitwiseOrExpressionNode)] =
                (r, t) =>
                    {
                        ParseExpressionNode(GetBinaryOperatorTokenType(r), r, t, CreateBinaryOperatorToken, n => CheckChildren(n, 2));
                    };

            _NodeTable[nameof(ExclusiveOrExpressionNode)] =
                (r, t) =>
                    {
                        ParseExpressionNode(GetBinaryOperatorTokenType(r), r, t, CreateBinaryOperatorToken, n => CheckChildren(n, 2));
                    };

            _NodeTable[nameof(LeftShiftExpressionNode)] =
                (r, t) =>
                    {
                        ParseExpressionNode(GetBinaryOperatorTokenType(r), r, t, CreateBinaryOperatorToken, n => CheckChildren(n, 2));
                    };

            _NodeTable[nameof(RightShiftExpressionNode)] =
                (r, t) =>
                    {
                        ParseExpressionNode(GetBinaryOperatorTokenType(r), r, t, CreateBinaryOperatorToken, n => CheckChildren(n, 2));
                    };

            _NodeTable[nameof(InvocationExpressionNode)] =
                ParseInvocationExpressionNode;
        }

        /// <summary>
        /// Registers handlers for member access, literals, statements, blocks, if statements and
        /// identifiers. Unary minus, string, true and false literals all share
        /// ParseNumericLiteralExpressionNode, so that handler is not limited to numbers. Plain and
        /// variable member access share one handler.
        /// </summary>
        private void OnLoadSimpleExpressionNode()
        {
            _NodeTable[nameof(SimpleMemberAccessExpressionNode)] =
                ParseSimpleMemberAccessExpressionNode;

            _NodeTable[nameof(VariableSimpleMemberAccessExpressionNode)] =
                ParseSimpleMemberAccessExpressionNode;

            _NodeTable[nameof(NumericLiteralExpressionNode)] =
                ParseNumericLiteralExpressionNode;

            _NodeTable[nameof(UnaryMinusExpressionNode)] =
                ParseNumericLiteralExpressionNode;

            _NodeTable[nameof(StringLiteralExpressionNode)] =
                ParseNumericLiteralExpressionNode;

            _NodeTable[nameof(TrueLiteralExpressionNode)] =
                ParseNumericLiteralExpressionNode;

            _NodeTable[nameof(FalseLiteralExpressionNode)] =
                ParseNumericLiteralExpressionNode;

            _NodeTable[nameof(ExpressionStatementNode)] =
                ParseExpressionStatementNode;

            // A block gets no token of its own; its statements are parsed straight into the
            // current parent token.
            _NodeTable[nameof(BlockNode)] =
                ParseContainerNode;

            _NodeTable[nameof(IfStatementNode)] =
                ParseIfStatementNode;

            _NodeTable[nameof(IdentifierNameNode)] =
                ParseIdentifierNameNode;
        }

        /// <summary>
        /// Builds the script block for a token node from an action dictionary, then wires its
        /// connections. The caller's dictionary is changed here, because ValidationID is written
        /// into it when missing.
        /// </summary>
        private void CreateBlock(TokenNode tokenNode, IDictionary<string, object> actionDictionary)
        {
            // A ValidationID supplied by the caller is kept. Otherwise one is derived from the
            // token node and the current _TriggerNodeCount.
            if (!actionDictionary.ContainsKey("ValidationID"))
            {
                actionDictionary["ValidationID"] = tokenNode.GetBindingID(_TriggerNodeCount);
            }

            var actionBlockCreated = _SectionMigrator.ActionMigrator.CreateAction(actionDictionary, out IList<(string Id, string Name)> connectNames);
            // When the migrator creates no action, the token node keeps no Token and no
            // Connections, and nothing is reported.
            if (actionBlockCreated == null)
            {
                return;
            }

            tokenNode.Token = actionBlockCreated as ScriptBlock;

            // Connection blocks are created only after Token is set, because they are attached to
            // that block. The names the migrator returned are then stored on the node.
            _SectionMigrator.ActionMigrator.CreateConnectionBlocks(tokenNode.Token, actionDictionary, connectNames);

            tokenNode.Connections = connectNames;
        }

        /// <summary>
        /// Handles an expression statement whose first child is an assignment. children are the
        /// operands of that assignment, taken from the first ScriptNode child of rootNode, and are
        /// null when there is no such child. The operator token is chosen from the type that
        /// GetTokenType reports for the assignment node.
        /// </summary>
        private void OnParseAndAssignmentExpressionNode(ScriptNode rootNode, TokenNode tokenNode, ScriptNode child)
        {
            var children = rootNode.Children.OfType<ScriptNode>().FirstOrDefault()?.Children;
            var token = GetTokenType(child);

            switch (token)
            {
                // A bool assignment parses only its first operand, and only if one exists. The
                // string and numeric cases hand the whole operand list to
                // OnLoadCompoundScriptNode.
                case TokenTypes.BoolAssignmentOperator:
                    var assignmentNewBool = CreateNewTokenNode(TokenTypes.BoolAssignmentOperator, tokenNode);
                    tokenNode.AddChild(assignmentNewBool);

                    CreateBoolAssignmentOperatorToken(assignmentNewBool, rootNode);

                    if (children != null && children.Count > 0)
                    {
                        ParseFromCompoundStatement(children[0].As<ScriptNode>(), assignmentNewBool);
                    }

                    break;

                case TokenTypes.StringAssignmentOperator:
                    var assignmentNewString = CreateNewTokenNode(TokenTypes.StringAssignmentOperator, tokenNode);
                    tokenNode.AddChild(assignmentNewString);

                    CreateStringAssignmentOperatorToken(assignmentNewString, rootNode);
                    OnLoadCompoundScriptNode(children, assignmentNewString);
                    break;

                // Any token type other than bool or string assignment is treated as a numeric
                // assignment.
                default:
                    var assignmentNew = CreateNewTokenNode(TokenTypes.NumericAssignmentOperator, tokenNode);
                    tokenNode.AddChild(assignmentNew);
                    CreateAssignmentOperatorToken(assignmentNew, rootNode);
                    OnLoadCompoundScriptNode(children, assignmentNew);
                    break;
            }
        }

        /// <summary>
        /// Returns "Loop" when the node has fewer than two children or its second child has fewer
        /// than three. Otherwise it returns the text of the third ScriptNode under the second
        /// child. For example, children [x, call(a, b, c)] give c's text.
        /// </summary>
        private string GetWhenOverFromNode(ScriptNode node)
        {
            if (node.Children.Count < 2)
            {
                return "Loop";
            }

            var invocation = node.Children[1].As<ScriptNode>();

            if (invocation.Children.Count < 3)
            {
                return "Loop";
            }

            return invocation.Children?.OfType<ScriptNode>()?.ElementAt(2)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Maps the text of the first child to one of ten assignment operator names. Matches are
        /// exact and case-sensitive. A node with no children, or any other text, gives "Set". For
        /// example, "MulTo" gives "MulTo", while "mulTo" or "ModTo" gives "Set".
        /// </summary>
        private static string GetAssignmentOperatorInvocationExpressionNode(ScriptNode node)
        {
            var result = "Set";
            if (node.Children.Count < 1)
            {
                return result;
            }

            var childValue = node.Children[0].As<ScriptNode>().ToString();
            switch (childValue)
            {
                case "Set":
                    result = "Set";
                    break;
                case "AddTo":
                    result = "AddTo";
                    break;
                case "SubTo":
                    result = "SubTo";
                    break;
                case "MulTo":
                    result = "MulTo";
                    break;
                case "DivTo":
                    result = "DivTo";
                    break;
                case "AndTo":
                    result = "AndTo";
                    break;
                case "OrTo":
                    result = "OrTo";
                    break;
                case "XorTo":
                    result = "XorTo";
                    break;
                case "NandTo":
                    result = "NandTo";
                    break;
                case "NorTo":
                    result = "NorTo";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Adds a Cast token whose block records the target type, then parses the single operand
        /// under it.
        /// </summary>
        private void ParseCastExpressionNode(ScriptNode rootNode, TokenNode tokenNode)
        {
            var castTokenNode = CreateNewTokenNode(TokenTypes.Cast, tokenNode);
            tokenNode.AddChild(castTokenNode);

            // The cast text is matched against CastTypes without regard to case, and the CastTypes
            // entry itself is stored, so its spelling wins. No match, or a root that is not a
            // CastExpressionNode, falls back to "SINT".
            var castType = CastTypes.FirstOrDefault(x => x.Equals((rootNode as CastExpressionNode)?.CastExpression, StringComparison.OrdinalIgnoreCase)) ?? "SINT";
            CreateBlock(
                castTokenNode,
                new Dictionary<string, object>
                    {
                        { "Type", "CastExpression" },
                        { "CastType", castType }
                    });

            var value = rootNode.Children.Count > 0 ? rootNode.Children[0].As<ScriptNode>() : null;
            if (value != null)
            {
                ParseFromCompoundStatement(value, castTokenNode);
            }

            // When the operand yields no token, or there is no operand, a placeholder is added so
            // the cast always has one child.
            if (castTokenNode.Children.Count == 0)
            {
                var placeholderTokenNode = CreateNewTokenNode(TokenTypes.PlaceHolder, castTokenNode);
                castTokenNode.AddChild(placeholderTokenNode);
            }
        }

        /// <summary>
        /// Flattens a container: each ScriptNode child is parsed into the same parent token, in
        /// order.
        /// </summary>
        private void ParseContainerNode(ScriptNode rootNode, TokenNode tokenNode)
        {
            var subNodes = rootNode.Children.OfType<ScriptNode>();
            foreach (var node in subNodes)
            {
                ParseFromCompoundStatement(node, tokenNode);
            }
        }

        /// <summary>
        /// Shared path for operator nodes. The operator token is attached to the parent first, then
        /// every operand is parsed under it. Only after that do executeAction and checkChildren
        /// run, so both see the finished operand list. Reversing this order would build the block
        /// before its operands exist.
        /// </summary>
        private void ParseExpressionNode(TokenTypes type, ScriptNode rootNode, TokenNode tokenNode, Action<TokenNode, ScriptNode> executeAction, Action<TokenNode> checkChildren)
        {
            var operatorNode = CreateNewTokenNode(type, tokenNode);
            tokenNode.AddChild(operatorNode);

            var subNodes = rootNode.Children.OfType<ScriptNode>();
            foreach (var node in subNodes)
            {
                ParseFromCompoundStatement(node, operatorNode);
            }

            executeAction(operatorNode, rootNode);

            checkChildren(operatorNode);
        }

        /// <summary>
        /// Only the first ScriptNode child of the statement is looked at, and it is dispatched by
        /// its runtime type name. Other statement kinds, or a statement with no child, add no
        /// token.
        /// </summary>
        private void ParseExpressionStatementNode(ScriptNode rootNode, TokenNode tokenNode)
        {
            var child = rootNode.Children.OfType<ScriptNode>().FirstOrDefault();
            if (child == null)
            {
                return;
            }

            switch (child.GetType().Name)
            {
                case nameof(SimpleAssignmentExpressionNode):
                case nameof(DivideAssignmentExpressionNode):
                case nameof(AddAssignmentExpressionNode):
                case nameof(AndAssignmentExpressionNode):
                case nameof(SubtractAssignmentExpressionNode):
                case nameof(MultiplyAssignmentExpressionNode):
                case nameof(ExclusiveOrAssignmentExpressionNode):
                case nameof(OrAssignmentExpressionNode):
                    {
                        // The statement node is passed on as the root, not the assignment node.
                        // OnParseAndAssignmentExpressionNode then reads the operands one level
                        // further down.
                        OnParseAndAssignmentExpressionNode(rootNode, tokenNode, child);
                        break;
                    }

                case nameof(InvocationExpressionNode):
                    // Here too the statement node is the root. ParseInvocationExpressionNode
                    // therefore reads the method name two levels down when the root is not an
                    // InvocationExpressionNode.
                    ParseInvocationExpressionNode(rootNode, tokenNode);
                    break;
            }
        }

        /// <summary>
        /// Handles identifiers that stand alone in an expression. The dummy text becomes a
        /// placeholder and a named constant becomes a constant token. Every other identifier adds
        /// nothing to the tree.
        /// </summary>
        private void ParseIdentifierNameNode(ScriptNode rootNode, TokenNode tokenNode)
        {
            if (rootNode.ToString() == IdentifierNameNode.DummyString)
            {
                var placeholderTokenNode = CreateNewTokenNode(TokenTypes.PlaceHolder, tokenNode);
                tokenNode.AddChild(placeholderTokenNode);
            }
            else if (rootNode is IdentifierNameNode idn && idn.IdentifierType == ObjectTypeHelper.ObjectType.NamedConstant)
            {
                var tokenType = TokenTypes.PlaceHolder;
                // Reverse lookup: the token type is the first dictionary key whose value equals
                // the identifier text. If no value matches, the type stays PlaceHolder, and
                // CreateNamedConstantToken then finds no entry for it.
                if (_NamedConstantDictionary.Any(x => x.Value == idn.ToString()))
                {
                    tokenType = _NamedConstantDictionary.First(x => x.Value == idn.ToString()).Key;
                }

                var constantTokenNode = CreateNewTokenNode(tokenType, tokenNode);
                tokenNode.AddChild(constantTokenNode);

                CreateNamedConstantToken(constantTokenNode);
            }
        }

        /// <summary>
        /// Builds If or IfElse tokens. Syntax child 0 is the condition and child 1 is the
        /// then-body. With an else, child 2 is the else clause, whose first child is the else-body.
        /// </summary>
        private void ParseIfStatementNode(ScriptNode rootNode, TokenNode tokenNode)
        {
            if (rootNode.Children.OfType<ElseClauseNode>().Any())
            {
                var ifElseTokenNode = CreateNewTokenNode(TokenTypes.IfElse, tokenNode);
                tokenNode.AddChild(ifElseTokenNode);

                var ifDoTokenNode = CreateNewTokenNode(TokenTypes.IfDo, ifElseTokenNode);

                // The condition is parsed into a temporary placeholder, which is then detached.
                // The do-token is added next and the condition after it. This gives the order:
                // do-token, condition, then-body, else-body.
                var ifParamTokenNode = CreateNewTokenNode(TokenTypes.PlaceHolder, ifElseTokenNode);
                ifElseTokenNode.AddChild(ifParamTokenNode);
                ParseFromCompoundStatement(rootNode.Children[0].As<ScriptNode>(), ifParamTokenNode);
                ifElseTokenNode.RemoveChild(ifParamTokenNode);
                ifElseTokenNode.AddChild(ifDoTokenNode);
                // Only the first token the condition produced is kept. If it produced none, the
                // empty placeholder itself takes the condition's slot.
                ifElseTokenNode.AddChild(ifParamTokenNode.Children.Any() ? ifParamTokenNode.Children.First() : ifParamTokenNode);

                var ifStatementTokenNode = CreateNewTokenNode(TokenTypes.PlaceHolder, ifElseTokenNode);
                ifElseTokenNode.AddChild(ifStatementTokenNode);
                ParseFromCompoundStatement(rootNode.Children[1].As<ScriptNode>(), ifStatementTokenNode);

                var ifElseStatementTokenNode = CreateNewTokenNode(TokenTypes.IfElseStatements, ifElseTokenNode);
                ifElseTokenNode.AddChild(ifElseStatementTokenNode);
                ParseFromCompoundStatement(rootNode.Children[2].Children[0].As<ScriptNode>(), ifElseStatementTokenNode);

                CreateIfElseToken(ifElseTokenNode);
            }
            else
            {
                var ifTokenNode = CreateNewTokenNode(TokenTypes.If, tokenNode);
                tokenNode.AddChild(ifTokenNode);

                // Without an else, the do-token uses the same If type as its parent.
                var ifDoTokenNode = CreateNewTokenNode(TokenTypes.If, ifTokenNode);

                var ifParamTokenNode = CreateNewTokenNode(TokenTypes.PlaceHolder, ifTokenNode);
                ifTokenNode.AddChild(ifParamTokenNode);
                ParseFromCompoundStatement(rootNode.Children[0].As<ScriptNode>(), ifParamTokenNode);
                ifTokenNode.RemoveChild(ifParamTokenNode);
                ifTokenNode.AddChild(ifDoTokenNode);
                ifTokenNode.AddChild(ifParamTokenNode.Children.Any() ? ifParamTokenNode.Children.First() : ifParamTokenNode);

                var ifStatementTokenNode = CreateNewTokenNode(TokenTypes.PlaceHolder, ifTokenNode);
                ifTokenNode.AddChild(ifStatementTokenNode);
                ParseFromCompoundStatement(rootNode.Children[1].As<ScriptNode>(), ifStatementTokenNode);

                CreateIfToken(ifTokenNode);
            }
        }

        /// <summary>
        /// Looks up the method name in _InvocationTable and runs the handler found there. A name
        /// with no entry adds no token.
        /// </summary>
        private void ParseInvocationExpressionNode(ScriptNode rootNode, TokenNode tokenNode)
        {
            string name;
            if (rootNode.GetType().Name == nameof(InvocationExpressionNode))
            {
                // The name is the text of the first child for a bare invocation. For an expression
                // statement wrapping an invocation, it is the text of the first child's first
                // child.
                name = rootNode.Children[0].As<ScriptNode>().ToString();
            }
            else
            {
                name = rootNode.Children[0].As<ScriptNode>().Children[0].As<ScriptNode>().ToString();
            }

            if (_InvocationTable.TryGetValue(name, out var method))
            {
                method(rootNode, tokenNode);
            }
        }

        /// <summary>
        /// Every literal kind registered to this handler goes through CreateConstant unchanged.
        /// </summary>
        private void ParseNumericLiteralExpressionNode(ScriptNode rootNode, TokenNode tokenNode)
        {
            CreateConstant(rootNode, tokenNode);
        }

        /// <summary>
        /// Runs only when IsValidChildrenCount accepts the root. The condition node is the second
        /// ScriptNode under the root's first ScriptNode child. When it has at least two ScriptNode
        /// children, the first two are parsed into the same token t, true branch first. Any further
        /// children are ignored.
        /// </summary>
        private void ParseRootNode(ScriptNode rootNode, TokenNode t)
        {
            if (IsValidChildrenCount(rootNode))
            {
                var conditionNode = rootNode.Children.OfType<ScriptNode>().FirstOrDefault()?.Children.OfType<ScriptNode>().ElementAt(1);
                if (conditionNode != null && conditionNode.Children.OfType<ScriptNode>().Count() > 1)
                {
                    var ifTrueNode = conditionNode.Children.OfType<ScriptNode>().ElementAt(0);
                    ParseFromCompoundStatement(ifTrueNode, t);

                    var ifFalseNode = conditionNode.Children.OfType<ScriptNode>().ElementAt(1);
                    ParseFromCompoundStatement(ifFalseNode, t);
                }
            }
        }

        /// <summary>
        /// Parses the children of the root's second ScriptNode into tokenNode and skips the first.
        /// ElementAtOrDefault yields null when there are fewer than two, and then nothing is added.
        /// </summary>
        private void ParseRootScriptNode(ScriptNode rootNode, TokenNode tokenNode)
        {
            var node = rootNode.Children.OfType<ScriptNode>().ElementAtOrDefault(1);

            if (node != null)
            {
                foreach (var subNode in node.Children.OfType<ScriptNode>())
                {
                    ParseFromCompoundStatement(subNode, tokenNode);
                }
            }
        }

        /// <summary>
        /// Picks the variable token kind for a member access from the object type of its root
        /// identifier. The identifier is the last node reached by always following the first child.
        /// </summary>
        private void ParseSimpleMemberAccessExpressionNode(ScriptNode rootNode, TokenNode tokenNode)
        {
            var child = rootNode.Children.FirstOrDefault();
            ScriptNode identifier = null;

            while (child != null)
            {
                identifier = child.As<ScriptNode>();
                child = child.Children.FirstOrDefault();
            }

            // expression is taken before any namespace is removed, so the "@Variable" check below
            // sees the original root text.
            var expression = identifier?.Expression ?? string.Empty;

            // First check for the root object.
            // This is explicitly to check for namespace.
            // They appear as "@object".
            var idn = identifier as IdentifierNameNode;
            ObjectTypeHelper.ObjectType objType;
            // An identifier such as "@object" names a namespace. Its object type comes from that
            // namespace, and the namespace level is removed from rootNode before the token helpers
            // read it.
            if (idn?.Expression?.StartsWith("@", StringComparison.Ordinal) ?? false)
            {
                objType = IdentifierNameNode.GetTypeFromNamespace(idn.Expression);
                rootNode = GetNodeWithoutNamespace(rootNode);
            }
            else
            {
                objType = idn?.IdentifierType ?? ObjectTypeHelper.ObjectType.Unknown;
            }

            switch (objType)
            {
                case ObjectTypeHelper.ObjectType.Variable:
                    {
                        // A variable with a member part also walks the first-child chain of the
                        // second child to find the member leaf. If the root is not exactly
                        // "@Variable" and that member passes IsAlarmVariableExpression, the access
                        // becomes an alarm group variable instead.
                        if (rootNode.Children.Count > 1)
                        {
                            child = rootNode.Children[1];
                            ScriptNode member = null;

                            while (child != null)
                            {
                                member = child.As<ScriptNode>();
                                child = child.Children.FirstOrDefault();
                            }

                            var memberExpression = member?.Expression ?? string.Empty;

                            if ((expression != "@Variable") && IsAlarmVariableExpression(memberExpression))
                            {
                                var groupVariableVarTokenNode = CreateNewTokenNode(TokenTypes.AlarmGroupVariable, tokenNode);
                                tokenNode.AddChild(groupVariableVarTokenNode);

                                CreateAlarmGroupVariableToken(groupVariableVarTokenNode, rootNode);
                                break;
                            }
                        }

                        // All other variable accesses, including those with no member part, become
                        // variable tokens.
                        var variableVarTokenNode = CreateNewTokenNode(TokenTypes.VariableVariable, tokenNode);
                        tokenNode.AddChild(variableVarTokenNode);

                        CreateVariableVariableToken(variableVarTokenNode, rootNode);
                        break;
                    }

                case ObjectTypeHelper.ObjectType.Object:
                    {
                        var screenObjectVarTokenNode = CreateNewTokenNode(TokenTypes.ScreenObjectVariable, tokenNode);
                        tokenNode.AddChild(screenObjectVarTokenNode);

                        CreateScreenObjectVariableToken(screenObjectVarTokenNode, rootNode);
                        break;
                    }

                case ObjectTypeHelper.ObjectType.TargetConfigurations:
                    {
                        var groupVariableVarTokenNode = CreateNewTokenNode(TokenTypes.TargetConfigurationsVariable, tokenNode);
                        tokenNode.AddChild(groupVariableVarTokenNode);

                        CreateTargetConfigurationsVariableToken(groupVariableVarTokenNode, rootNode);
                        break;
                    }

                case ObjectTypeHelper.ObjectType.AlarmGroup:
                    {
                        var groupVariableVarTokenNode = CreateNewTokenNode(TokenTypes.AlarmGroupVariable, tokenNode);
                        tokenNode.AddChild(groupVariableVarTokenNode);

                        CreateAlarmGroupVariableToken(groupVariableVarTokenNode, rootNode);
                        break;
                    }

                case ObjectTypeHelper.ObjectType.Alarm:
                    {
                        var alarmVariableVarTokenNode = CreateNewTokenNode(TokenTypes.AlarmVariable, tokenNode);
                        tokenNode.AddChild(alarmVariableVarTokenNode);

                        CreateAlarmVariableToken(alarmVariableVarTokenNode, rootNode);
                        break;
                    }

                case ObjectTypeHelper.ObjectType.DataLogging:
                    {
                        var dataLogVariableToken = CreateNewTokenNode(TokenTypes.DataLoggingVariable, tokenNode);
                        tokenNode.AddChild(dataLogVariableToken);

                        CreateDataLoggingVariableToken(dataLogVariableToken, rootNode);
                        break;
                    }

                case ObjectTypeHelper.ObjectType.Recipe:
                {
                    var dataLogVariableToken = CreateNewTokenNode(TokenTypes.RecipeVariable, tokenNode);
                    tokenNode.AddChild(dataLogVariableToken);

                    CreateRecipeVariableToken(dataLogVariableToken, rootNode);
                    break;
                }

                case ObjectTypeHelper.ObjectType.RecipeControl:
                {
                    var dataLogVariableToken = CreateNewTokenNode(TokenTypes.RecipeControlVariable, tokenNode);
                    tokenNode.AddChild(dataLogVariableToken);

                    CreateRecipeControlVariableToken(dataLogVariableToken, rootNode);
                    break;
                }

                case ObjectTypeHelper.ObjectType.OperationLog:
                {
                    var dataLogVariableToken = CreateNewTokenNode(TokenTypes.OperationLogVariable, tokenNode);
                    tokenNode.AddChild(dataLogVariableToken);

                    CreateOperationLogVariableToken(dataLogVariableToken, rootNode);
                    break;
                }
                // Language table accesses add no token, as do Unknown and any type without a case.
                case ObjectTypeHelper.ObjectType.LanguageTable:
                    break;
            }
        }

        /// <summary>
        /// Type is stored as the enum value here, not as a string. NamedConstantType is null when
        /// the token type is not a key in _NamedConstantDictionary, for example after the
        /// PlaceHolder fallback.
        /// </summary>
        private void CreateNamedConstantToken(TokenNode token)
        {
            IDictionary<string, object> actionDictionary = new Dictionary<string, object>();
            actionDictionary["Type"] = ObjectTypeHelper.ObjectType.NamedConstant;
            actionDictionary["NamedConstantType"] = _NamedConstantDictionary.ContainsKey(token.Type) ? _NamedConstantDictionary[token.Type] : null;

            CreateBlock(token, actionDictionary);
        }

        /// <summary>
        /// Screen object accesses become dynamic blocks. ExtractNameAndProperty splits the node
        /// text into the object name and the property path.
        /// </summary>
        private void CreateScreenObjectVariableToken(TokenNode token, ScriptNode node)
        {
            IDictionary<string, object> actionDictionary = new Dictionary<string, object>();
            actionDictionary["Type"] = "Dynamic";
            actionDictionary["TargetType"] = LegacyValueBlock.ScreenObject;

            var name_Properties = ExtractNameAndProperty(node.ToString());

            actionDictionary["SelectedObjectName"] = name_Properties.Item1;
            actionDictionary["Property"] = name_Properties.Item2;

            CreateBlock(token, actionDictionary);
        }

        private void CreateOperationLogVariableToken(TokenNode token, ScriptNode node)
        {
            IDictionary<string, object> actionDictionary = new Dictionary<string, object> { { "Type", "Dynamic" } };
            actionDictionary["TargetType"] = nameof(OperationLog);

            var name_Properties = ExtractNameAndProperty(node.ToString());

            actionDictionary["SelectedObjectName"] = name_Properties.Item1;
            // The property "ExportData.OutputFolderName" is renamed to "ExportData.FolderName",
            // matched without regard to case. Every other property passes through unchanged.
            actionDictionary["Property"] = name_Properties.Item2.Equals("ExportData.OutputFolderName", StringComparison.OrdinalIgnoreCase) ? "ExportData.FolderName" : name_Properties.Item2;

            // From the old drag and drop menu, operation log name has "@OperationLog" prefix. Show on property mode
            actionDictionary["HideObjectName"] = true;

            CreateBlock(token, actionDictionary);
        }

        private void CreateRecipeControlVariableToken(TokenNode token, ScriptNode node)
        {
            IDictionary<string, object> actionDictionary = new Dictionary<string, object> { { "Type", "Dynamic" } };
            actionDictionary["TargetType"] = nameof(RecipeControl);
            var name_Properties = ExtractNameAndProperty(node.ToString());

            actionDictionary["SelectedObjectName"] = name_Properties.Item1;
            actionDictionary["Property"] = name_Properties.Item2;
            // ControlId is always 1 for recipe control blocks.
            actionDictionary["ControlId"] = 1;
            actionDictionary["RecipeBindingIdentifier"] = ObjectType.RecipeControl.ToString();

            CreateBlock(token, actionDictionary);
        }

        private void CreateRecipeVariableToken(TokenNode token, ScriptNode node)
        {
            IDictionary<string, object> actionDictionary = new Dictionary<string, object> { { "Type", "Dynamic" } };
            actionDictionary["TargetType"] = nameof(Recipe);
            var name_Properties = ExtractNameAndProperty(node.ToString());

            actionDictionary["SelectedObjectName"] = name_Properties.Item1;
            actionDictionary["Property"] = name_Properties.Item2;
            actionDictionary["RecipeBindingIdentifier"] = ObjectType.Recipe.ToString();

            // The name is split on '_'. An empty name still yields one empty part, so it takes the
            // search branch below.
            var recipeTypeCheck = name_Properties.Item1.Split('_');

            // This is for pre 10.0 bootstrap. If the name format is not A_B_C, just navigate to each object found.
            if (recipeTypeCheck.Length != 3)
            {
                // The family search starts at part 0. The index it returns is where the group
                // search begins. The index from the group search marks the first ingredient part.
                // If the family or group is not found, the matching keys are left out of the
                // dictionary.
                var parent = FindRecipeObjectByType(ObjectType.RecipeFamily, null, recipeTypeCheck, 0);
                if (parent != null)
                {
                    actionDictionary[nameof(Recipe.FamilyName)] = parent.Value.Item1;

                    var parentGroup = FindRecipeObjectByType(ObjectType.RecipeGroup, parent.Value.Item1, recipeTypeCheck, parent.Value.Index);
                    if (parentGroup != null)
                    {
                        actionDictionary[nameof(Recipe.GroupName)] = parentGroup.Value.Item1;
                        // The remaining parts are joined again with '_'. For example, parts [A, B,
                        // C, D] with a group index of 2 give IngredientName "C_D".
                        actionDictionary["IngredientName"] = string.Join("_", recipeTypeCheck.Skip(parentGroup.Value.Index));
                    }
                }
            }
            else
            {
                // Exactly three parts map straight to family, group and ingredient. For example,
                // "F_G_I" gives FamilyName F, GroupName G and IngredientName I.
                var index = 0;

                actionDictionary[nameof(Recipe.FamilyName)] = recipeTypeCheck[index];
                ++index;

                actionDictionary[nameof(Recipe.GroupName)] = recipeTypeCheck[index];
                ++index;

                actionDictionary["IngredientName"] = recipeTypeCheck[index];
            }

            CreateBlock(token, actionDictionary);
        }
    }
}
