/*
 * Represents a cast to one of a fixed set of integer type names, applied to one operand. When
 * built from syntax, the node takes the cast's type text as CastExpression and parses the last
 * child node as its single child. When built from saved data, it reads CastExpression back under
 * the same key that GetSaveDictionaryInternal writes. Each renderer prints the type in parentheses
 * followed by the operand.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.BindingSystem
{
    internal sealed class CastExpressionNode : IntermediateNode
    {
        public CastExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser, isLineCommentAvailable: true)
        {
            // This check runs after the base constructor and throws NotSupportedException for any
            // type name outside SupportedCasts, compared case-insensitively, so "(INT)x" passes
            // but "(float)x" throws.
            if (node is Microsoft.CodeAnalysis.CSharp.Syntax.CastExpressionSyntax castExpression)
            {
                var castType = castExpression.Type.ToString();
                if (!SupportedCasts.Contains(castType))
                {
                    throw new NotSupportedException("The cast type is not supported");
                }
            }
        }

        public CastExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
            if (data != null && data.ContainsKey("CastExpression"))
            {
                // A stored value that is not a string leaves CastExpression null, which renders as
                // "()" before the operand.
                CastExpression = data["CastExpression"] as string;
            }
        }

        public string CastExpression { get; private set; }

        public override string ToExpressionString()
        {
            return "(" + CastExpression + ")" + Children.FirstOrDefault()?.As<ScriptNode>()?.ToExpressionString();
        }
        public override string ToString()
        {
            return "(" + CastExpression + ")" + Children.FirstOrDefault()?.As<ScriptNode>()?.ToString();
        }

        protected override void AddChildNodesFromSyntaxNode(SyntaxNode node)
        {
            var nodes = node.ChildNodes();
            if (nodes != null && nodes.Any())
            {
                // For "(int)x" the child nodes are the type "int" and the operand "x", so
                // CastExpression becomes "int" and only "x" is parsed into a child.
                CastExpression = nodes.FirstOrDefault()?.ToString() ?? "ExpLib.toInt8";
                AddChild(Parser.Parse(nodes.LastOrDefault()));
            }
        }

        protected override IDictionary<string, object> GetSaveDictionaryInternal(IDictionary<string, object> data)
        {
            base.GetSaveDictionaryInternal(data);
            // The key matches the one the data constructor reads, so a saved cast restores its
            // type name.
            data.Add("CastExpression", CastExpression);

            return data;
        }

        protected override string ToStringInternal()
        {
            return "(" + CastExpression + ")" + Children.FirstOrDefault()?.As<ScriptNode>();
        }

        private static readonly HashSet<string> SupportedCasts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "sint", "usint", "byte", "int", "uint", "word", "dint"
        };
    }
}
