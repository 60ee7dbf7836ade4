/*
 * Turns expression text, Roslyn syntax nodes or key/value dictionaries into ScriptNode trees, and
 * inspects those trees. Text goes through SyntaxParser; the first expression statement found is
 * taken, and its expression is handed to ScriptNodeFactory. When nothing usable is parsed, an
 * empty default node stands in. Normalize builds a fresh tree by reparsing a tree's normalized
 * string, and GetUsedArrays searches that copy. HasParseError counts any empty expression node as
 * a failure. Both factory methods return the nested single-line parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Bellero.Shared.Helpers;
using Domain.Core.Common;
using Domain.Core.Intellisense;
using Domain.Core.Intellisense.Internals;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
    [CoverageExclude]
    public abstract class ExpressionParser : IExpressionParser
    {
        /// <summary>
        /// Fixed at construction by the nested parser, and false unless CreateSingleLineParser is
        /// asked otherwise.
        /// </summary>
        public bool SkipIdentifierResolve { get; protected set; }

        /// <summary>
        /// Same result as CreateSingleLineParser with its default argument.
        /// </summary>
        public static IExpressionParser CreateParser()
        {
            return new SingleLineExpressionParser();
        }

        public static IExpressionParser CreateSingleLineParser(bool skipIdentifierResolve = false)
        {
            return new SingleLineExpressionParser(skipIdentifierResolve);
        }

        public virtual async Task<IEnumerable<ScriptNode>> GetUsedArrays(ScriptNode root)
        {
            if (root == null)
            {
                return Enumerable.Empty<ScriptNode>();
            }

            // The search runs on a reparsed copy, so the returned nodes belong to that copy and
            // not to the caller's tree.
            var cloned = await Normalize(root).ConfigureAwait(false);
            return cloned
                .Flatten()
                .OfType<ElementAccessExpressionNode>()
                .Where(x =>
                {
                    // Collect not directly accessed arrays
                    if (IndexIfDirectAccess(x) != -1)
                    {
                        // An access indexed by exactly one integer literal, such as a[2], reads a
                        // single element and is left out.
                        return false;
                    }

                    // Reference to the all array values only
                    return x.Children[0] is IdentifierNameNode { IdentifierType: ObjectTypeHelper.ObjectType.Variable }; ;
                })
                .ToArray();
        }

        public abstract Task<ScriptNode> ParseAsync(string script, SyntaxParseOptions syntaxParseOptions = default);

        public abstract Task<(ScriptNode RootNode, SyntaxParseResult SyntaxParseResult)> ParseWithResultAsync(string script, SyntaxParseOptions syntaxParseOptions = default);

        public abstract ScriptNode Parse(string script, out SyntaxParseResult syntaxParseResult);

        /// <summary>
        /// A null tree also counts as a parse error.
        /// </summary>
        public bool HasParseError(ScriptNode root)
        {
            if (root == null)
            {
                return true;
            }

            return root
                .Flatten()
                .Any(x => x is EmptyExpressionNode);
        }

        public virtual async Task<ScriptNode> Normalize(ScriptNode rootNode)
        {
            if (rootNode == null)
            {
                // The default node is an EmptyExpressionNode, so HasParseError reports it as an
                // error.
                return CreateDefaultNode();
            }

            // The tree is rebuilt by round-tripping through its normalized text rather than copied
            // node by node.
            ScriptNode cloned = await ParseAsync(rootNode.ToNormalizedString()).ConfigureAwait(false);
            return cloned;
        }

        public ScriptNode Parse(Microsoft.CodeAnalysis.SyntaxNode node)
        {
            // The factory picks the ScriptNode type from the Roslyn syntax kind.
            return ScriptNodeFactory.Create(node.Kind(), node, this);
        }

        public ScriptNode Parse(IDictionary<string, object> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (!data.TryGetValue(nameof(ScriptNode.Type), out object typeValue))
            {
                // With no Type entry, null is returned rather than a default node.
                return null;
            }

            if (!(typeValue is string str) || !str.TryParseToEnum(out SyntaxKind type))
            {
                // A missing, non-string or unknown type name falls back to SyntaxKind.None, and
                // the factory decides what that builds.
                type = SyntaxKind.None;
            }

            return ScriptNodeFactory.Create(type, this, data);
        }

        protected ScriptNode CreateDefaultNode() => EmptyExpressionNode.CreateDefault(this);

        /// <summary>
        /// Returns the literal index for an access like x[3], and -1 for every other shape.
        /// </summary>
        private static int IndexIfDirectAccess(ScriptNode root)
        {
            if (!(root is ElementAccessExpressionNode))
            {
                return -1;
            }

            // The second child holds the bracketed arguments, so an element access is expected to
            // have at least two children.
            TreeNodeBase<ScriptNode> elementAccessExpression = root.Children.Skip(1).First();
            if (!elementAccessExpression.Children.Any())
            {
                return -1;
            }

            if (elementAccessExpression.Children[0] is not ArgumentNode nodes)
            {
                return -1;
            }

            // The first argument must contain exactly one numeric literal child; any other count
            // gives -1.
            if (nodes.Children.OfType<NumericLiteralExpressionNode>().ToArray() is not [
            {
            } node])
            {
                return -1;
            }

            // A literal that does not convert to int, such as 1.5, also gives -1.
            if (!PrimitiveValueConverter.TryConvert(node, out int index))
            {
                return -1;
            }

            return index;
        }

        private sealed class SingleLineExpressionParser : ExpressionParser
        {
            public SingleLineExpressionParser()
                : this(skipIdentifierResolve: false)
            {
            }

            public SingleLineExpressionParser(bool skipIdentifierResolve)
            {
                this.SkipIdentifierResolve = skipIdentifierResolve;
            }

            public override async Task<IEnumerable<ScriptNode>> GetUsedArrays(ScriptNode root)
            {
                var arrays = await base.GetUsedArrays(root).ConfigureAwait(continueOnCapturedContext: false);
                // Reports the parent of each matching access instead of the access itself; for
                // a[i].Length that is the member access node.
                return arrays.Select(x => x.Parent.As<ScriptNode>()).ToArray();
            }

            public override async Task<ScriptNode> ParseAsync(string script, SyntaxParseOptions syntaxParseOptions = default)
            {
                (ScriptNode RootNode, SyntaxParseResult SyntaxParseResult) result = await ParseWithResultAsync(script, syntaxParseOptions).ConfigureAwait(false);
                return result.RootNode;
            }

            public override async Task<(ScriptNode RootNode, SyntaxParseResult SyntaxParseResult)> ParseWithResultAsync(string script, SyntaxParseOptions syntaxParseOptions = default)
            {
                SyntaxParseResult result = await SyntaxParser.ParseTextAsync(script, syntaxParseOptions).ConfigureAwait(false);
                if (result.RootNode == null)
                {
                    return (CreateDefaultNode(), result);
                }

                // Only the first expression statement is used, and any later statements in the
                // script are ignored.
                Microsoft.CodeAnalysis.CSharp.Syntax.ExpressionStatementSyntax statement = result.RootNode.DescendantNodes().OfType<Microsoft.CodeAnalysis.CSharp.Syntax.ExpressionStatementSyntax>().FirstOrDefault();
                if (statement == null)
                {
                    return (CreateDefaultNode(), result);
                }

                // ChildNodes skips tokens, so the first child is the expression itself and not the
                // semicolon.
                return (Parse(statement.ChildNodes().First()), result);
            }

            public override ScriptNode Parse(string script, out SyntaxParseResult syntaxParseResult)
            {
                // The synchronous path works the same way as ParseWithResultAsync, but it calls
                // the parser without any parse options.
                syntaxParseResult = SyntaxParser.ParseText(script);
                if (syntaxParseResult.RootNode == null)
                {
                    return CreateDefaultNode();
                }

                var statement = syntaxParseResult
                    .RootNode
                    .DescendantNodes()
                    .OfType<Microsoft.CodeAnalysis.CSharp.Syntax.ExpressionStatementSyntax>()
                    .FirstOrDefault();

                return statement != null ? Parse(statement.ChildNodes().First()) : CreateDefaultNode();
            }
        }
    }
}
