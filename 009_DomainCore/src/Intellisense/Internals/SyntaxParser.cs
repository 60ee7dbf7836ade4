// Ignore Spelling: Workspace

namespace Domain.Core.Intellisense.Internals
{
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using Microsoft.CodeAnalysis.Host.Mef;
    using Microsoft.CodeAnalysis.Simplification;
    using Microsoft.CodeAnalysis.Text;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Domain.Core.BindingSystem;
    using Domain.Core.Common;
    using Domain.Core.ValidationSystem;

    /// <summary>
    /// Provides methods for parsing SLP code snippets and retrieving autocompletion information.
    /// </summary>
    public static class SyntaxParser
    {
        private const string AtSymbolReplacement = "this";
        /// <summary>
        /// Built once, on the first GetOrCreateDocument call on any thread, and shared by every
        /// thread afterward; Lazy's default mode lets only one thread run CreateWorkspace.
        /// </summary>
        private static readonly Lazy<(AdhocWorkspace workspace, Project project)> WorkSpaceInfo = new Lazy<(AdhocWorkspace, Project)>(CreateWorkspace);

        /// <summary>
        /// Used only by ParseTextImpl. Script kind lets a bare top-level expression parse. The
        /// Simplify path parses through the workspace document and does not use these options.
        /// </summary>
        private static readonly CSharpParseOptions CSharpParseOptions = new CSharpParseOptions(LanguageVersion.CSharp8, DocumentationMode.Parse, SourceCodeKind.Script);
        /// <summary>
        /// Each thread keeps its own document, so the field is left without an initializer and
        /// starts null on every thread. Roslyn documents are immutable, so the cached one is never
        /// changed by later WithText or WithSyntaxRoot calls.
        /// </summary>
        [ThreadStatic]
        private static Document _cachedDocument;

        /// <summary>
        /// Parses a code snippet asynchronously based on options.
        /// By default, it applies following syntax tree reductions.
        /// - removes redundant casts
        /// - removes redundant parentheses
        /// - removes redundant ternary expressions
        /// - removes unnecessary usings/imports.
        /// </summary>
        /// <param name="text">A code snippet text.</param>
        /// <param name="options">An optional SLP syntax parsing option.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns>A syntax parse result.</returns>
        public static async Task<SyntaxParseResult> ParseTextAsync(
            string text,
            SyntaxParseOptions options = default,
            CancellationToken cancellationToken = default)
        {
            // Null throws here, before the empty check, so null raises ArgumentNullException while
            // "" yields SyntaxParseResult.Empty.
            ParseTextAsyncCheck(text);

            if (string.IsNullOrEmpty(text))
            {
                // A null root always makes CreateResult return the shared Empty instance, so the
                // text and length passed here are dropped.
                return CreateResult(null, text, 0, false);
            }

            // Only Simplify mode with a '(' in the text goes through the Roslyn simplifier.
            // Simplify text without '(' falls through to ParseTextImpl and comes back with
            // IsReduced false.
            if (options.Mode == SyntaxParseMode.Simplify && IsReductionRequired(text))
            {
                return await ParseTextAndReduceAsync(text, options, cancellationToken).ConfigureAwait(false);
            }

            return ParseTextImpl(text, options);
        }
        private static bool IsReductionRequired(string text)
        {
            // The '(' test is the sole trigger. The reductions listed in the summary (casts,
            // parentheses, ternaries) are not run on text without a parenthesis.
            return text.IndexOf('(') >= 0; // text contains parenthesized expression
        }

        private static void ParseTextAsyncCheck(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }
        }

        /// <summary>
        /// Parses a code snippet based on options.
        /// It doesn't apply any syntax tree reductions.
        /// </summary>
        /// <param name="text">A code snippet text.</param>
        /// <param name="options">An optional SLP syntax parsing option.</param>
        /// <returns>A syntax parse result.</returns>
        public static SyntaxParseResult ParseText(string text, SyntaxParseOptions options = default)
        {
            // Simplification needs the asynchronous workspace path, so this synchronous entry
            // rejects that mode instead of returning an unreduced tree.
            if (options.Mode == SyntaxParseMode.Simplify)
            {
                throw new NotSupportedException("ParseText does not support simplification. Use ParseTextAsync instead.");
            }

            return ParseTextImpl(text, options);
        }

