/*
 * Script node for a parenthesized expression, built from syntax or from saved data through
 * IntermediateNode, that renders its first child inside parentheses.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem
{
	internal class ParenthesizedExpressionNode : IntermediateNode
	{
		public ParenthesizedExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
		{

		}

		public ParenthesizedExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
		{
		}
		
		public override string ToExpressionString()
		{
			// Needs at least one child; First throws on an empty list.
			return "(" + Children.First().As<ScriptNode>().ToExpressionString() + ")";
		}
		protected virtual string GetFormula(string left, string right)
		{
			return "(" + left + ")";
		}
		
		protected override string ToStringInternal()
		{
			// IntermediateNode.ToString puts the comments collected by the base class before this
			// text.
			return "(" + Children.First().As<ScriptNode>()?.ToString() + ")";
		}
	}
}
