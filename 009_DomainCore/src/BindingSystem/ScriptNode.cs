using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    ///     ScriptNode
    /// </summary>
    public abstract class ScriptNode : TreeNodeBase<ScriptNode>, IDictionarySerializer
    {
        /// <summary>
        ///     ScriptNode
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parser"></param>
        protected ScriptNode(SyntaxNode node, IExpressionParser parser)
            : this(parser)
        {
            // Checked before the span and kind are read, because those reads would fail on null.
            if (node == null) {
                throw new ArgumentNullException(nameof(node));
            }

            // A negative span start is clamped to 0, so StartSpan is never negative.
            StartSpan = node.SpanStart >= 0 ? node.SpanStart : 0;
            // EndSpan is clamped the same way. For a node covering 5..12, StartSpan is 5 and
            // EndSpan is 12.
            EndSpan = node.Span.End >= 0 ? node.Span.End : 0;
            // Type is the Roslyn SyntaxKind name, for example "IfStatement". The save dictionary
            // stores this name.
            Type = node.Kind().ToString();
        }

        /// <summary>
        ///     ScriptNode
        /// </summary>
        /// <param name="data"></param>
        /// <param name="parser"></param>
        protected ScriptNode(IDictionary<string, object> data, IExpressionParser parser)
            : this(parser)
        {
            if (data == null) {
                throw new ArgumentNullException(nameof(data));
            }

            // Data without a Type key leaves Type null instead of failing.
            if (!data.ContainsKey(nameof(Type))) {
                return;
            }

            // A Type entry that is present but not a string is rejected.
            if (!(data[nameof(Type)] is string newTypeValue)) {
                throw new ArgumentNullException(nameof(data));
            }

            Type = newTypeValue;
        }

        /// <summary>
        ///     ScriptNode
        /// </summary>
        /// <param name="parser"></param>
        protected ScriptNode(IExpressionParser parser)
        {
            // Every constructor chains here first, so Parser is never null on a built node.
            Parser = parser ?? throw new ArgumentNullException(nameof(parser));
        }

        /// <summary>
        ///     Expression
        /// </summary>
        public string Expression { get; protected set; }

        /// <summary>
        ///     IsStringConcatenateExpression
        /// </summary>
        public bool IsStringConcatenateExpression { get; set; }

        /// <summary>
        ///     Parser
        /// </summary>
        public IExpressionParser Parser { get; }

        /// <summary>
        /// The node Type.
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// StartSpan
        /// </summary>
        public int StartSpan { get; }

        /// <summary>
        /// EndSpan
        /// </summary>
        public int EndSpan { get; }

        /// <summary>
        /// IsLegacyCompoundNode
        /// </summary>
        public bool IsLegacyCompoundNode { get; set; }

        #region IExpressionToken Implementations

        /// <summary>
        /// Get an IDictionary representation of the 'Condition' done in parts of the overall expression..
        /// </summary>
        /// <returns></returns>
        public virtual IDictionary<string, object> GetArrayIndirectSourceDictionary()
        {
            // An empty dictionary by default; nodes with indirect content override this.
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// New Save Dictionary
        /// </summary>
        /// <returns>save dictionary</returns>
        public IDictionary<string, object> GetSaveDictionary()
        {
            var saveDictionary = new Dictionary<string, object>();
            // Type is written before the subclass fills the rest, so every saved node carries its
            // kind.
            saveDictionary[nameof(Type)] = Type;
            return GetSaveDictionaryInternal(saveDictionary);
        }

        /// <summary>
        /// Get an expression in it's simplest recognized form ready to be converted to IDictionary&lt;string, object&gt;
        /// </summary>
        /// <returns></returns>
        public virtual IDictionary<string, object> GetSingleLevelExpressionDictionary()
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// GetSourceDictionary
        /// </summary>
        /// <returns></returns>
        public virtual IDictionary<string, object> GetSourceDictionary()
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        ///     ToArrayString
        /// </summary>
        /// <returns></returns>
        public virtual string ToArrayString()
        {
            // Array output reuses the Lua form with no indentation.
            return ToLuaString(0);
        }

        /// <summary>
        /// ToExpressionString
        /// </summary>
        /// <returns></returns>
        public virtual string ToExpressionString()
        {
            // By default the expression text is the same as ToString.
            return ToString();
        }

        /// <summary>
        /// ToIndirectString
        /// </summary>
        /// <returns></returns>
        public virtual string ToIndirectString()
        {
            return string.Empty;
        }

        /// <summary>
        /// ToLuaString
        /// </summary>
        /// <param name="tabCount"></param>
        /// <returns></returns>
        public virtual string ToLuaString(int tabCount)
        {
            // An empty string by default, so a node kind without Lua support adds nothing to the
            // output.
            return string.Empty;
        }

        /// <summary>
        /// ToNormalizedString
        /// </summary>
        /// <returns></returns>
        public virtual string ToNormalizedString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Save the persisted data into a dictionary.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected abstract IDictionary<string, object> GetSaveDictionaryInternal(IDictionary<string, object> data);

        /// <summary>
        /// Tabs
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        protected static string Tabs(int count)
        {
            // Builds count tab characters, for example Tabs(2) gives "\t\t". A count of zero gives
            // an empty string.
            return new string(Enumerable.Repeat("\t", count).SelectMany(s => s).ToArray());
        }

        #endregion
    }
}
