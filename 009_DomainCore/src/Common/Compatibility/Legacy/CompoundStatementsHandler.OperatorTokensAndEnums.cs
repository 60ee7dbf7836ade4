/*
 * Turns parsed script nodes for legacy operator statements into property dictionaries with keys
 * such as Type, Condition or Statements, and hands each dictionary to CreateBlock together with
 * its TokenNode. Each Create...Token method first fixes the Type entry. It then reads optional
 * details either from the ScriptNode argument tree, through the Get...PropertiesFromNode helpers,
 * or from the token's child TokenNodes, and skips any detail whose node is absent, so a block is
 * still created. The static predicates classify node shapes and variable names. The nested enums,
 * code tables and CastType constants give fixed names and numeric codes to operation kinds.
 */
namespace Domain.Core.Common.Compatibility.Legacy
{
    using Domain.Core.BindingSystem;
    using Domain.Core.Scripting;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Bellero.Shared.Extensions;
    using static Domain.Core.Common.Compatibility.Legacy.LegacyExtensions;

    internal partial class CompoundStatementsHandler
    {
        /// <summary>
        /// Begins the change application operator statements.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="node">The node.</param>
        private void CreateLaunchApplicationOperatorToken(TokenNode token, ScriptNode node)
        {
            // Type is always set; every other entry is added only when the argument tree is deep
            // enough, so a short or empty node still yields a LaunchApplication block.
            Dictionary<string, object> studioProperties = new Dictionary<string, object> { { "Type", "LaunchApplication" } };

            if (node.Children.Count > 0)
            {
                // The path is node, then its first child, then that child's child at index 1,
                // whose ScriptNode children are the positional arguments; each level is counted
                // before it is indexed, so a malformed tree skips the properties instead of
                // throwing.
                ScriptNode invocations = node.Children.First().As<ScriptNode>();
                if (invocations.Children.Count > 1)
                {
                    ScriptNode node1 = invocations.Children[1].As<ScriptNode>();
                    // Slots 0 to 10 are read below, so more than TEN ScriptNode children are
                    // required before any slot is read; the text slots pass through
                    // ReturnFromParserString to drop verbatim-literal quoting.
                    if (node1.Children.OfType<ScriptNode>().Count() > TEN)
                    {
                        studioProperties["ExePath"] = ReturnFromParserString(GetStringPropertiesFromNode(node1, 0));
                        studioProperties["Parameter"] = ReturnFromParserString(GetStringPropertiesFromNode(node1, 1));
                        studioProperties["PreventMultipleInstance"] = GetBoolPropertiesFromNode(node1, 2);
                        studioProperties["WindowTitle"] = ReturnFromParserString(GetStringPropertiesFromNode(node1, 3));
                        studioProperties["FindWholeWindow"] = GetBoolPropertiesFromNode(node1, 4);
                        studioProperties["AlwaysOnTop"] = GetBoolPropertiesFromNode(node1, 5);
                        studioProperties["LocationOnDesktop"] = GetBoolPropertiesFromNode(node1, 6);
                        // Slots 7 to 10 give position and size; they are stored whether or not
                        // LocationOnDesktop is true.
                        studioProperties["XCoordinate"] = GetIntPropertiesFromNode(node1, 7);
                        studioProperties["YCoordinate"] = GetIntPropertiesFromNode(node1, 8);
                        studioProperties["WindowWidth"] = GetIntPropertiesFromNode(node1, 9);
                        studioProperties["WindowHeight"] = GetIntPropertiesFromNode(node1, 10);
                    }
                }
            }

            this.CreateBlock(token, studioProperties);
        }
        
        /// <summary>
        /// Begins the change log custom message operator statements.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="node">The node.</param>
        private void CreateLogCustomMessageOperatorToken(TokenNode token, ScriptNode node)
        {
            Dictionary<string, object> studioProperties = new Dictionary<string, object> { { "Type", "LogCustomMessage" } };

            // SetConnectionNode is given the token and index 0 to fill the Source entry; the node
            // parameter is not read in this method.
            this.SetConnectionNode(studioProperties, "Source", token, 0);

            this.CreateBlock(token, studioProperties);
        }