        private static async Task<SyntaxParseResult> ParseTextAndReduceAsync(string text, SyntaxParseOptions options, CancellationToken cancellationToken)
        {
            var atPrefixedText = text.ReplaceDollar();
            var preprocessedText = PreprocessText(atPrefixedText, options);
            // WithText returns a new document holding the preprocessed text, leaving the
            // per-thread cached document unchanged for the next call.
            var document = GetOrCreateDocument().WithText(SourceText.From(preprocessedText));
            var syntaxNode = await document.GetSyntaxRootAsync(cancellationToken).ConfigureAwait(false);

            // Without a root there is nothing to reduce, and CreateResult returns Empty.
            if (syntaxNode == null)
            {
                return CreateResult(null, text, preprocessedText.Length, false);
            }

            // Simplifier.ReduceAsync only touches annotated nodes, so annotating the root opens
            // the whole tree to reduction.
            syntaxNode = syntaxNode.WithAdditionalAnnotations(Simplifier.Annotation); // turn on simplification annotation
            document = document.WithSyntaxRoot(syntaxNode);
            // Passing null options makes the reducer use the workspace's option set.
            document = await Simplifier.ReduceAsync(document, Simplifier.Annotation, null, cancellationToken).ConfigureAwait(false);
            syntaxNode = await document.GetSyntaxRootAsync(cancellationToken).ConfigureAwait(false);

            // The stored text is the dollar-replaced input, not the preprocessed one. IsReduced is
            // true even if the simplifier found nothing to remove.
            return CreateResult(syntaxNode, atPrefixedText, preprocessedText.Length, true);
        }

        /// <summary>
        /// The prefix is only honored in AutoCompletion mode, where PreprocessText prepends it;
        /// other modes ignore it.
        /// </summary>
        private static SyntaxParseResult ParseTextImpl(string text, SyntaxParseOptions options, string prefix = null)
        {
            var atPrefixedText = text.ReplaceDollar();
            var preprocessedText = PreprocessText(atPrefixedText, options, prefix.ReplaceDollar());
            // Parses with no workspace or semantic model, so no reduction happens on this path.
            var rootNode = CSharpSyntaxTree.ParseText(preprocessedText, CSharpParseOptions).GetRoot();

            // FormattedTextLength keeps the preprocessed length next to the shorter stored text.
            // The difference is the shift that completion uses to map tree positions back onto the
            // caller's text.
            return CreateResult(rootNode, atPrefixedText, preprocessedText.Length);
        }

        private static SyntaxParseResult CreateResult(SyntaxNode rootNode, string text, int formattedTextLength, bool isReduced = false)
        {
            if (rootNode != null)
            {
                return SyntaxParseResult.Create(text, rootNode, formattedTextLength, isReduced);
            }

            return SyntaxParseResult.Empty;
        }

        /// <summary>
        /// Prepends "=" in every mode except Validation, and in AutoCompletion the prefix sits
        /// after it as "=" + prefix + text. Only non-query modes get the "[FromData]" and
        /// "&gt;&gt;&gt;" rewrites. For example, Simplify turns "x&gt;&gt;&gt;y" into "=x??y", so
        /// lengths can shrink or grow.
        /// </summary>
        private static string PreprocessText(string text, SyntaxParseOptions options, string prefix = null)
        {
            bool isQuery;
            // The prefix is joined before the at-symbol check, but ReplaceAtSymbol looks only at
            // the end, so it still reacts to the caller's final character unless the text is
            // empty.
            if (options.Mode == SyntaxParseMode.AutoCompletion)
            {
                if (prefix != null)
                {
                    text = prefix + text;
                }

                isQuery = true;
                text = ReplaceAtSymbol(text);
            }
            else if (options.Mode == SyntaxParseMode.Highlight)
            {
                isQuery = true;
            }
            else
            {
                isQuery = false;
            }

            // Runs after the prefix and at-symbol steps, so the "=" always ends up at index 0 of
            // the parsed text.
            if (options.Mode != SyntaxParseMode.Validation)
            {
                // As a node of a syntax tree SLP doesn't have "=" symbol at the beginning
                text = "=" + text;
            }

            // AutoCompletion and Highlight return here, so their positions are shifted only by the
            // "=", the prefix and any appended "this".
            if (isQuery)
            {
                return text;
            }

            // "[FromData]" => "___FromData___"
            text = text.Replace("[FromData]", "___FromData___");

            // For now the ">>>" operator is managed as "??" operator
            text = text.Replace(">>>", "??");

            return text;
        }

