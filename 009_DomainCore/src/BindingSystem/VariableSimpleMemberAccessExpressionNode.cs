/*
 * Variable-linked member-access node that saves itself to a dictionary and can be rebuilt from
 * one; source text starting with @ flags the node, which then gets an @Variable. prefix when
 * printed.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.BindingSystem
{
    internal class VariableSimpleMemberAccessExpressionNode : SimpleMemberAccessExpressionNode
    {
        /// <summary>
        /// Set by the syntax constructor, or read back from saved data.
        /// </summary>
        readonly bool isNamespace;

        public VariableSimpleMemberAccessExpressionNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)
        {
            // Parsing through ToString() accepts either a stored Guid or its text; a missing or
            // unparsable value leaves VariableId at its default.
            if (data.TryGetValue("VariableId", out object savedId) && Guid.TryParse(savedId?.ToString(), out Guid varId))
                VariableId = varId;
            // Convert.ToBoolean takes a bool or text such as True, but throws FormatException on
            // other strings.
            if (data.TryGetValue("IsNamespace", out object savedNamespace) && savedNamespace != null)
                isNamespace = Convert.ToBoolean(savedNamespace);
        }

        public VariableSimpleMemberAccessExpressionNode(SyntaxNode node, IExpressionParser parser, string expression, Guid varId)
            : base(node, parser)
        {
            if (node != null && node.ToString().StartsWith("@", StringComparison.OrdinalIgnoreCase))
                isNamespace = true;

            // Overwrites the source text that the base constructor stored.
            Expression = expression;
            VariableId = varId;
        }

        public Guid VariableId { get; }

        protected override IDictionary<string, object> GetSaveDictionaryInternal(IDictionary<string, object> data)
        {
            // Base entries go in first, so the keys below, NodeType included, replace any the base
            // wrote.
            base.GetSaveDictionaryInternal(data);

            data["VariableId"] = VariableId;
            data["VariableName"] = Expression;
            data["NodeType"] = "VariableSimpleMember";
            data["IsNamespace"] = isNamespace;

            return data;
        }

        protected override string ToStringInternal()
        {
            // With Expression Speed, a flagged node prints @Variable.Speed and an unflagged one
            // prints just Speed.
            return isNamespace ? $"@Variable.{Expression}" : Expression;
        }
    }
}