        /// <summary>
        /// Begins the clear change operation log operator statements.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="node">The node.</param>
        private void CreateClearOperationLogOperatorToken(TokenNode token, ScriptNode node)
        {
            // Takes no arguments, so the block carries only its Type.
            Dictionary<string, object> studioProperties = new Dictionary<string, object> { { "Type", "ClearOperationLog" } };

            this.CreateBlock(token, studioProperties);
        }
        
        /// <summary>
        /// Begins the change language change operator statements.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="node">The node.</param>
        private void CreateLanguageChangeOperatorToken(TokenNode token, ScriptNode node)
        {
            Dictionary<string, object> studioProperties = new Dictionary<string, object> { { "Type", "LanguageChange" } };

            // As with LogCustomMessage, only a Source entry at index 0 is bound.
            this.SetConnectionNode(studioProperties, "Source", token, 0);

            this.CreateBlock(token, studioProperties);
        }
        
        /// <summary>
        /// Begins the set bool operator statements.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="node">The node.</param>
        private void CreateBoolAssignmentOperatorToken(TokenNode token, ScriptNode node)
        {
            Dictionary<string, object> studioProperties = new Dictionary<string, object>();
            // The statement's first child must have at least two children, because the child at
            // index 1 is read as the assigned value before the node kind is checked.
            ScriptNode variableNode = node.Children.First().As<ScriptNode>();
            ScriptNode constantNode = variableNode.Children[1].As<ScriptNode>();

            string boolOperationType = string.Empty;
            // Node kinds are told apart by runtime type name, so renaming a node class changes the
            // outcome here.
            if (variableNode.GetType().Name == "InvocationExpressionNode")
            {
                if (variableNode.Children.Count > 0)
                {
                    // In the call form, the text of the first child becomes the operation name;
                    // only the exact texts Reset and Toggle select those blocks below, and any
                    // other text falls through to BoolSet.
                    boolOperationType = variableNode.Children[0].As<ScriptNode>().ToString();
                }
            }
            else
            {
                // In the assignment form, a false literal means Reset, a logical not (as in x =
                // !x) means Toggle, and any other value, including true, means Set.
                switch (constantNode.GetType().Name)
                {
                    case "FalseLiteralExpressionNode":
                        boolOperationType = "Reset";
                        break;

                    case "LogicalNotExpressionNode":
                        boolOperationType = "Toggle";
                        break;

                    default:
                        boolOperationType = "Set";
                        break;
                }                
            }

            string type;
            // Maps the operation name to the block Type; an empty name, from a call node without
            // children, also ends as BoolSet.
            switch (boolOperationType)
            {
                case "Reset":
                    type = "BoolReset";
                    break;
                case "Toggle":
                    type = "BoolToggle";
                    break;
                default:
                    type = "BoolSet";
                    break;
            }
            
            studioProperties["Type"] = type;

            // The variable being written is bound as Destination from index 0 of the token.
            this.SetConnectionNode(studioProperties, "Destination", token, 0);

            this.CreateBlock(token, studioProperties);
        }

        /// <summary>
        /// Begins the physicalLED operator statements.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="node">The node.</param>
        private void CreatePhysicalLEDOperatorToken(TokenNode token, ScriptNode node)
        {
            Dictionary<string, object> studioProperties = new Dictionary<string, object> { { "Type", "PhysicalLEDOperator" } };

            // All three levels are checked: the call node, its child at index 1, and a first child
            // inside that; if any is missing, only Type is set.
            if (node.Children.Count > 0 && node.Children[0].Children.Count > 1 && node.Children[0].Children[1].Children.Count > 0)
            {
                string operation = node.Children[0].Children[0].ToString();

                // Only the exact text PhysicalLED.Off gives Off; any other text, for example
                // PhysicalLED.On, gives On.
                studioProperties["EventType"] = operation == "PhysicalLED.Off" ? PhysicalLedOperations.Off : PhysicalLedOperations.On;
                // The conversion result is discarded, so whatever ledType holds after the call is
                // stored, even when the argument could not be converted.
                _ = PrimitiveValueConverter.TryConvert(node.Children[0].Children[1].Children[0], out PhysicalLedTypes ledType);
                studioProperties["PhysicalLED"] = ledType;
            }

            this.CreateBlock(token, studioProperties);
        }