        private static string ReplaceAtSymbol(string text)
        {
            // Only a trailing '@' or '$' triggers the append. An '@' elsewhere in the text is left
            // as typed.
            if (!text.EndsWith("@") && !text.EndsWith("$"))
            {
                return text;
            }

            return text + AtSymbolReplacement;
        }


        /// <summary>
        /// Adds a new document to the shared workspace the first time each thread calls this. Later
        /// calls on that thread return the same document.
        /// </summary>
        private static Document GetOrCreateDocument()
        {
            if (_cachedDocument != null)
            {
                return _cachedDocument;
            }

            var (workspace, project) = WorkSpaceInfo.Value;
            // Script kind matches ParseTextImpl's options, so both paths treat a bare expression
            // the same way.
            var document = DocumentInfo.Create(DocumentId.CreateNewId(project.Id), "ScriptDocument.csx", sourceCodeKind: SourceCodeKind.Script);
            _cachedDocument = workspace.AddDocument(document);
            return _cachedDocument;
        }

        /// <summary>
        /// The simplifier needs semantic data, so the project references the assembly that defines
        /// object and imports System globally. The MEF default assemblies supply the C# language
        /// services that Simplifier.ReduceAsync relies on.
        /// </summary>
        private static (AdhocWorkspace workspace, Project project) CreateWorkspace()
        {
            var compilationOptions = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, usings: new[] { "System" });
            var adhocWorkspace = new AdhocWorkspace(MefHostServices.Create(MefHostServices.DefaultAssemblies.ToList()), "Custom");
            var project = ProjectInfo.Create(ProjectId.CreateNewId(), VersionStamp.Default, "ParserProject", "ParserProject", "C#")
                                     .WithMetadataReferences(new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) })
                                     .WithCompilationOptions(compilationOptions);
            // AddProject registers the project in the workspace's current solution and returns the
            // instance whose Id the documents are created under.
            return (adhocWorkspace, adhocWorkspace.AddProject(project));
        }

        /// <summary>
        /// Gets a code completion information for a code snippet.
        /// </summary>
        /// <param name="inputText">An input text.</param>
        /// <param name="caretPosition">A caret position.</param>
        /// <param name="prefix">An optional SLP prefix.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns>A code completion info.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="inputText"/> is <c>null</c>.</exception>
        public static Task<AutoCompletionInfo> GetCompletionInfoAsync(string inputText, int caretPosition, string prefix = null, CancellationToken cancellationToken = default)
        {
            // The work is synchronous and runs on the calling thread. The Task only wraps the
            // finished result.
            if (inputText == null)
            {
                throw new ArgumentNullException(nameof(inputText));
            }

            return Task.FromResult(GetCompletionInfoCore(inputText, caretPosition, prefix));
        }

        /// <summary>
        /// The loop walks nodes from the caret backward. A member access ends the walk and wins
        /// outright. Identifiers and literals seen while isFirstNode is still true are recorded but
        /// the walk goes on, so an earlier member access can still replace them. Null means no
        /// completion applies.
        /// </summary>
        private static AutoCompletionInfo GetCompletionInfoCore(string inputText, int caretPosition, string prefix = null)
        {
            var (parseResult, text, nodes) = ParseNodesForAutoCompletion(inputText, caretPosition, prefix);

            if (nodes is null)
            {
                return null;
            }

            int lastMemberIndex = -1;
            var identifierName = string.Empty;
            SyntaxNode nodeForCompletion = null;
            bool isFirstNode = true;
            bool includeEmpty = false;

            foreach (var node in nodes)
            {
                if (node is MemberAccessExpressionSyntax memberAccess)
                {
                    nodeForCompletion = node;
                    // For text "a.b" with no prefix, the parsed "=a.b" has its dot at 2, so the
                    // index becomes 3; PrepareResult later subtracts the shift of 1, leaving 2,
                    // just after the dot in the caller's text.
                    lastMemberIndex = memberAccess.OperatorToken.Span.End; // index of '.' operator
                    break;
                }

                if (node is IdentifierNameSyntax identifierNode)
                {
                    var name = identifierNode.ToString();

                    if (string.IsNullOrEmpty(name))
                    {
                        // An identifier with no text gives no name, so the trailing letters of the
                        // raw text are used instead.
                        identifierName = GetIdentifierName(text, out lastMemberIndex);
                        // GetIdentifierName indexes the unprocessed text, so the shift is added
                        // here to put the index in the same coordinates as the tree spans;
                        // PrepareResult takes it off again.
                        lastMemberIndex += parseResult.FormattedTextLength - text.Length;
                        // Makes PrepareResult return an empty completion rather than null when no
                        // name is found.
                        includeEmpty = true;
                        isFirstNode = false;
                        continue;
                    }
                    else if (name == $"@{AtSymbolReplacement}")
                    {
                        identifierName = "$";
                        // The +4 works with the later subtraction, which includes the four
                        // appended characters, so the index lands on the '@' in the caller's text.
                        lastMemberIndex = identifierNode.Span.Start + AtSymbolReplacement.Length;
                    }
                    else
                    {
                        identifierName = name;
                        lastMemberIndex = identifierNode.Span.Start;
                    }

                    if (isFirstNode)
                    {
                        continue;
                    }

                    break;
                }

                if (node is LiteralExpressionSyntax literalNode)
                {
                    var name = literalNode.ToString();

                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }

                    identifierName = name;
                    lastMemberIndex = literalNode.Span.Start;

                    if (isFirstNode)
                    {
                        continue;
                    }

                    break;
                }

                // The first argument met just clears isFirstNode, so a later identifier or literal
                // ends the walk.
                if (node is ArgumentSyntax)
                {
                    if (!isFirstNode)
                    {
                        break;
                    }

                    isFirstNode = false;
                }
                else if (node is BracketedArgumentListSyntax bracketedArgumentList)
                {
                    // A lone "[" means an open indexer with nothing typed yet, which still yields
                    // an empty completion at the bracket's end.
                    includeEmpty = bracketedArgumentList.ToString() == "[";
                    lastMemberIndex = bracketedArgumentList.Span.End;
                    break;
                }
                else
                {
                    // Any other node falls back to the trailing word of the text. The walk stops
                    // unless that word is a reserved keyword, since keywords never appear as
                    // identifier nodes.
                    var name = GetIdentifierName(text, out var nameIndex);

                    if (!NameValidationHelper.CSharpReservedKeywords.Contains(name))
                    {
                        break;
                    }

                    identifierName = name;
                    lastMemberIndex = nameIndex + parseResult.FormattedTextLength - text.Length;

                    if (!string.IsNullOrEmpty(name))
                    {
                        if (!isFirstNode)
                        {
                            break;
                        }
                    }
                }
            }

            return PrepareResult(prefix, nodeForCompletion, identifierName, lastMemberIndex, parseResult, text, includeEmpty);
        }

        private static string GetIdentifierName(string inputText, out int startIndex)
        {
            var identifier = string.Empty;
            // For "a.bc" the backward scan stops at the dot, giving "bc" with startIndex 2. For
            // "a." it gives "" with startIndex 2. Underscores and other symbols end the run.
            var i = inputText.Length - 1;

            for (; i >= 0; i--)
            {
                if (!char.IsLetterOrDigit(inputText[i]))
                {
                    break;
                }
            }

            startIndex = i + 1;

            if (inputText.Length - startIndex > 0)
            {
                identifier = inputText.Substring(startIndex);
            }

            return identifier;
        }

        private static (SyntaxParseResult parseResult, string text, IEnumerable<SyntaxNode> nodes) ParseNodesForAutoCompletion(string inputText, int caretPosition, string prefix)
        {
            // A caret of 0 or less uses the whole input. A caret past its length makes Substring
            // throw ArgumentOutOfRangeException.
            var text = caretPosition > 0 ? inputText.Substring(0, caretPosition) : inputText;
            var result = ParseTextImpl(text, new SyntaxParseOptions(SyntaxParseMode.AutoCompletion), prefix);

            if (result?.RootNode == null)
            {
                return (result, text, null);
            }

            // Both the node enumeration and the ordering are deferred, so nothing is walked until
            // GetCompletionInfoCore iterates.
            var nodes = result.RootNode.EnumerateNodes().ReverseByPosition();

            // Text ending in "]" has a closed indexer, so no completion is offered and the core
            // returns null.
            if (IsBracketedExpressionCompletion(text))
            {
                return (result, text, null);
            }

            return (result, text, nodes);
        }

        private static AutoCompletionInfo PrepareResult(string prefix, SyntaxNode nodeForCompletion, string identifierName, int lastMemberIndex, SyntaxParseResult parseResult, string text, bool includeEmpty)
        {
            var memberExpression = nodeForCompletion?.ToFullString() ?? identifierName;
            var actualMemberName = memberExpression.ReplaceAtTheRate();
            var lastMemberDefaultExpression = ToDefaultArgumentExpression(actualMemberName);

            // Only positive indexes are shifted back: -1 (nothing found) and 0 are kept as they
            // are.
            if (lastMemberIndex > 0)
            {
                lastMemberIndex -= parseResult.FormattedTextLength - text.Length;
            }

            if (string.IsNullOrEmpty(lastMemberDefaultExpression))
            {
                if (!includeEmpty)
                {
                    return null;
                }

                return new AutoCompletionInfo(string.Empty, string.Empty, lastMemberIndex);
            }

            text = prefix + text;

            // A completion is offered only when the prefixed text ends with the member name,
            // ignoring case. Otherwise the caller gets null.
            if (text.EndsWith(actualMemberName, StringComparison.OrdinalIgnoreCase))
            {
                return new AutoCompletionInfo(actualMemberName, lastMemberDefaultExpression, lastMemberIndex);
            }

            return null;
        }

        private static bool IsBracketedExpressionCompletion(string text)
        {
            return text.EndsWith("]", StringComparison.OrdinalIgnoreCase);
        }

        private static string ToDefaultArgumentExpression(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return identifier;
            }

            if (!BindingHelper.IsArrayIndirect(identifier))
            {
                return identifier;
            }

            // Names starting with '$' use "0" as the indirect string. All others use
            // ExpressionHelper.ArrayIndirectString.
            var indirectString = identifier.Length > 0 && identifier[0] != '$' ? ExpressionHelper.ArrayIndirectString : "0";
            return ExpressionHelper.GetDefaultArrayPathOrSame(identifier, indirectString);
        }

        private static IEnumerable<SyntaxNode> EnumerateNodes(this SyntaxNode rootNode)
        {
            if (rootNode == null)
            {
                yield break;
            }

            // Drops every node up to and including the first IdentifierNameSyntax in document
            // order. If no identifier exists, nothing is yielded.
            bool started = false;

            foreach (var node in rootNode.DescendantNodes())
            {
                if (!started)
                {
                    if (node is IdentifierNameSyntax)
                    {
                        started = true;
                    }

                    continue;
                }

                yield return node;
            }
        }

        private static IEnumerable<SyntaxNode> ReverseByPosition(this IEnumerable<SyntaxNode> nodes)
        {
            // OrderByDescending is stable, so nodes with the same key keep their document order.
            return nodes.OrderByDescending(n => GetTokenOrNodeSpan(n));
        }

        private static int GetTokenOrNodeSpan(this SyntaxNode syntaxNode)
        {
            // Keys a node by its first own token. A member access is therefore placed at its '.',
            // after the name that follows the dot. Nodes without tokens use their span start.
            return syntaxNode.ChildTokens().Select(t => t.SpanStart).DefaultIfEmpty(syntaxNode.SpanStart).First();
        }

        /// <summary>
        /// Gets a list of syntax tokens for code-highlighting modes.
        /// </summary>
        /// <param name="text">An input text.</param>
        /// <param name="prefix">An optional SLP prefix.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        /// <returns>A list of simple tokens.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is <c>null</c>.</exception>
        public static Task<IList<SimpleToken>> GetSyntaxTokensForHighlight(string text, string prefix = null, CancellationToken cancellationToken = default)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            var parseResult = ParseTextImpl(text, new SyntaxParseOptions(SyntaxParseMode.Highlight), prefix);
            // The generator receives "=" plus the raw text, matching the leading "=" that
            // Highlight mode added during parsing.
            return Task.FromResult(parseResult == null ? null : HighlightTokenGenerator.GetHighlightTokens(parseResult, "=" + text));
        }
    }
}
