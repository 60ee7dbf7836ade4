/*
 * Immutable value wrapping the SyntaxParseMode chosen for a syntax parse.
 */
namespace Domain.Core.Intellisense
{
    public readonly struct SyntaxParseOptions
    {
        public SyntaxParseMode Mode { get; }

        public SyntaxParseOptions(SyntaxParseMode mode)
        {
            Mode = mode;
        }
    }
}
