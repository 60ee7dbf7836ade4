/*
 * Rewrites identifiers in a parsed C# expression, replacing legacy "@" names with binding keys
 * from BindingConstants stripped of dots; every other node goes to the base rewriter unchanged.
 * "@recipe" picks between two keys based on its parent's text. "@allAlarm" is resolved from the
 * member-access chain it starts. GetStartMemberNode finds the outermost chain, and the segments
 * after it choose among the alarm keys, using the two name sets given at construction.
 */
using Domain.Core.BindingSystem;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.Common.Compatibility.VersionMigration._3_4
{
    internal class LegacyExpressionReWriter : CSharpSyntaxRewriter
    {
        private readonly HashSet<string> _alarmGroupNames;
        private readonly HashSet<string> _alarmGroupPropertyNames;

        /// <summary>
        /// Both sets are required; false tells the base rewriter not to visit structured trivia.
        /// </summary>
        public LegacyExpressionReWriter(HashSet<string> alarmGroupNames, HashSet<string> alarmGroupPropertyNames)
            : base(false)
        {
            this._alarmGroupNames = alarmGroupNames ?? throw new ArgumentNullException(nameof(alarmGroupNames));
            this._alarmGroupPropertyNames = alarmGroupPropertyNames ?? throw new ArgumentNullException(nameof(alarmGroupPropertyNames));
        }

        public override Microsoft.CodeAnalysis.SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
        {
            // Matching uses the node text with the "@" included and ignores case. Only the
            // identifier is swapped; any member access around it stays.
            if (node.ToString().Equals("@recipe", StringComparison.OrdinalIgnoreCase))
            {
                if (node.Parent != null && node.Parent.ToString().Contains("RecipeControl1"))
                {
                    return SyntaxFactory.IdentifierName(BindingConstants.RecipeControlKey.Trim('.'));
                }

                return SyntaxFactory.IdentifierName(BindingConstants.IngredientKey.Trim('.'));
            }

            if (node.ToString().Equals("@target", StringComparison.OrdinalIgnoreCase))
            {
                return SyntaxFactory.IdentifierName(BindingConstants.TargetKey.Trim('.'));
            }

            if (node.ToString().Equals("@Screen", StringComparison.OrdinalIgnoreCase))
            {
                return SyntaxFactory.IdentifierName(BindingConstants.ScreenKey.Trim('.'));
            }

            if (node.ToString().Equals("@GraphicObject", StringComparison.OrdinalIgnoreCase))
            {
                return SyntaxFactory.IdentifierName(BindingConstants.GraphicObjectKey.Trim('.'));
            }

            if (node.ToString().Equals("@allAlarm", StringComparison.OrdinalIgnoreCase))
            {
                // For "@allAlarm.Group1.Active" the chain text splits into ["Group1", "Active"]
                // once the first part is dropped. With no enclosing member access, the node is
                // left as is.
                var memberAccess = GetStartMemberNode(node);

                var splitNameAfterAlarm = memberAccess?.ToString().Split('.').Skip(1).ToList();

                if (splitNameAfterAlarm == null)
                {
                    return base.VisitIdentifierName(node);
                }

                // No segments, or one segment other than "Alarm" or "OperationLog", matches no
                // case and falls through to the default visit below.
                switch (splitNameAfterAlarm.Count)
                {
                    case > 0 when splitNameAfterAlarm[0].Equals("Alarm", StringComparison.OrdinalIgnoreCase):
                        return SyntaxFactory.IdentifierName(BindingConstants.AllAlarmKey.Trim('.'));
                    case > 0 when splitNameAfterAlarm[0].Equals("OperationLog", StringComparison.OrdinalIgnoreCase):
                        return SyntaxFactory.IdentifierName(BindingConstants.OperationLogKey.Trim('.'));
                    case > 1:
                        // Example: "Group1" in the group names with "Active" in the group
                        // properties gives the group key, as does any unknown first name with
                        // exactly two segments. "Group1.Alarm5.Value", where "Alarm5" is not a
                        // group property, gives the alarm key.
                        var alarmOrAlarmGroupCondition = _alarmGroupNames.Contains(splitNameAfterAlarm[0]);
                        if ((alarmOrAlarmGroupCondition && _alarmGroupPropertyNames.Contains(splitNameAfterAlarm[1])) || (!alarmOrAlarmGroupCondition && splitNameAfterAlarm.Count == 2))
                        {

                            return SyntaxFactory.IdentifierName(BindingConstants.AlarmGroupKey.Trim('.'));
                        }

                        return SyntaxFactory.IdentifierName(BindingConstants.AlarmKey.Trim('.'));
                }
            }

            return base.VisitIdentifierName(node);
        }

        /// <summary>
        /// Climbs from the parent while each ancestor is a member access, and returns the outermost
        /// one or null.
        /// </summary>
        private static MemberAccessExpressionSyntax GetStartMemberNode(SyntaxNode node)
        {
            MemberAccessExpressionSyntax lastMemberAccess = null;

            foreach (var ancestor in node.Ancestors(true))
            {
                if (ancestor is not MemberAccessExpressionSyntax memberNode)
                {
                    break;
                }

                lastMemberAccess = memberNode;
            }

            return lastMemberAccess;
        }
    }
}
