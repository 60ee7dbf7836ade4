using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Core.Intellisense;
using Domain.Core.Intellisense.Internals;
using Microsoft.CodeAnalysis;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Turns panel script text, Roslyn syntax nodes or name/value data into ScriptNode trees.
    /// </summary>
    public interface IExpressionParser
    {
        /// <summary>
        /// When true, the parser does not resolve identifiers.
        /// </summary>
        bool SkipIdentifierResolve
        {
            get;
        }

        /// <summary>
        /// Gets a collection of arrays referenced in the specified root node.
        /// </summary>
        /// <param name="root">Root node.</param>
        /// <returns>An <see cref="IEnumerable{ScriptNode}"/>.</returns>
        Task<IEnumerable<ScriptNode>> GetUsedArrays(ScriptNode root);

        /// <summary>
        /// Determines whether a parse error has occured.
        /// </summary>
        /// <param name="root">Root node of script tree to test.</param>
        /// <returns><see langword="true"/> if an error occured; otherwise, <see langword="false"/>.</returns>
        bool HasParseError(ScriptNode? root);

        /// <summary>
        /// Normalizes mostly internal purposes. Ex Binary.Minus > Binary.Add
        /// </summary>
        /// <param name="rootNode">Root node of script tree to normalize.</param>
        /// <returns>Normalized script tree.</returns>
        Task<ScriptNode> Normalize(ScriptNode rootNode);

        /// <summary>
        /// Parses the specified KEScript. Throws <see cref="Exception"/> on parse error.
        /// </summary>
        /// <param name="script">KEScript.</param>
        /// <returns>KeScript tree.</returns>
        Task<ScriptNode> ParseAsync(string script, SyntaxParseOptions syntaxParseOptions = default);

        /// <remarks>
        /// Parses the specified KEScript. Throws <see cref="Exception"/> on parse error.
        /// </remarks>
        /// <param name="script">KEScript.</param>
        /// <returns>KeScript tree.</returns>
        Task<(ScriptNode RootNode, SyntaxParseResult SyntaxParseResult)> ParseWithResultAsync(string script, SyntaxParseOptions syntaxParseOptions = default);

        /// <remarks>
        /// Parses the specified KEScript. Throws <see cref="Exception"/> on parse error.
        /// </remarks>
        /// <param name="script">KEScript.</param>
        /// <param name="syntaxParseResult">Details of syntax parse result</param>
        /// <returns>KeScript tree.</returns>
        ScriptNode Parse(string script, out SyntaxParseResult syntaxParseResult);

        /// <summary>
        /// Parses the given Roslyn Csharp syntax node.
        /// </summary>
        /// <param name="node">Syntax node from Roslyn to parse.</param>
        /// <returns>KeScript ScriptNode tree.</returns>
        ScriptNode Parse(SyntaxNode node);

        /// <summary>
        /// Parses the specified object dictionary. Throws <see cref="Exception"/> on parse error.
        /// </summary>
        /// <param name="data">Key/value pairs of name and value to assign to variables.</param>
        /// <returns>KeScript tree.</returns>
        ScriptNode Parse(IDictionary<string, object> data);
    }
}
