/*
 * Immutable token value holding a token type and start and end indexes. Two tokens are equal only
 * when all three match. The hash combines the same three fields, and the == and != operators defer
 * to Equals, so tokens behave by value as dictionary keys and in sets.
 */
using System;

namespace Domain.Core.Intellisense
{
    public readonly struct SimpleToken : IEquatable<SimpleToken>
    {
        public SimpleToken(SimpleTokenType tokenType, int startIndex, int endIndex)
        {
            TokenType = tokenType;
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public SimpleTokenType TokenType { get; }
        public int StartIndex { get; }
        public int EndIndex { get; }

        public bool Equals(SimpleToken other)
        {
            return TokenType == other.TokenType && StartIndex == other.StartIndex && EndIndex == other.EndIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is SimpleToken other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(TokenType, StartIndex, EndIndex);
        }

        public static bool operator ==(SimpleToken left, SimpleToken right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SimpleToken left, SimpleToken right)
        {
            return !(left == right);
        }
    }
}