        /// <summary>
        /// Begins the if/else statements.
        /// </summary>
        /// <param name="token">The token.</param>
        private void CreateIfElseToken(TokenNode token)
        {
            Dictionary<string, object> studioProperties = new Dictionary<string, object> { { "Type", "IfElse" } };

            if (token.Children.Count > 1)
            {
                // Child 1 is the condition; the UniqueId of its Token is stored rather than the
                // block itself.
                if (token.Children[1]?.Token != null)
                {
                    studioProperties.Add("Condition", token.Children[1]?.Token.UniqueId);
                }
            }

            // Child 2 holds the statements of the true branch and child 3 those of the else
            // branch; children without a Token are skipped.
            int statementsIndex = 2;
            List<ScriptBlock> statements1 = new List<ScriptBlock>();
            if (token.Children.Count > 2)
            {
                IEnumerable<TokenNode> validChildren = token.Children[statementsIndex].Children.Where(x => x.Token != null);
                foreach (TokenNode child in validChildren)
                {
                    statements1.Add(child.Token);
                }
            }

            // Empty lists are not stored, so a branch with no statements appears as an absent key
            // rather than an empty list.
            if (statements1.Any())
            {
                studioProperties.Add("Statements1", statements1);
            }

            // Moves to index 3, matching the Count > 3 guard below.
            statementsIndex++;
            List<ScriptBlock> statements2 = new List<ScriptBlock>();
            if (token.Children.Count > 3)
            {
                IEnumerable<TokenNode> validChildren = token.Children[statementsIndex].Children.Where(x => x.Token != null);
                foreach (TokenNode child in validChildren)
                {
                    statements2.Add(child.Token);
                }
            }

            if (statements2.Any())
            {
                studioProperties.Add("Statements2", statements2);
            }

            this.CreateBlock(token, studioProperties);
        }

        /// <summary>
        /// Begins the if statements.
        /// </summary>
        /// <param name="token">The token.</param>
        private void CreateIfToken(TokenNode token)
        {
            // Same layout as IfElse without the else branch: the condition is at child 1 and the
            // statements are at child 2.
            Dictionary<string, object> studioProperties = new Dictionary<string, object> { { "Type", "If" } };

            if (token.Children.Count > 1)
            {
                if (token.Children[1]?.Token != null)
                {
                    studioProperties.Add("Condition", token.Children[1]?.Token.UniqueId);
                }
            }

            List<ScriptBlock> statements = new List<ScriptBlock>();
            if (token.Children.Count > 2)
            {
                IEnumerable<TokenNode> validChildren = token.Children[2].Children.Where(x => x.Token != null);
                foreach (TokenNode child in validChildren)
                {
                    statements.Add(child.Token);
                }
            }

            if (statements.Any())
            {
                studioProperties.Add("Statements", statements);
            }

            this.CreateBlock(token, studioProperties);
        }

        /// <summary>
        /// Determines whether [is indirect variable] [the specified node].
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   <c>true</c> if [is indirect variable] [the specified node]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsIndirectVariable(ScriptNode node)
        {
            // A null node counts as not indirect.
            if (node == null)
            {
                return false;
            }

            // Finds every bracketed argument list anywhere in the node, then searches each list's
            // own subtree; a single identifier, element access, member access or binary operator
            // inside the brackets is enough, so a[i] or a[i + 1] gives true, while brackets
            // holding none of these give false.
            return node
                .DescendantsAndSelf(x => x.Children.OfType<ScriptNode>())
                .Where(y => y is IBracketedArgumentListNode)
                .SelectMany(x => x.DescendantsAndSelf(y => y.Children.OfType<ScriptNode>()))
                .Any(x => CheckVariableNodeType(x) || CheckExpressionNodeType(x));
        }

        /// <summary>
        /// True for the three node kinds treated as variable references here: identifiers, element
        /// access and simple member access.
        /// </summary>
        private static bool CheckVariableNodeType(ScriptNode node)
        {
            if (node is IIdentifierNameNode)
            {
                return true;
            }

            if (node is IElementAccessExpressionNode)
            {
                return true;
            }

            if (node is ISimpleMemberAccessExpressionNode)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any binary operator counts, whatever its operands.
        /// </summary>
        private static bool CheckExpressionNodeType(ScriptNode node)
        {
            if (node is IBinaryOperatorExpression)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is alarm variable expression] [the specified expression].
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>
        ///   <c>true</c> if [is alarm variable expression] [the specified expression]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsAlarmVariableExpression(string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return false;
            }

