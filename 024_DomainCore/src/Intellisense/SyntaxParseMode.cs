namespace Domain.Core.Intellisense
{
    /// <summary>
    /// Higher values do more parsing, except Block, which keeps only top level tokens.
    /// </summary>
    public enum SyntaxParseMode
    {
        /// <summary>
        /// Zero default, with no parse mode chosen.
        /// </summary>
        None = 0,

        /// <summary>
        /// No Syntax Check. Reduce to head item only, return head item IdentifierToken if head Item is not the last item.
        /// </summary>
        Reduce = 1,

        /// <summary>
        /// Syntax Check include only the necessary items for auto-completion, e.g. "A.B.C$" -> A Name, B Type, C None. 
        /// </summary>
        AutoCompletion = 2,

        /// <summary>
        /// Syntax Check include the necessary items for auto-completion and syntax highlighting, e.g. "75A.B.C$" -> 75 NumericLiteral, A Name, B Type, C None. 
        /// </summary>
        SyntaxHighlighting = 3,

        /// <summary>
        /// Same as AdvSyntaxHighlighting but only gets top level tokens, blocks and expressions are not parsed.
        /// </summary>
        Block = 4,
        AllowFullDotNetExpressions,
        Highlight,
        Reduced,
        Script,
        Simplify,
        Validation
    }
}
