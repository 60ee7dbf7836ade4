/*
 * Renders two-operand nodes of the expression tree, and defines the bitwise-and and addition
 * nodes. BinaryOperatorExpression treats its first two children as the left and right operands.
 * ToExpressionString joins them with LuaOperator, ToStringInternal joins them with Operator, and
 * each subclass supplies Operator. BitwiseAndExpressionNode replaces the infix form with function
 * calls: band(a, b) for expression strings and bit.band(a, b) for Lua.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser;
using Domain.Core.BindingSystem;

namespace Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions
{
    internal class BitwiseAndExpressionNode : BinaryOperatorExpression
    {
        public BitwiseAndExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        public BitwiseAndExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }


        public override string Operator
        {
            get
            {
                return "&";
            }
        }

        /// <summary>
        /// Function-call form instead of an infix '&amp;'; the operands are the first and second
        /// children, each rendered through its own ToExpressionString.
        /// </summary>
        public override string ToExpressionString()
        {
            return $"band({Children.First().As<ScriptNode>().ToExpressionString()}, {Children.Skip(1).First().As<ScriptNode>().ToExpressionString()})";
        }

        /// <summary>
        /// Operands are rendered with indentation 0 because they sit inline inside the call; the
        /// tabCount passed in is not applied to them.
        /// </summary>
        public override string ToLuaString(int tabCount)
        {
            return $"bit.band({Children.First().As<ScriptNode>().ToLuaString(0)}, {Children.Skip(1).First().As<ScriptNode>().ToLuaString(0)})";
        }
    }

    internal class AddExpressionNode : BinaryOperatorExpression
    {
        public AddExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        public AddExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public override string Operator
        {
            get
            {
                return "+";
            }
        }
    }

    internal abstract class BinaryOperatorExpression : IntermediateNode, IBinaryOperatorExpression
    {
        /// <summary>
        /// The SyntaxNode path passes true as IntermediateNode's third argument; the dictionary
        /// path below calls the two-argument constructor instead.
        /// </summary>
        protected BinaryOperatorExpression(SyntaxNode node, IExpressionParser parser) : base(node, parser, true)
        {
        }

        protected BinaryOperatorExpression(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        /// <summary>
        /// Hook for nodes whose expression-string token should differ from the C# token; by default
        /// both renderings use Operator.
        /// </summary>
        protected virtual string LuaOperator
        {
            get
            {
                return Operator;
            }
        }

        /// <summary>
        /// Needs at least two children, because First() and Skip(1).First() throw
        /// InvalidOperationException on a shorter list; children after the second are ignored.
        /// </summary>
        public override string ToExpressionString()
        {
            return Children.First().As<ScriptNode>().ToExpressionString() + LuaOperator + Children.Skip(1).First().As<ScriptNode>().ToExpressionString();
        }

        /// <summary>
        /// The ?. turns a null operand into null, and string concatenation treats null as empty, so
        /// a missing operand gives "+b" rather than an exception. Too few children still throw.
        /// </summary>
        protected override string ToStringInternal()
        {
            return Children.First().As<ScriptNode>()?.ToString() + Operator + Children.Skip(1).First().As<ScriptNode>()?.ToString();
        }

        public abstract string Operator { get; }
    }
}
