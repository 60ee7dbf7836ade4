/*
 * Nine node types for C# assignment and compound assignment operators in the expression tree, each
 * differing only in the operator token it reports. Every class has two constructors, one taking a
 * key/value dictionary and one taking a Roslyn SyntaxNode, and both pass their arguments unchanged
 * to BinaryAssignmentOperatorExpression, which forwards them to BinaryOperatorExpression. All text
 * output comes from BinaryOperatorExpression, which writes the first child, the operator and then
 * the second child. No class here overrides LuaOperator, so expression strings and ToString use
 * the same token, for example "=" or "+=".
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Alritra.Enterprise.CircuitFactory.ExpressionTreeParser;
using Domain.Core.BindingSystem;

namespace Alritra.Enterprise.CircuitFactory.ExpressionTreeParser.SyntaxNodeExpressions
{
    /// <summary>
    /// The coverage-exclusion attribute appears only on this class and on
    /// AndAssignmentExpressionNode.
    /// </summary>
    [Bellero.Shared.Helpers.CoverageExcludeAttribute]
    internal class SimpleAssignmentExpressionNode : BinaryAssignmentOperatorExpression
    {
        /// <summary>
        /// Dictionary overload; through BinaryOperatorExpression it reaches IntermediateNode's
        /// two-argument constructor, while the SyntaxNode overload below reaches the three-argument
        /// one with true.
        /// </summary>
        public SimpleAssignmentExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public SimpleAssignmentExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        /// <summary>
        /// Token placed between the operands by both renderings; with operands rendering as "x" and
        /// "5" the result is "x=5", with no spaces added.
        /// </summary>
        public override string Operator
        {
            get
            {
                return "=";
            }
        }
    }
    /// <summary>
    /// Plus-equals node; with operands rendering as "x" and "1" it renders as "x+=1".
    /// </summary>
    internal class AddAssignmentExpressionNode : BinaryAssignmentOperatorExpression
    {
        public AddAssignmentExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public AddAssignmentExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        public override string Operator
        {
            get
            {
                return "+=";
            }
        }
    }

    /// <summary>
    /// Same shape as the other nodes; only the token differs, giving "x-=1" for operands "x" and
    /// "1".
    /// </summary>
    internal class SubtractAssignmentExpressionNode : BinaryAssignmentOperatorExpression
    {
        public SubtractAssignmentExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public SubtractAssignmentExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        public override string Operator
        {
            get
            {
                return "-=";
            }
        }
    }

    internal class MultiplyAssignmentExpressionNode : BinaryAssignmentOperatorExpression
    {
        public MultiplyAssignmentExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public MultiplyAssignmentExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        public override string Operator
        {
            get
            {
                return "*=";
            }
        }
    }

    internal class DivideAssignmentExpressionNode : BinaryAssignmentOperatorExpression
    {
        public DivideAssignmentExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public DivideAssignmentExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        public override string Operator
        {
            get
            {
                return "/=";
            }
        }
    }

    [Bellero.Shared.Helpers.CoverageExcludeAttribute]
    internal class AndAssignmentExpressionNode : BinaryAssignmentOperatorExpression
    {
        public AndAssignmentExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public AndAssignmentExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        public override string Operator
        {
            get
            {
                return "&=";
            }
        }
    }

    internal class ModuloAssignmentExpressionNode : BinaryAssignmentOperatorExpression
    {
        public ModuloAssignmentExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public ModuloAssignmentExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        public override string Operator
        {
            get
            {
                return "%=";
            }
        }
    }

    internal class ExclusiveOrAssignmentExpressionNode : BinaryAssignmentOperatorExpression
    {
        public ExclusiveOrAssignmentExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public ExclusiveOrAssignmentExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        public override string Operator
        {
            get
            {
                return "^=";
            }
        }
    }

    internal class OrAssignmentExpressionNode : BinaryAssignmentOperatorExpression
    {
        public OrAssignmentExpressionNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        public OrAssignmentExpressionNode(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }

        public override string Operator
        {
            get
            {
                return "|=";
            }
        }
    }

    /// <summary>
    /// Adds no members of its own; it groups the assignment nodes under one base type and passes
    /// both constructor forms straight through.
    /// </summary>
    internal abstract class BinaryAssignmentOperatorExpression : BinaryOperatorExpression
    {
        protected BinaryAssignmentOperatorExpression(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
        {
        }

        protected BinaryAssignmentOperatorExpression(SyntaxNode node, IExpressionParser parser) : base(node, parser)
        {
        }
    }
}
