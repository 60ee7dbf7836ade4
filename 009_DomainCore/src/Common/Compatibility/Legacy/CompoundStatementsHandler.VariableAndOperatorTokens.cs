/*
 * Converts parsed script expressions into block definitions, one per token. Each Create method
 * reads the ScriptNode's runtime type name, its string form or fixed child positions, and fills a
 * new property dictionary with a "Type" key plus operation-specific keys. It then passes that
 * dictionary to CreateBlock together with the TokenNode. Operator blocks get their operands
 * through SetConnectionNode, with index 0 as "Destination" and index 1 as "Source". Variable-style
 * blocks split a dotted expression into an object name and a property with the two Extract
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Bellero.Shared;

namespace Domain.Core.Common.Compatibility.Legacy
{
    internal partial class CompoundStatementsHandler
    {
        /// <summary>
        /// Tries ever longer runs of parts from startIndex, joined with "_", until the migration
        /// cache knows the name for the given type. For parts ["a","b","c"], startIndex 0 and
        /// parentName "P", it looks up "P.a", then "P.a_b", then "P.a_b_c". If "P.a_b" is the first
        /// hit, it returns ("a_b", 2), where 2 is the index just past the consumed parts. It
        /// returns null when nothing matches or when startIndex is already at or past the end.
        /// </summary>
        private (string name, int Index)? FindRecipeObjectByType(ObjectType type, string parentName, string[] parts, int startIndex)
        {
            // Counts how many parts the current candidate takes; the loop variable only bounds the
            // number of attempts.
            var i = 1;

            for (var startIndex1 = startIndex; startIndex1 < parts.Length; startIndex1++)
            {
                var name = string.Join("_", parts.Skip(startIndex).Take(i)); 
                var fullName = parentName == null ? name : parentName + "." + name;

                // Only a null result counts as a miss; the returned id is used just as a found
                // flag, and the unprefixed name is returned.
                var newName = _MigrationContext.Cache.GetItemIdByName(type, fullName, null);
                if (newName != null) return (name, startIndex + i);
                i++;
            }

            return null;

        }

        private void CreateAlarmGroupVariableToken(TokenNode token, ScriptNode node)
        {
            // Alarm group blocks are dynamic blocks that name the group and the property read from
            // it, with ControlId fixed to 1.
            var properties = new Dictionary<string, object?> {["Type"] = "Dynamic"};
            properties["TargetType"] = "AlarmGroup";
            var (name, property) = ExtractNameAndProperty(node.ToString());
            properties["SelectedObjectName"] = name;
            properties["Property"] = property;
            properties["ControlId"] = 1;
            CreateBlock(token, properties);
        }

        private void CreateAlarmVariableToken(TokenNode token, ScriptNode node)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "Dynamic" };
            properties["TargetType"] = "Alarm";
            var (comment, property) = ExtractNameAndProperty(node.ToString());
            properties["SelectedObjectName"] = comment;
            properties["Property"] = property;
            // Alarm blocks differ from alarm group blocks by hiding the object name and carrying
            // no ControlId.
            properties["HideObjectName"] = true;
            CreateBlock(token, properties);
        }

        private void CreateTargetConfigurationsVariableToken(TokenNode token, ScriptNode node)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "Dynamic" };
            properties["TargetType"] = "TargetConfigurations";
            var expression = node.ToString();
            // Takes the full name of the first alarm group in the cache, if there is one, and
            // splices it after the first segment. "$this.X" with group "G" becomes "$this.G.X", so
            // that the extraction yields name "G" and property "X".
            var selectedNode = _MigrationContext.Cache.GetAllItems(ObjectType.AlarmGroup).FirstOrDefault();
            if (selectedNode != null) { expression = node.ToString().Insert(node.ToString().IndexOf('.'), "." + selectedNode.FullName); }
            var (name, property) = ExtractNameAndProperty(expression);
            properties["SelectedObjectName"] = name;
            properties["Property"] = property;
            CreateBlock(token, properties);
        }

        private void CreateVariableVariableToken(TokenNode token, ScriptNode node)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "Dynamic" };
            properties["TargetType"] = "Variable";
            // The indirect flag decides both the stored "Indirect" value and whether the name is
            // stripped and the node's save dictionary is attached.
            var isIndirect = IsIndirectVariable(node);
            properties["Indirect"] = isIndirect;
            var (comment, property) = ExtractNameAndPropertyForVariable(node.ToString());
            // Indirect names pass through both helpers before use; direct names keep the full
            // dotted path from ExtractNameAndPropertyForVariable.
            var name = isIndirect
                ? TokenNodeHelper.RemoveVariablePrefix(TokenNodeHelper.GetNameWithoutNamespace(comment))
                : comment;
            properties["SelectedObjectName"] = name;
            properties["VariableName"] = name;
            properties["Property"] = property;
            if (isIndirect)
            {
                // Add cannot collide here because the dictionary was just built without a
                // "TargetNode" key.
                properties.Add("TargetNode", node.GetSaveDictionary());
            }
         
            CreateBlock(token, properties);
        }

        private void CreateDataLoggingVariableToken(TokenNode token, ScriptNode node)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "Dynamic" };
            properties["TargetType"] = "DataLogging";
            var (name, property) = ExtractNameAndProperty(node.ToString());
            properties["SelectedObjectName"] = name;
            // Stores the whole expression text as the property, not the extracted property part;
            // the extracted property is discarded.
            properties["Property"] = node.ToString();
            CreateBlock(token, properties);
        }

        /// <summary>
        /// Splits on '.' and treats the first remaining segment as the name and everything after it
        /// as the property. "=$this.Tank.Level.Value" drops "=$this", which gives name "Tank" and
        /// property "Level.Value". A single segment such as "$x" is kept because the prefix is only
        /// dropped when more than one part exists, so the name is "$x". An empty expression yields
        /// two empty strings.
        /// </summary>
        private static (string name, string property) ExtractNameAndProperty(string expression)
        {
            var name = string.Empty;
            var property = string.Empty;
            var parts = expression.Split('.');

            if (parts.Length > 1)
            {
                if (parts[0].StartsWith("$", StringComparison.Ordinal) || parts[0].StartsWith("=$", StringComparison.Ordinal))
                {
                    // Remove $this,$recipe,$sequence prefix
                    parts = parts.Skip(1).ToArray();
                }
            }

            if (parts.Length > 0) name = parts[0];
            if (parts.Length > 1) property = string.Join(".", parts.Skip(1));

            // Trimming '=' removes a leading assignment marker left on an unprefixed first
            // segment, for example "=Tank" becomes "Tank".
            return (name.Trim('='), property);
        }

        /// <summary>
        /// Same prefix handling as ExtractNameAndProperty, but the split point is the last dot
        /// instead of the first. "$this.NS.Var.Value" gives name "NS.Var" and property "Value".
        /// With one segment the name is that segment and the property is empty.
        /// </summary>
        private static (string name, string property) ExtractNameAndPropertyForVariable(string expression)
        {
            var name = string.Empty;
            var property = string.Empty;
            var parts = expression.Split('.');

            if (parts.Length > 1)
            {
                if (parts[0].StartsWith("$", StringComparison.Ordinal) || parts[0].StartsWith("=$", StringComparison.Ordinal))
                {
                    // Remove $this,$recipe,$sequence prefix
                    parts = parts.Skip(1).ToArray();
                }
            }

            var takeCount = parts.Length;
            // Keeps every segment in the name unless there are at least two, so a lone segment is
            // never lost to the property.
            if (parts.Length > 1) takeCount = parts.Length - 1;
            if (parts.Length > 0) name = string.Join(".",parts.Take(takeCount));
            if (parts.Length > 1) property = parts.Last();

            return (name.Trim('='), property);
        }


        private void CreateStringAssignmentOperatorToken(TokenNode tokenNode, ScriptNode node)
        {
            var properties = new Dictionary<string, object?>();

            // Only expression statements are accepted, because the operator expression is read as
            // the statement's first child.
            if (!(node is ExpressionStatementNode)) throw new ArgumentException("Node is not expression", nameof(node));

            var type = "StringSet";
            var expression = node.Children.First();

            // && binds tighter than ||, so this means: any add-assignment, or an invocation whose
            // first child prints as "StringAdd". Everything else stays "StringSet".
            if (expression.GetType().Name == "AddAssignmentExpressionNode" ||
                expression.GetType().Name == "InvocationExpressionNode" &&
                expression.Children.Count > 0 && expression.Children[0].ToString() == "StringAdd")
            {
                
                type = "StringAddTo";
            }

            properties["Type"] = type;

            // Token child 0 becomes the destination and child 1 the source, the same mapping
            // SetOperatorConnections uses.
            SetConnectionNode(properties, "Destination", tokenNode, 0);
            SetConnectionNode(properties, "Source", tokenNode, 1);

            CreateBlock(tokenNode, properties);
        }

        private void CreateAssignmentOperatorToken(TokenNode token, ScriptNode node)
        {
            IDictionary<string, object?> properties = new Dictionary<string, object?>();

            if (!(node is ExpressionStatementNode)) throw new ArgumentException("Node is not expression", nameof(node));

            var type = "Set";
            // As<ScriptNode> is applied so that the switch below sees the runtime type name of the
            // first child.
            var expression = node.Children.First().As<ScriptNode>();

            // Compound assignment node types map to their "...To" block types. Any type name not
            // listed keeps the default "Set".
            switch (expression.GetType().Name)
            {
                case "AddAssignmentExpressionNode":
                    type = "AddTo";
                    break;
                case "SubtractAssignmentExpressionNode":
                    type = "SubTo";
                    break;
                case "MultiplyAssignmentExpressionNode":
                    type = "MulTo";
                    break;
                case "DivideAssignmentExpressionNode":
                    type = "DivTo";
                    break;
                case "ExclusiveOrAssignmentExpressionNode":
                    type = "XorTo";
                    break;
                case "OrAssignmentExpressionNode":
                    type = "OrTo";
                    break;
                case "AndAssignmentExpressionNode":
                    type = "AndTo";
                    break;
                case "InvocationExpressionNode":
                    // Invocation-style assignments take their block type from the invocation
                    // itself and also record a "WhenOver" value read from the same node.
                    type = GetAssignmentOperatorInvocationExpressionNode(expression);
                    properties["WhenOver"] = GetWhenOverFromNode(expression);
                    break;
            }

            properties["Type"] = type;

            CreateBlock(token, properties);
        }

        private void CreateBinaryOperatorToken(TokenNode token, ScriptNode node)
        {
            var nodeTypeName = node.GetType().Name;
            string type;

            // Invocations stand for operators that have no dedicated node type, and are identified
            // by the text of their first child.
            if (nodeTypeName.Equals("InvocationExpressionNode", StringComparison.Ordinal))
            {
                // A missing or null child list gives null, which falls to the throwing arm just
                // like an unknown function name. "Concat" shares the "Add" block type.
                type = node.Children?.FirstOrDefault()?.ToString() switch
                {
                    "URightShift" => ">>>",
                    "Concat" => "Add",
                    _ => throw new ArgumentOutOfRangeException(nameof(node))
                };
            }
            else
            {
                // Any other node type name not listed here throws, so every binary operator node
                // must have an entry to be converted.
                type = nodeTypeName switch
                {
                    "AddExpressionNode" => "Add",
                    "SubtractExpressionNode" => "Sub",
                    "MultiplyExpressionNode" => "Mul",
                    "DivideExpressionNode" => "Div",
                    "ModuloExpressionNode" => "Mod",

                    "BitwiseAndExpressionNode" => "And",
                    "BitwiseOrExpressionNode" => "Or",
                    "ExclusiveOrExpressionNode" => "Xor",
                    "LeftShiftExpressionNode" => "<<",
                    "RightShiftExpressionNode" => ">>",
                    _ => throw new ArgumentOutOfRangeException(nameof(node))
                };
            }

            var properties = new Dictionary<string, object?> { ["Type"] = type };
            SetOperatorConnections(properties, token);

            CreateBlock(token, properties);
        }

        /// <summary>
        /// Shared by the binary, comparison, logical and not operators; it wires token child 0 to
        /// "Destination" and child 1 to "Source".
        /// </summary>
        private void SetOperatorConnections(Dictionary<string, object?> properties, TokenNode token)
        {
            SetConnectionNode(properties, "Destination", token, 0);
            SetConnectionNode(properties, "Source", token, 1);
        }

        private void CreateComparisonOperatorToken(TokenNode token, ScriptNode node)
        {
            var nodeTypeName = node.GetType().Name;
            var type = nodeTypeName switch
            {
                "EqualsExpressionNode" => ComparisonType.Equal,
                "NotEqualsExpressionNode" => ComparisonType.NotEqual,
                "LessThanExpressionNode" => ComparisonType.LessThan,
                "LessThanOrEqualExpressionNode" => ComparisonType.LessThanEqual,
                "GreaterThanExpressionNode" => ComparisonType.GreaterThan,
                "GreaterThanOrEqualExpressionNode" => ComparisonType.GreaterThanEqual,
                _ => throw new ArgumentOutOfRangeException(nameof(node))
            };

            // The enum is stored as a long rather than as the enum value, so the block reads the
            // operator as a number.
            var properties = new Dictionary<string, object?> { ["Type"] = "Comparison", ["OperatorName"] = (long)type };
            SetOperatorConnections(properties, token);

            CreateBlock(token, properties);
        }

        private void CreateLogicalConditionOperatorToken(TokenNode token, ScriptNode node)
        {
            var nodeTypeName = node.GetType().Name;

            var type = nodeTypeName switch
            {
                "LogicalAndExpressionNode" => LogicalConditionType.And,
                "LogicalOrExpressionNode" => LogicalConditionType.Or,
                _ => throw new ArgumentOutOfRangeException(nameof(node))
            };

            // Logical conditions use the same numeric "OperatorName" scheme as comparisons, with
            // only the And and Or node types accepted.
            var properties = new Dictionary<string, object?> { ["Type"] = "LogicalCondition", ["OperatorName"] = (long)type };
            SetOperatorConnections(properties, token);

            CreateBlock(token, properties);
        }

        private void CreateNotOperatorToken(TokenNode token, ScriptNode node)
        {
            var nodeTypeName = node.GetType().Name;

            var type = nodeTypeName switch
            {
                "LogicalNotExpressionNode" => NotType.LogicalNot,
                "BitwiseNotExpressionNode" => NotType.BitwiseNot,
                _ => throw new ArgumentOutOfRangeException(nameof(node))
            };

            // Logical and bitwise negation share one "Not" block and are told apart only by the
            // numeric OperatorName.
            var properties = new Dictionary<string, object?> { ["Type"] = "Not", ["OperatorName"] = (long)type };
            SetOperatorConnections(properties, token);

            CreateBlock(token, properties);
        }

        private void CreateWebBrowserOperatorToken(TokenNode token, ScriptNode node)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "WebBrowser" };
            if (node.Children.Count > 0)
            {
                // The operation is read from the last child of the first grandchild of the node;
                // the boolean result of TryConvert is ignored.
                PrimitiveValueConverter.TryConvert(node.Children.First().Children.First().Children.Last(),
                    out WebBrowserOperationType operationType);
                var expressionList = node.Children.First().Children;
                properties["Operation"] = operationType;
                // The second entry of the first child's list names the target object, with its
                // namespace removed. With one entry or fewer the name is empty.
                properties["SelectedObjectName"] = expressionList.Count > 1 ? expressionList[1]?.As<ScriptNode>().ToStringExcludingNameSpace() : string.Empty;
            }
            CreateBlock(token, properties);
        }

        private void CreateDelayOperatorToken(TokenNode token)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "Delay" };
            // The delay source is linked by the unique id of the first child token's Token, and
            // the key is left out when there is no child or no Token.
            var parameterToken = token.Children.Count > 0 ? token.Children[0].Token : null;
            if (parameterToken != null)
                properties["Source"] = parameterToken.UniqueId;
            
            CreateBlock(token, properties);
        }

        // Code for interpreting the Talviza expressions.
        private void CreateDriverTalvizaOperatorToken(TokenNode token, ScriptNode node)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "DriverTalviza" };

            // Only an expression statement with a first child gets operation details. Any other
            // node produces a block with just its Type.
            if (((node as ExpressionStatementNode)?.Children.FirstOrDefault())?.As<ScriptNode>() is { } firstExpression)
            {
                if (firstExpression.Children.Count > 1)
                {
                    var children = firstExpression.Children[1].As<ScriptNode>();
                    // The second child of the expression holds the arguments, and at least two
                    // ScriptNode arguments are needed: the operation, then the interface name.
                    if (children.Children is not null &&
                        children.Children.OfType<ScriptNode>().Count() > 1)
                    {
                        PrimitiveValueConverter.TryConvert(children.Children.OfType<ScriptNode>().ElementAt(0),
                            out DriverTalvizaOperations operation);
                        // Unlike the other operator blocks, the operation is stored as its string
                        // form rather than as the enum value.
                        properties["Operation"] = PrimitiveValueConverter.ConvertToString(operation);
                        // "Ethernet1" is used only when the second argument's ToString returns
                        // null.
                        properties["Ethernet"] = children.Children.OfType<ScriptNode>().ElementAt(1)?.ToString() ?? "Ethernet1";
                    }
                }
            }

            CreateBlock(token, properties);
        }

        private void CreatePictureDisplayChangeOperatorToken(TokenNode token, ScriptNode node)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "PictureDisplayChange" };
            if (node.Children.Count > 0)
            {
                var expression = node.Children.First().As<ScriptNode>();
                if (expression.Children.Count > 1)
                {
                    var children = expression.Children[1].As<ScriptNode>();
                    // The first ScriptNode argument gives the target object name without its
                    // namespace, or an empty string when there are no arguments.
                    properties["SelectedObjectName"] = children.Children?.OfType<ScriptNode>().FirstOrDefault()?.ToStringExcludingNameSpace() ?? string.Empty;
                    // ElementAtOrDefault can pass null when only one argument exists; the parsed
                    // operation is stored whether or not conversion succeeded.
                    PrimitiveValueConverter.TryConvert(children.Children?.OfType<ScriptNode>().ElementAtOrDefault(1),
                        out PictureDisplayOperations operation);
                    properties["Operation"] = operation;
                }
            }

            CreateBlock(token, properties);
        }

        private void CreateSlideFrameChangeOperatorToken(TokenNode token, ScriptNode node)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "SlideFrameChange" };
            if (node.Children.Count > 0)
            {
                var expression = node.Children.First().As<ScriptNode>();
                if (expression.Children.Count > 1)
                {
                    var children = expression.Children[1].As<ScriptNode>();
                    // Same argument layout as the picture display change: argument 0 is the target
                    // object and argument 1 is the operation.
                    properties["SelectedObjectName"] = children.Children?.OfType<ScriptNode>().FirstOrDefault()?.ToStringExcludingNameSpace() ?? string.Empty;
                    PrimitiveValueConverter.TryConvert(children.Children?.OfType<ScriptNode>().ElementAtOrDefault(1), out SlideFrameOperations operation);
                    properties["Operation"] = operation;
                }
            }

            CreateBlock(token, properties);
        }

        private void CreateDataDisplayInputModeChangeOperatorToken(TokenNode token, ScriptNode node)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "DataDisplayInputModeChange" };
            // The pattern chain checks the statement type, a first child and a second child in
            // turn. A failure at any step leaves only the Type key.
            if ((((node as ExpressionStatementNode)?.Children.FirstOrDefault())?.As<ScriptNode>() is { } firstExpression
                && (firstExpression.Children.Count > 1)
                && firstExpression.Children[1].As<ScriptNode>() is { } children))
            {
                properties["SelectedObjectName"] = children.Children?.OfType<ScriptNode>().FirstOrDefault()?.ToStringExcludingNameSpace() ?? string.Empty;
            }

            CreateBlock(token, properties);
        }

        private void CreateLaunchControlPanelOperatorToken(TokenNode token, ScriptNode node)
        {
            var properties = new Dictionary<string, object?> { ["Type"] = "LaunchControlPanel" };
            if (node.Children.Count > 0)
            {
                var expression = node.Children.First().As<ScriptNode>();
                if (expression.Children.Count > 1)
                {
                    var children = expression.Children[1].As<ScriptNode>();
                    // All six window settings are read only when there are at least six ScriptNode
                    // arguments. Otherwise none of them is set.
                    if (children.Children.OfType<ScriptNode>().Count() > 5)
                    {
                        // Arguments 0 and 1 are read as booleans and arguments 2 to 5 as integers,
                        // in the order position X, position Y, width and height.
                        properties["AlwaysOnTop"] = GetBoolPropertiesFromNode(children, 0);
                        properties["LocationOnDesktop"] = GetBoolPropertiesFromNode(children, 1);
                        properties["XCoordinate"] = GetIntPropertiesFromNode(children, 2);
                        properties["YCoordinate"] = GetIntPropertiesFromNode(children, 3);
                        properties["WindowWidth"] = GetIntPropertiesFromNode(children, 4);
                        properties["WindowHeight"] = GetIntPropertiesFromNode(children, 5);
                    }
                }
            }

            CreateBlock(token, properties);
        }
    }
}
