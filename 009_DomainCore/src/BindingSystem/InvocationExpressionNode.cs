/*
 * Turns an invocation (a method call) from the parsed expression tree into Lua source text. Each
 * node's first child is the member access, which holds the object and method name as its children,
 * and its second child is the argument list. The static constructor fills two tables that map
 * method names to text builders. ToExpressionString checks for Not, RecipeOperation and
 * funcExpressions in that order, then turns other method names into plain calls. Names registered
 * in functions are only checked for membership there, and ToString is returned for them.
 */
using Bellero.Shared.Extensions;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.BindingSystem
{
    internal class InvocationExpressionNode : IntermediateNode
    {
        private const string RecipeOperation = "RecipeOperation";

        /// <summary>
        /// Builders for names that ToExpressionString emits as inline Lua expressions. Each builder
        /// receives the member access node and the argument node, in that order.
        /// </summary>
        private static IDictionary<string, Func<ScriptNode, ScriptNode, string>> funcExpressions;

        /// <summary>
        /// Builders that produce Lua action-table constructors, keyed by method name. Each takes
        /// the member access node and the argument node, and most ignore one of them.
        /// </summary>
        private static IDictionary<string, Func<ScriptNode, ScriptNode, string>> functions;

        static InvocationExpressionNode()
        {
            functions = new Dictionary<string, Func<ScriptNode, ScriptNode, string>>();

            // For an argument rendering "Lamp.Properties.On", Target is "Lamp" and Field is
            // "Properties.On".
            functions["Toggle"] = (_, node) => "SetToggleAction{Target = " + ObjectNameWithoutProperties(node) + ", Field = \"" + PropertyWithoutObjectName(node) + "\"}";
            functions["PreviousScreen"] = (_, __) => "RunFunctionAction{fn = function() _ParentFrame:PreviousScreen() end}";
            // The generated setter calls SetScreen only when _ParentFrame is not nil, so the
            // action does nothing without a parent frame.
            functions["ChangeScreen"] =
                (_, node) => "SetFieldAction{Target = {SetPanel = function(_,val) if _ParentFrame then return _ParentFrame:SetScreen(val) end end }, Field = 'Panel', Value = " + node.ToLuaString(0) + "}";
            functions["Next"] = (node, _) => "RunFunctionAction{fn=function() " + ObjectNameWithoutProperties(node) + ":Next() end}";
            functions["Previous"] = (node, _) => "RunFunctionAction{fn=function() " + ObjectNameWithoutProperties(node) + ":Previous() end}";

            // Expects at least three argument children: the target array name, the value, and the
            // element count.
            functions["ArraySet"] = (_, node) =>
            {
                var targetName = node.Children[0].ToString();
                var valueText = node.Children[1].ToString();
                var sourceDataType = IsStringLiteral(valueText)
                    ? "SourceDataType = 'STRING'," : string.Empty;
                var numberElements = node.Children[2].ToString();
                var isExpression = "false";

                var args = CreateContentNames(node.Children[1].As<ScriptNode>()) + ",\n ";
                // When the content-name text carries names, the value is quoted and marked as an
                // expression, and the STRING source type is dropped.
                if (!args.Contains("ContentNames = {}"))
                {
                    sourceDataType = string.Empty;
                    isExpression = "true";
                    valueText = "\"" + valueText + "\"";
                }

                return "ArrayVariableAction{Target = '" + targetName + "', Operation = 'Set', AllElements = false, NumberOfElements = " + numberElements + ", Source = " + valueText +
                       ", NameList = names, IsExpression = " + isExpression + "," + args +
                       sourceDataType + "}";
            };

            functions["ArrayCopy"] = (_, node) =>
            {
                var targetName = node.Children[0].ToString();
                var sourceName = node.Children[1].ToString();
                // A source such as Tag.Value is wrapped in double quotes, giving "Tag.Value" as a
                // string literal rather than a variable reference.
                if (sourceName.EndsWith(".Value", StringComparison.OrdinalIgnoreCase))
                {
                    sourceName = "\"" + sourceName + "\"";
                }

                var numberElements = node.Children[2].ToString();
                return "ArrayVariableAction{Target = '" + targetName + "', Operation = 'Copy', AllElements = false, NumberOfElements = " + numberElements + ", Source = " + sourceName +
                       ", IsExpression = false}";
            };

            functions["Print"] = (_, node) => "PrintAction{Name = 'print', Value = " + node.ToLuaString(0) + "}";

            functions["Execute"] = (_, node) => "RunFunctionAction{fn=function() os.execute(" + node.ToLuaString(0) + ") end}";

            functions["Concat"] = (_, node) =>
            {
                // Any argument count other than two yields an empty string. For arguments a and b,
                // the result is a..b, Lua's string concatenation.
                if (node.Children.Count != 2)
                {
                    return string.Empty;
                }

                var first = node.Children.First().As<ScriptNode>();
                var last = node.Children.Last().As<ScriptNode>();
                return first.ToLuaString(0) + ".." + last.ToLuaString(0);
            };

            functions["Ack"] = (_, node) => CreateAlarmFunctionString(node, "Ack");

            functions["Delete"] = (_, node) => CreateAlarmFunctionString(node, "Delete");

            funcExpressions = new Dictionary<string, Func<ScriptNode, ScriptNode, string>>();

            // The wrapper table is passed explicitly as the first argument, the same as a Lua
            // colon call on LanguageTableWrapper.
            funcExpressions["GetText"] = (_, node) =>
            {
                return "LanguageTableWrapper.GetText(LanguageTableWrapper, " + node.ToExpressionString() + ")";
            };
        }

        /// <summary>
        /// Built from a syntax node with line comments allowed, or rebuilt from a data dictionary.
        /// </summary>
        public InvocationExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser, isLineCommentAvailable: true)
        {
        }

        public InvocationExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public override string ToExpressionString()
        {
            var MemberAccessExpNode = Children.First().As<ScriptNode>();
            var methodName = string.Empty;
            var objectName = string.Empty;

            var ArgumentNode = Children.ElementAt(1).As<ScriptNode>();

            // For a plain identifier with no children, objectName and methodName stay empty. No
            // table matches the empty name, so the method returns ToString unless the identifier
            // is Not.
            if (MemberAccessExpNode.Children.Any())
            {
                objectName = MemberAccessExpNode.Children.First().ToString();
                methodName = MemberAccessExpNode.Children.Last().ToString();
            }
            else if (MemberAccessExpNode.ToString().Equals("Not", StringComparison.Ordinal))
            {
                // Not(x) becomes not (x), using Lua's lowercase operator.
                return "not (" + Children.ElementAt(1).As<ScriptNode>().ToExpressionString() + ")";
            }

            if (objectName.Equals(RecipeOperation))
            {
                // Uses plain ToString on both parts, giving the member access text with the
                // argument text in braces, the Lua call syntax with a table constructor.
                return MemberAccessExpNode + "{" + ArgumentNode + "}";
            }

            if (funcExpressions.ContainsKey(methodName))
            {
                return funcExpressions[methodName].Invoke(MemberAccessExpNode, ArgumentNode);
            }

            if (!functions.ContainsKey(methodName))
            {
                // The object child is passed as the first argument, so obj.M(x) becomes the member
                // access text followed by (obj, x). With no arguments, no trailing comma is added.
                var methodArg = MemberAccessExpNode.Children.FirstOrDefault();
                if (methodArg == null)
                {
                    return ToString();
                }

                var methodArgs = ArgumentNode.Children.Count == 0
                    ? methodArg.As<ScriptNode>().ToExpressionString()
                    : methodArg.As<ScriptNode>().ToExpressionString() + ", ";
                return MemberAccessExpNode.ToExpressionString() + "(" + methodArgs + ArgumentNode.ToExpressionString() + ")";
            }

            return ToString();
        }

        public override string ToNormalizedString()
        {
            var MemberAccessExpNode = Children.First().As<ScriptNode>();
            var ArgumentNode = Children.ElementAt(1).As<ScriptNode>();

            return MemberAccessExpNode.ToNormalizedString() + "(" + ArgumentNode.ToNormalizedString() + ")";
        }

        protected override string ToStringInternal()
        {
            var MemberAccessExpNode = Children.First().As<ScriptNode>();
            var ArgumentNode = Children.ElementAt(1).As<ScriptNode>();

            return MemberAccessExpNode + "(" + ArgumentNode + ")";
        }

        private static string CreateAlarmFunctionString(ScriptNode node, string operation)
        {
            // The alarm is chosen by looking up the argument's expression text in a Lua names
            // table.
            return "AlarmAction{Target = Alarms, Operation = \"" + operation + "\", Selector = names[\"" + node.ToExpressionString() + "\"] , ShowAgain = \"Manual\", }";
        }

        private static string CreateContentNames(ScriptNode valueNode)
        {
            return string.Empty;
        }

        private static bool IsStringLiteral(string str)
        {
            // Accepts text wrapped in a matching pair of double or single quotes, such as "a" or
            // 'a'.
            return (str.StartsWith("\"", StringComparison.OrdinalIgnoreCase) && str.EndsWith("\"", StringComparison.OrdinalIgnoreCase))
                   || (str.StartsWith("'", StringComparison.OrdinalIgnoreCase) && str.EndsWith("'", StringComparison.OrdinalIgnoreCase));
        }

        private static string ObjectNameWithoutProperties(ScriptNode node)
        {
            if (node == null)
            {
                return string.Empty;
            }

            // Works on the first child's Lua text. It cuts at the first ".Properties", otherwise
            // at the last dot, so "Lamp.On" gives "Lamp". Text without a dot is returned
            // unchanged.
            var luaStr = node.Children.First().As<ScriptNode>().ToLuaString(0);
            var removeIndex = 0;
            if (luaStr.Contains(".Properties"))
            {
                removeIndex = luaStr.IndexOf(".Properties", StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                removeIndex = luaStr.LastIndexOf(".", StringComparison.OrdinalIgnoreCase);
            }

            return removeIndex == -1 ? luaStr : luaStr.Remove(removeIndex);
        }

        private static string PropertyWithoutObjectName(ScriptNode node)
        {
            if (node == null)
            {
                return string.Empty;
            }

            var luaString = node.ToLuaString(0);
            var objName = ObjectNameWithoutProperties(node);
            // Removes every occurrence of the object prefix with its dot from the full Lua text of
            // the node, not just the leading one.
            return luaString.Replace(objName + ".", string.Empty);
        }

    }
}