            // A prefix test that is ordinal and case-sensitive: Alarm1 or HiHiLimit give true,
            // hiLimit gives false, and any name beginning with Hi or Lo matches.
            return expression.StartsWith("HiHi", StringComparison.Ordinal) ||
                   expression.StartsWith("Hi", StringComparison.Ordinal) ||
                   expression.StartsWith("LoLo", StringComparison.Ordinal) ||
                   expression.StartsWith("Lo", StringComparison.Ordinal) ||
                   expression.StartsWith("Alarm", StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns the boolean value of a child node. This child value may return null
        /// without throwing an out-of-bounds exception. This returns false in those
        /// cases.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <param name="elementNumber">The element number.</param>
        /// <returns>A bool value.</returns>
        private static bool GetBoolPropertiesFromNode(ScriptNode arguments, int elementNumber)
        {
            // Children being null or an index past the end yields null and the conversion fails,
            // giving false.
            _ = PrimitiveValueConverter.TryConvert(arguments.Children?.OfType<ScriptNode>().ElementAtOrDefault(elementNumber), out bool propertyResult);

            // Element numbers count only ScriptNode children because of the OfType filter, so
            // other child objects do not shift the slot indexes used by
            // CreateLaunchApplicationOperatorToken.
            return propertyResult;
        }

        /// <summary>
        /// Returns the integer value of a child node. This child value may return null
        /// without throwing an out-of-bounds exception. This returns zero in those
        /// cases.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <param name="elementNumber">The element number.</param>
        /// <returns>An integer value.</returns>
        private int GetIntPropertiesFromNode(ScriptNode arguments, int elementNumber)
        {
            // Children being null or an index past the end gives zero.
            _ = PrimitiveValueConverter.TryConvert(arguments.Children?.OfType<ScriptNode>().ElementAtOrDefault(elementNumber), out int propertyResult);

            return propertyResult;
        }

        /// <summary>
        /// Returns the text value of a child node. This child value may return null
        /// without throwing an out-of-bounds exception. This returns an empty string in those
        /// cases.
        /// </summary>
        /// <param name="arguments">The arguments.</param>
        /// <param name="elementNumber">The element number.</param>
        /// <returns>A string value.</returns>
        private static string GetStringPropertiesFromNode(ScriptNode arguments, int elementNumber)
        {
            // A null Children or an out-of-range index gives an empty string.
            return arguments.Children?.OfType<ScriptNode>().ElementAtOrDefault(elementNumber)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Returns the parser string.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The parser string.</returns>
        private static string ReturnFromParserString(string source)
        {
            // Null or empty input gives an empty string, never null.
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            // Only text wrapped as a verbatim literal is unquoted: @"C:\Temp\a.exe" becomes
            // C:\Temp\a.exe, and @"say ""hi""" becomes say "hi", because doubled quotes collapse
            // to one.
            if (source.StartsWith("@\"", StringComparison.Ordinal) && source.EndsWith("\"", StringComparison.Ordinal))
            {
                return source.RemoveIfStartsWith("@\"", StringComparison.OrdinalIgnoreCase).RemoveIfEndsWith("\"", StringComparison.OrdinalIgnoreCase).Replace("\"\"", "\"");
            }

            // Anything else, including plain quoted text such as "abc", is returned unchanged.
            return source;
        }

        #region Enum Definitions
        /// <summary>
        /// Values follow declaration order from Equal at 0 to Blank at 6, so reordering members
        /// changes the numbers.
        /// </summary>
        internal enum ComparisonType
        {
            Equal,
            NotEqual,
            LessThan,
            LessThanEqual,
            GreaterThan,
            GreaterThanEqual,
            Blank,
        }

        internal enum LogicalConditionType
        {
            And,
            Or,
        }

        internal enum NotType
        {
            LogicalNot,
            BitwiseNot,
        }
        internal enum ExportOperationLogOperationType
        {
            New,
            Append,
        }

        internal enum DriverTalvizaOperations
        {
            Backup,
            Restore,
        }

        /// <summary>
        /// The explicit values make the numbers differ from the declaration order: Login 0, Logout
        /// 1, PopupSystemLoginDialog 2, Export 3, Import 4, PopupAddUserDialog 5,
        /// PopupDeleteUserDialog 6.
        /// </summary>
        internal enum SecurityOperationType
        {
            Login,
            Logout,
            PopupSystemLoginDialog,
            PopupAddUserDialog = 5,
            PopupDeleteUserDialog,
            Export = 3,
            Import = 4,
        }
        
        /// <summary>
        /// Acknowledge is pinned to 0 and the rest count up to ResetCounter at 5.
        /// </summary>
        internal enum AlarmConditionTypes
        {
            Acknowledge = 0,
            Delete,
            SetHideFlag,
            ResetHideFlag,
            DeleteHiddenLog,
            ResetCounter,
        }

        internal enum BeepOperationType
        {
            On,
            Off,
            OneShot,
        }

        internal enum TrendGraphOperations
        {
            ModeChange,
            NewDataPoint,
            PastDataPoint,
            NewTime,
            PastTime,
            SetDataPointSize,
            SetMaxDataPoints,
            SetRefreshFrequency,
            SetSampleFrequency
        }
        
        internal enum BlockTrendOperations
        {
            /// <summary>
            /// ClearDraw is 0, Clear 1 and Draw 2.
            /// </summary>
            ClearDraw = 0,
            Clear,
            Draw,
        }

        internal enum WebBrowserOperationType
        {
            Forward,
            Back,
            Refresh,
            Home,
        }

        internal enum NumericDataFormats
        {
            Decimal,
            Hex,
            Float,
        }
        
        /// <summary>
        /// Day is 0, Hour 1, Minutes 2 and Second 3.
        /// </summary>
        internal enum FrequencyUnits
        {
            Day, Hour, Minutes, Second,
        }

        internal enum RuntimeOperationType
        {
            Shutdown, Reboot,
        }
        
        internal enum Storages
        {
            SDCard,
            USBStorage,
            LocalStorage,
        }

        internal enum SlideFrameOperations
        {
            Next,
            Previous,
        }

        internal enum PictureDisplayOperations
        {
            Next,
            Previous,
        }

        /// <summary>
        /// POWER is 0, so it is also the default value of this enum.
        /// </summary>
        internal enum PhysicalLedTypes
        {
            POWER,
            SERVO,
            ERROR,
        }

        /// <summary>
        /// On is 0 and Off is 1; CreatePhysicalLEDOperatorToken stores one of these as EventType.
        /// </summary>
        internal enum PhysicalLedOperations
        {
            On,
            Off,
        }

        /// <summary>
        /// Maps numeric speed codes 0 to 4 to names; a lookup with any other key finds no entry.
        /// </summary>
        private static readonly IDictionary<long, string> BlinkSpeeds = new Dictionary<long, string>
        {
            { 0, "High" },
            { 1, "HighMedium" },
            { 2, "Medium" },
            { 3, "MediumLow" },
            { 4, "Low" },
        };

        /// <summary>
        /// Code 0 gives Active and code 1 gives PASV.
        /// </summary>
        private static readonly IDictionary<long, string> SelfDownloadModes = new Dictionary<long, string>
        {
            { 0, "Active" },
            { 1, "PASV" },
        };

        /// <summary>
        /// Built from the CastType constants in a fixed order from SINT to DINT, so each name is
        /// written only once.
        /// </summary>
        private static readonly IList<string> CastTypes = new List<string>() { CastType.SINT, CastType.USINT, CastType.Byte, CastType.INT, CastType.UnsignedInt, CastType.WORD, CastType.DINT };

        private static class CastType
        {
            public const string SINT = "SINT";
            public const string USINT = "USINT";
            public const string Byte = "BYTE";
            public const string INT = "INT";
            public const string UnsignedInt = "UINT";
            public const string WORD = "WORD";
            public const string DINT = "DINT";
        }
        #endregion  

        /// <summary>
        /// Every token created through this helper is tagged with the handler's current
        /// SectionIndex.
        /// </summary>
        private TokenNode CreateNewTokenNode(TokenTypes type, TokenNode parent)
        {
            return new TokenNode(type, parent, this.SectionIndex);
        }
    }
}
