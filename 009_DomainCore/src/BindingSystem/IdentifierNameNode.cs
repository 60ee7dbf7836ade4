/*
 * Wraps one parsed or loaded identifier token in a script node and hands its text, save dictionary
 * and object type to a private identifier object chosen at construction. When a node is parsed
 * from syntax, only a fixed dummy marker or four named constants get special identifiers, and
 * every other name becomes a SimpleIdentifier. The typed identifiers (variables, screen objects,
 * alarms, recipes and so on) are created only from a saved dictionary, keyed by its ObjectType
 * string. Each identifier writes the same ObjectType string back in ConcatDictionary, so a save
 * followed by a load rebuilds the same identifier kind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Domain.Core.Common;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// SyntaxNode Identifier
    /// </summary>
    internal class IdentifierNameNode : TerminalNode, IIdentifierNameNode
    {
        /// <summary>
        /// Set once by a constructor; all string forms and the save dictionary are delegated to it.
        /// </summary>
        private readonly AbstractIdentifier identifier;
        /// <summary>
        /// Backing value for IdentifierType, used only when the identifier is not one of the typed
        /// kinds.
        /// </summary>
        private ObjectTypeHelper.ObjectType identifierType;

        #region .ctor

        /// <summary>
        /// Parsing path: the identifier is chosen from the syntax node's text alone.
        /// </summary>
        public IdentifierNameNode(SyntaxNode node, IExpressionParser parser, string nameSpace)
            : base(node, parser)
        {
            // The flag is true when the parser asks to skip resolution or when the node is in the
            // "@Property" namespace.
            bool skipIdentifierResolve = parser.SkipIdentifierResolve;
            if (!skipIdentifierResolve)
            {
                skipIdentifierResolve = nameSpace == "@Property";
            }

            // The flag and namespace are passed on to Create together with the node's text.
            identifier = Create(this, node, skipIdentifierResolve, nameSpace);
        }

        /// <summary>
        /// Loading path: the identifier kind comes from data["ObjectType"], written earlier by
        /// GetSaveDictionaryInternal.
        /// </summary>
        public IdentifierNameNode(IDictionary<string, object> data, IExpressionParser parser)
            : base(data, parser)

        {
            identifier = Create(this, data);
        }

        #endregion

        /// <summary>
        /// Marker expression text, matched exactly (ordinal), that yields a DummyIdentifiner whose
        /// ToString returns this same text.
        /// </summary>
        public static string DummyString
        {
            get { return "_D_u_m_m_y_"; }
        }

        /// <summary>
        /// Only a ScreenObjectIdentifier, which comes only from loaded data, gets a prefix; its
        /// IsScreen flag picks the screen key or the graphic object key.
        /// </summary>
        public string GetPrefixForGraphicObjectBinding()
        {
            var screenObjectIdentifier = identifier as ScreenObjectIdentifier;
            if (screenObjectIdentifier != null)
            {
                return screenObjectIdentifier.IsScreen
                    ? BindingConstants.ScreenKey
                    : BindingConstants.GraphicObjectKey;
            }

            return string.Empty;
        }

        /// <summary>
        /// True for alarm, alarm group, data logging and operation log identifiers; false for all
        /// others and when no identifier is set.
        /// </summary>
        public bool HideObjectName
        {
            get { return this.identifier?.HideObjectName ?? false; }
        }

        /// <summary>
        /// The type is read from the identifier's runtime class first, so the setter has an effect
        /// only for simple and dummy identifiers, which the switch does not list.
        /// </summary>
        public ObjectTypeHelper.ObjectType IdentifierType
        {
            get
            {
                if (this.identifier == null)
                {
                    return ObjectTypeHelper.ObjectType.Unknown;
                }

                switch (this.identifier)
                {
                    case NamedConstantIdentifier _:
                        return ObjectTypeHelper.ObjectType.NamedConstant;
                    case VariableIdentifier _:
                        return ObjectTypeHelper.ObjectType.Variable;
                    case ScreenObjectIdentifier _:
                        return ObjectTypeHelper.ObjectType.Object;
                    case LanguageTableIdentifier _:
                        return ObjectTypeHelper.ObjectType.LanguageTable;
                    case TargetConfigurationsIdentifier _:
                        return ObjectTypeHelper.ObjectType.TargetConfigurations;
                    case AlarmGroupIdentifier _:
                        return ObjectTypeHelper.ObjectType.AlarmGroup;
                    case AlarmIdentifier _:
                        return ObjectTypeHelper.ObjectType.Alarm;
                    case DataLoggingIdentifier _:
                        return ObjectTypeHelper.ObjectType.DataLogging;
                    case RecipeIdentifier _:
                        return ObjectTypeHelper.ObjectType.Recipe;
                    case RecipeControlIdentifier _:
                        return ObjectTypeHelper.ObjectType.RecipeControl;
                    case OperationLogIdentifier _:
                        return ObjectTypeHelper.ObjectType.OperationLog;
                }

                // Reached only for SimpleIdentifier and DummyIdentifiner, which fall back to
                // whatever was last assigned through the setter.
                return this.identifierType != ObjectTypeHelper.ObjectType.Unknown
                    ? this.identifierType
                    : ObjectTypeHelper.ObjectType.Unknown;
            }

            set { this.identifierType = value; }
        }


        public static ObjectTypeHelper.ObjectType GetTypeFromNamespace(string nameSpace)
        {
            switch (nameSpace)
            {
                case "@Alarm":
                    return ObjectTypeHelper.ObjectType.Alarm;
                case "@AlarmGroup":
                    return ObjectTypeHelper.ObjectType.AlarmGroup;
                case "@Variable":
                    return ObjectTypeHelper.ObjectType.Variable;
                case "@ScreenObject":
                    return ObjectTypeHelper.ObjectType.Object;
                case "@DataLogging":
                    return ObjectTypeHelper.ObjectType.DataLogging;
                case "@OperationLog":
                    return ObjectTypeHelper.ObjectType.OperationLog;
                case "@Recipe":
                    return ObjectTypeHelper.ObjectType.Recipe;
                case "@RecipeControl":
                    return ObjectTypeHelper.ObjectType.RecipeControl;
                case "@Target":
                    return ObjectTypeHelper.ObjectType.TargetConfigurations;
            }

            return ObjectTypeHelper.ObjectType.Unknown;
        }
        /// <summary>
        /// Delegates to the identifier; screen objects append ".Properties", and the other kinds
        /// return their ToString.
        /// </summary>
        public override string ToExpressionString()
        {
            return this.identifier.ToExpressionString();
        }
        /// <summary>
        /// Empty for every kind except variables, which produce an operand table string.
        /// </summary>
        public override string ToIndirectString()
        {
            return this.identifier.ToIndirectString();
        }
        public override string ToNormalizedString()
        {
            return this.identifier.ToNormalizedString();
        }


        public override string ToString()
        {
            return this.IsLegacyCompoundNode ? ToStringWithNameSpace(this.identifier.ToString()) : this.identifier.ToString();
        }

        /// <summary>
        /// Identifier text without the legacy namespace prefix, even on legacy compound nodes.
        /// </summary>
        public string ToIdentifierString()
        {
            return this.identifier.ToString();
        }

        /// <summary>
        /// Uses IdentifierType, so a simple identifier whose type was set through the setter is
        /// also prefixed; Unknown, LanguageTable and NamedConstant return the text as is.
        /// </summary>
        private string ToStringWithNameSpace(string expressionString)
        {
            switch (IdentifierType)
            {
                case ObjectTypeHelper.ObjectType.Variable:
                    return CombineNameSpaceIfNotExist("@Variable", expressionString);
                case ObjectTypeHelper.ObjectType.Object:
                    return CombineNameSpaceIfNotExist("@ScreenObject", expressionString);
                case ObjectTypeHelper.ObjectType.Recipe:
                    return CombineNameSpaceIfNotExist("@Recipe", expressionString);
                case ObjectTypeHelper.ObjectType.RecipeControl:
                    return CombineNameSpaceIfNotExist("@RecipeControl", expressionString);
                case ObjectTypeHelper.ObjectType.Alarm:
                    return CombineNameSpaceIfNotExist("@Alarm", expressionString);
                case ObjectTypeHelper.ObjectType.AlarmGroup:
                    return CombineNameSpaceIfNotExist("@AlarmGroup", expressionString);
                case ObjectTypeHelper.ObjectType.DataLogging:
                    return CombineNameSpaceIfNotExist("@DataLogging", expressionString);
                case ObjectTypeHelper.ObjectType.TargetConfigurations:
                    return CombineNameSpaceIfNotExist("@Target", expressionString);
                case ObjectTypeHelper.ObjectType.OperationLog:
                    return CombineNameSpaceIfNotExist("@OperationLog", expressionString);
                default:
                    return expressionString;
            }
        }

        /// <summary>
        /// Returns text unchanged when either argument is null or empty, so an empty name never
        /// gets a bare prefix.
        /// </summary>
        private static string CombineNameSpaceIfNotExist(string namespaceName, string text)
        {
            if (string.IsNullOrEmpty(namespaceName) || string.IsNullOrEmpty(text))
            {
                return text;
            }

            // This is an ordinal prefix match only: for the Alarm type, text that already begins
            // with "@AlarmGroup" also counts as prefixed, and "@RecipeControl" counts for
            // "@Recipe".
            return text.StartsWith(namespaceName, StringComparison.Ordinal)
                ? text
                : PropertyObjectExtensions.CombineNames(namespaceName, text);
        }

        /// <summary>
        /// The identifier overwrites its ObjectType, Expression and kind-specific keys in the given
        /// dictionary and returns that same instance.
        /// </summary>
        protected override IDictionary<string, object> GetSaveDictionaryInternal(IDictionary<string, object> data)
        {
            return this.identifier.ConcatDictionary(data);
        }

        /// <summary>
        /// Reduces the syntax node to its source text, so the choice depends only on that text.
        /// </summary>
        private static AbstractIdentifier Create(
            ScriptNode node, SyntaxNode syntaxNode, bool skipIdentifierResolve = false, string nameSpace = "")
        {
            return Create(node, syntaxNode.ToString(), skipIdentifierResolve, nameSpace);
        }

        /// <summary>
        /// The key is read with the indexer, so a dictionary without ObjectType is not defaulted
        /// here; a non-string value becomes null and falls to the default branch.
        /// </summary>
        private static AbstractIdentifier Create(ScriptNode node, IDictionary<string, object> data)
        {
            switch (data["ObjectType"] as string)
            {
                // Unknown names fall through to SimpleIdentifier, including "Property", which
                // SimpleIdentifier itself writes on save, so simple identifiers survive a save and
                // load.
                default:
                    return new SimpleIdentifier(node);
                case "Object":
                    return new ScreenObjectIdentifier(node, data);
                case "Variable":
                    return new VariableIdentifier(node, data);
                case "LanguageTable":
                    return new LanguageTableIdentifier(node);
                case "Target":
                    return new TargetConfigurationsIdentifier(node);
                case "AlarmGroup":
                    return new AlarmGroupIdentifier(node, data);
                case "Recipe":
                    return new RecipeIdentifier(node);
                case "RecipeControl":
                    return new RecipeControlIdentifier(node);
                case "NamedConstant":
                    return new NamedConstantIdentifier(node, data);
                case "Alarm":
                    return new AlarmIdentifier(node);
                case "DataLogging":
                    return new DataLoggingIdentifier(node, data);
                case "OperationLog":
                    return new OperationLogIdentifier(node);
                case "Dummy":
                    return new DummyIdentifiner(node);
            }
        }

        private static AbstractIdentifier Create(ScriptNode node)
        {
            return new SimpleIdentifier(node);
        }

        /// <summary>
        /// Only three outcomes are possible here: dummy, named constant or simple.
        /// </summary>
        private static AbstractIdentifier Create(
            ScriptNode node, string expression, bool skipIdentifierResolve, string nameSpace)
        {
            // Matching is exact and case-sensitive, so only the literal DummyString text
            // qualifies.
            if (string.Equals(expression, DummyString, StringComparison.Ordinal))
            {
                return new DummyIdentifiner(node);
            }

            // These four exact names become named constants; any other text, however close, stays
            // a SimpleIdentifier.
            if (string.CompareOrdinal(expression, "_Math_PI") == 0
                || string.CompareOrdinal(expression, "_Math_Napier") == 0
                || string.CompareOrdinal(expression, "___FromData___") == 0
                || string.CompareOrdinal(expression, "_Math_Random") == 0)
            {
                return new NamedConstantIdentifier(node);
            }

            return new SimpleIdentifier(node);
        }

        #region Identifier Node Implementations

        /// <summary>
        /// Placeholder identifier whose text is always DummyString, saved under ObjectType "Dummy".
        /// </summary>
        private class DummyIdentifiner : AbstractIdentifier
        {
            public DummyIdentifiner(ScriptNode node)
                : base(node)
            {
            }

            /// <summary>
            /// Expression is taken from the node rather than from ToString, so the saved value is
            /// the node's own text.
            /// </summary>
            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "Dummy";
                data["Expression"] = Node.Expression;

                return data;
            }

            public override string ToString()
            {
                return DummyString;
            }
        }

        /// <summary>
        /// Holds the name of one of the fixed constants recognized by Create.
        /// </summary>
        private class NamedConstantIdentifier : AbstractIdentifier
        {
            private readonly string name;

            public NamedConstantIdentifier(ScriptNode node)
                : base(node)
            {
                this.name = node.Expression;
            }

            /// <summary>
            /// Without an Expression key the name stays null, and ToString then returns an empty
            /// string.
            /// </summary>
            public NamedConstantIdentifier(ScriptNode node, IDictionary<string, object> data)
                : base(node)
            {
                object value;
                if (data.TryGetValue("Expression", out value))
                {
                    this.name = value.ToString();
                }
            }

            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "NamedConstant";
                data["Expression"] = this.ToExpressionString();
                return data;
            }

            public override string ToString()
            {
                return this.name ?? String.Empty;
            }
        }

        /// <summary>
        /// Base for all identifier kinds: each must write its own save keys, and by default the
        /// expression and normalized forms equal ToString while the indirect form is empty.
        /// </summary>
        private abstract class AbstractIdentifier
        {
            protected AbstractIdentifier(ScriptNode node)
            {
                Node = node;
            }

            /// <summary>
            /// The owning script node, read by most subclasses for its Expression text.
            /// </summary>
            protected ScriptNode Node { get; private set; }

            public abstract IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data);

            public virtual bool HideObjectName
            {
                get { return false; }
            }

            public virtual void ReconstructById()
            {
            }

            public virtual string ToExpressionString()
            {
                return this.ToString();
            }

            public virtual string ToIndirectString()
            {
                return String.Empty;
            }

            public virtual string ToNormalizedString()
            {
                return this.ToString();
            }
        }

        /// <summary>
        /// Default kind for any parsed name that is neither the dummy marker nor a named constant.
        /// </summary>
        private class SimpleIdentifier : AbstractIdentifier
        {
            public SimpleIdentifier(ScriptNode node)
                : base(node)
            {
            }

            /// <summary>
            /// Saving runs the text through Create again; if it is still simple it is stored as
            /// ObjectType "Property", otherwise the dummy or named-constant result writes its own
            /// keys.
            /// </summary>
            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                bool skipIdentifierResolve = IsSimpleProperty(Node);
                // The skip flag is computed from the node's position in its parent, then passed
                // along with an empty namespace.
                var converted = IdentifierNameNode.Create(Node, Node.Expression, skipIdentifierResolve, string.Empty);
                if (converted is SimpleIdentifier)
                {
                    data["ObjectType"] = "Property";
                    data["Expression"] = Node.Expression;
                    return data;
                }

                // Reached when the text is DummyString or one of the named constants, so the saved
                // ObjectType becomes "Dummy" or "NamedConstant".
                return converted.ConcatDictionary(data);
            }

            public override string ToString()
            {
                return this.Node.Expression.ReplaceAtTheRate();
            }

            /// <summary>
            /// True when the node's parent is an invocation and the parent's first child, with
            /// spaces removed, has the same text as this node; in foo(1) the node foo matches.
            /// </summary>
            private static bool InvocationCheck(ScriptNode d)
            {
                if (d?.Parent is InvocationExpressionNode i
                    && i.Children?.FirstOrDefault()?.ToString()?.Replace(" ", string.Empty) == d?.ToString())
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// A node counts as a simple property when it is the member of a member access or the
            /// callee of a call.
            /// </summary>
            private static bool IsSimpleProperty(ScriptNode d)
            {
                if (MemberAccessCheck(d))
                {
                    return true;
                }

                if (InvocationCheck(d))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Needs a member access parent with at least two children; for a.b, the node b is
            /// always a match.
            /// </summary>
            private static bool MemberAccessCheck(ScriptNode d)
            {
                if (d?.Parent is SimpleMemberAccessExpressionNode m
                    && m.Children.Count > 1)
                {
                    if (m.Children[1]?.ToString() == d?.ToString())
                    {
                        return true;
                    }

                    // For a.b the receiver a matches only when a.b is itself the callee of a call,
                    // as in a.b(1).
                    if (m.Children[0]?.ToString() == d?.ToString())
                    {
                        return InvocationCheck(d.Parent.As<ScriptNode>());
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Screen or graphic object reference, created only from loaded data; its IsScreen flag
        /// drives the binding prefix.
        /// </summary>
        private class ScreenObjectIdentifier : AbstractIdentifier
        {
            public ScreenObjectIdentifier(ScriptNode node, IDictionary<string, object> data)
                : base(node)
            {
                object value;
                // Without an IsScreen key the property keeps its default of false, so the object
                // is treated as a graphic object.
                if (!data.TryGetValue("IsScreen", out value))
                {
                    return;
                }

                bool isScreen;
                PrimitiveValueConverter.TryConvert(value, out isScreen);
                this.IsScreen = isScreen;
            }

            public bool IsScreen { get; set; }

            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "Object";
                data["Expression"] = ToString();
                data["IsScreen"] = this.IsScreen;
                return data;
            }

            /// <summary>
            /// Appends ".Properties" to the object name, so an object named Button1 gives
            /// "Button1.Properties".
            /// </summary>
            public override string ToExpressionString()
            {
                return this?.ToString() + ".Properties";
            }

            public override string ToString()
            {
                return this.Node.Expression;
            }
        }

        /// <summary>
        /// Stores the variable's numeric id under "Expression" and its display name under
        /// "VariableName".
        /// </summary>
        private class VariableIdentifier : AbstractIdentifier
        {
            private readonly int variableId;
            private readonly string variableName;

            public VariableIdentifier(ScriptNode node, IDictionary<string, object> data)
                : base(node)
            {
                object value;
                if (data.TryGetValue("VariableName", out value))
                {
                    this.variableName = value?.ToString();
                }

                // The id is parsed from the value's text with the invariant culture, so a saved 42
                // reads back as 42; a missing key leaves the id at 0, and non-numeric text makes
                // int.Parse throw.
                if (data.TryGetValue("Expression", out value))
                {
                    var id = int.Parse(value.ToString(), CultureInfo.InvariantCulture);
                    this.variableId = id;
                }
            }

            /// <summary>
            /// The id, not the name, is written to "Expression", which is what the constructor
            /// parses back.
            /// </summary>
            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "Variable";
                data["Expression"] = this.variableId;
                data["VariableName"] = this.variableName;
                return data;
            }

            /// <summary>
            /// With the name Speed this returns { type = "operand", value = "Speed", }.
            /// </summary>
            public override string ToIndirectString()
            {
                return "{ type = \"operand\", value = \"" + this.ToString() + "\", }";
            }

            /// <summary>
            /// Variables have no normalized form and always return an empty string.
            /// </summary>
            public override string ToNormalizedString()
            {
                return string.Empty;
            }

            public override string ToString()
            {
                // Returns the saved name, which is null when the VariableName key was missing or
                // held null.
                return this.variableName;
            }
        }

        private class LanguageTableIdentifier : AbstractIdentifier
        {
            public LanguageTableIdentifier(ScriptNode node)
                : base(node)
            {
            }

            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "LanguageTable";
                data["Expression"] = Node.Expression;
                return data;
            }

            public override string ToString()
            {
                return Node.Expression;
            }
        }

        private class TargetConfigurationsIdentifier : AbstractIdentifier
        {
            public TargetConfigurationsIdentifier(ScriptNode node)
                : base(node)
            {
            }

            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "Target";
                data["Expression"] = Node.Expression;
                return data;
            }

            public override string ToString()
            {
                return Node.Expression;
            }
        }

        /// <summary>
        /// Alarm group reference saved by numeric id and name; its object name is hidden.
        /// </summary>
        private class AlarmGroupIdentifier : AbstractIdentifier
        {
            private readonly int alarmGroupId;
            private readonly string alarmGroupName;

            public override bool HideObjectName
            {
                get { return true; }
            }

            public AlarmGroupIdentifier(ScriptNode node, IDictionary<string, object> data)
                : base(node)
            {
                // The id stays -1 when no AlarmGroupID key is present; a non-numeric value makes
                // int.Parse throw.
                this.alarmGroupId = -1;
                object value;
                if (data.TryGetValue("AlarmGroupID", out value))
                {
                    this.alarmGroupId = int.Parse(value?.ToString(), CultureInfo.InvariantCulture);
                }

                this.alarmGroupName = string.Empty;
                if (data.TryGetValue("Expression", out value))
                {
                    this.alarmGroupName = value?.ToString();
                }

                this.alarmGroupName = string.Empty;
                if (data.TryGetValue("AlarmGroupName", out value))
                {
                    this.alarmGroupName = value?.ToString();
                }
            }

            /// <summary>
            /// The group name is written under both AlarmGroupName and Expression.
            /// </summary>
            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "AlarmGroup";
                data["AlarmGroupID"] = this.alarmGroupId;
                data["AlarmGroupName"] = this.alarmGroupName;
                data["Expression"] = this.alarmGroupName;
                return data;
            }

            public override string ToString()
            {
                return this.alarmGroupName;
            }
        }

        private class RecipeIdentifier : AbstractIdentifier
        {
            public RecipeIdentifier(ScriptNode node)
                : base(node)
            {
            }

            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "Recipe";
                data["Expression"] = Node.Expression;
                return data;
            }

            public override string ToString()
            {
                return Node?.Expression;
            }
        }

        private class RecipeControlIdentifier : AbstractIdentifier
        {
            public RecipeControlIdentifier(ScriptNode node)
                : base(node)
            {
            }

            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "RecipeControl";
                data["Expression"] = Node.Expression;
                return data;
            }

            /// <summary>
            /// The exact text "RecipeControls" normalizes to "_Recipe.RecipeControls"; any other
            /// text falls back to the base, which returns ToString and therefore the node's
            /// expression.
            /// </summary>
            public override string ToNormalizedString()
            {
                return string.Equals(
                           Node.Expression, "RecipeControls", StringComparison.Ordinal)
                    ? "_Recipe.RecipeControls"
                    : base.ToNormalizedString();
            }

            public override string ToString()
            {
                return string.Equals(
                           Node.Expression, "RecipeControls", StringComparison.Ordinal)
                    ? "_Recipe.RecipeControls" // 예외 처리
                    : Node.Expression;
            }
        }

        private class AlarmIdentifier : AbstractIdentifier
        {
            public AlarmIdentifier(ScriptNode node)
                : base(node)
            {
            }

            public override bool HideObjectName
            {
                get { return true; }
            }

            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "Alarm";
                data["Expression"] = Node.Expression;
                return data;
            }

            public override string ToString()
            {
                return Node.Expression;
            }
        }

        /// <summary>
        /// Data logging reference whose display text is the logging group name, saved apart from
        /// the node's expression.
        /// </summary>
        private class DataLoggingIdentifier : AbstractIdentifier
        {
            private readonly string loggingGroupName;

            public override bool HideObjectName
            {
                get { return true; }
            }

            public DataLoggingIdentifier(ScriptNode node)
                : base(node)
            {
                this.loggingGroupName = node.Expression;
            }

            /// <summary>
            /// The group name is read only from LoggingGroupName and is empty when that key is
            /// missing.
            /// </summary>
            public DataLoggingIdentifier(ScriptNode node, IDictionary<string, object> data)
                : base(node)
            {
                this.loggingGroupName = string.Empty;
                object value;
                if (data.TryGetValue("LoggingGroupName", out value))
                {
                    this.loggingGroupName = value?.ToString();
                }
            }

            /// <summary>
            /// Both the group name and the node's own expression are saved, so the two can differ.
            /// </summary>
            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "DataLogging";
                data["LoggingGroupName"] = this.loggingGroupName;
                data["Expression"] = Node.Expression;
                return data;
            }

            /// <summary>
            /// Returns the group name, not the node's expression.
            /// </summary>
            public override string ToString()
            {
                return this.loggingGroupName;
            }
        }

        /// <summary>
        /// Operation log reference: its text is the node's expression and its object name is
        /// hidden.
        /// </summary>
        private class OperationLogIdentifier : AbstractIdentifier
        {
            public OperationLogIdentifier(ScriptNode node)
                : base(node)
            {
            }

            public override bool HideObjectName
            {
                get { return true; }
            }

            public override IDictionary<string, object> ConcatDictionary(IDictionary<string, object> data)
            {
                data["ObjectType"] = "OperationLog";
                data["Expression"] = Node.Expression;
                return data;
            }

            public override string ToString()
            {
                return Node.Expression;
            }
        }

        #endregion
    }
}
