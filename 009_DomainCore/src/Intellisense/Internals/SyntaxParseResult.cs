namespace Domain.Core.Intellisense.Internals
{
    using Microsoft.CodeAnalysis;

    /// <summary>
    /// A syntax parse result.
    /// </summary>
    public class SyntaxParseResult
    {
        /// <summary>
        /// FormattedTextLength is set only through Create; Empty keeps zero.
        /// </summary>
        private SyntaxParseResult(string text, SyntaxNode rootNode, bool isReduced)
        {
            ReducedText = text;
            RootNode = rootNode;
            IsReduced = isReduced; // Indicates whether the tree has already been converted through reduction and simplification.
        }

        /// <summary>
        /// Gets an empty syntax tree result.
        /// </summary>
        public static readonly SyntaxParseResult Empty = new SyntaxParseResult(null, null, false);

        /// <summary>
        /// Gets a root syntax node.
        /// </summary>
        public SyntaxNode RootNode { get; }

        /// <summary>
        /// Gets a SLP code text.
        /// </summary>
        public string ReducedText { get; }

        /// <summary>
        /// Gets a formatted text length.
        /// </summary>
        public int FormattedTextLength { get; private set; }//to find original text exactly

        /// <summary>
        /// Gets a value indicating whether the tree has already been converted through reduction and simplification.
        /// </summary>
        public bool IsReduced { get; private set; }

        /// <summary>
        /// Creates a new instance of the syntax parse result.
        /// </summary>
        /// <param name="reducedText">A reduced text.</param>
        /// <param name="rootNode">A root syntax node.</param>
        /// <param name="formattedTextLength">A formatted text length.</param>
        /// <param name="isReduced">A value indicating whether the tree has already been converted through reduction and simplification.</param>
        /// <returns>A new instance of the syntax parse result.</returns>
        public static SyntaxParseResult Create(string reducedText, SyntaxNode rootNode, int formattedTextLength, bool isReduced)
        {
            return new SyntaxParseResult(reducedText, rootNode, isReduced)
            {
                FormattedTextLength = formattedTextLength
            };
        }
    }
}
