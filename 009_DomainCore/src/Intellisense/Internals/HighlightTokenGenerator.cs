/*
 * Walks every descendant node of a parsed syntax tree and turns selected node kinds into
 * SimpleToken spans for highlighting. It handles literals, identifiers, member accesses, the
 * bracket pairs of argument, parameter and parenthesized lists, and a type name written in
 * parentheses when it exactly matches a small fixed list. GetHighlightTokens sends each node to
 * one handler, gathers the lazily yielded tokens and drops duplicates while keeping first-seen
 * order. Bracket and type positions are checked against the given text, so a bracket token appears
 * only where the character at that offset is the expected bracket. Every emitted position is one
 * less than the Roslyn offset it comes from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Domain.Core.Intellisense.Internals
{
    /// <summary>
    /// Stateless helper; its only shared data is the read-only ValidTypes array used by both the
    /// cast and the parenthesized-expression paths.
    /// </summary>
    internal static class HighlightTokenGenerator
    {
        /// <summary>
        /// Compared by exact, case-sensitive string equality against the trimmed text between the
        /// parentheses, so "Int" or "int32" never match.
        /// </summary>
        private static readonly String[] ValidTypes = {"sint", "usint", "byte", "int", "uint", "word", "dint"};

        /// <summary>
        /// Main method for generating tokens for highlighting
        /// </summary>
        public static IList<SimpleToken> GetHighlightTokens(SyntaxParseResult parseResult, String text)
        {
            // Both arguments are required; the text is indexed directly by the bracket and type
            // handlers.
            if (parseResult == null) throw new ArgumentNullException(nameof(parseResult));
            if (text == null) throw new ArgumentNullException(nameof(text));
            // The list keeps output order while the set decides, through SimpleToken's own
            // equality, whether a token was already emitted.
            var listTokens = new List<SimpleToken>();
            var simpleTokens = new HashSet<SimpleToken>();
            // DescendantNodes visits nested nodes separately, so an identifier inside a member
            // access yields its own IdentifierToken besides the member access span.
            foreach (var node in parseResult.RootNode.DescendantNodes())
            {
                IEnumerable<SimpleToken> simpleTokensFromNode;
                switch (node)
                {
                    case BracketedArgumentListSyntax token:
                        simpleTokensFromNode = GetSimpleTokensFromBracketedArgumentListSyntax(token, text);
                        break;
                    case BracketedParameterListSyntax token:
                        simpleTokensFromNode = GetSimpleTokensFromBracketedParameterListSyntax(token, text);
                        break;
                    case ArgumentListSyntax token:
                        simpleTokensFromNode = GetSimpleTokensFromArgumentListSyntax(token, text);
                        break;
                    case LiteralExpressionSyntax token:
                        simpleTokensFromNode = GetSimpleTokensFromLiteral(token);
                        break;
                    case CastExpressionSyntax token:
                        simpleTokensFromNode = GetSimpleTokensFromCastExpression(token, text);
                        break;
                    case ParenthesizedExpressionSyntax token:
                        simpleTokensFromNode = GetSimpleTokensFromParenthesizedExpressionSyntax(token, text);
                        break;
                    case MemberAccessExpressionSyntax member:
                        simpleTokensFromNode = GetSimpleTokensFromMemberAccessExpressionSyntax(member);
                        break;
                    case IdentifierNameSyntax identifierName:
                        simpleTokensFromNode = GetSimpleTokensFromIdentifierNameSyntax(identifierName);
                        break;
                    default:
                        // Nodes of any other kind add nothing.
                        continue;
                }

                // HashSet.Add returns false for a token already present, so Where keeps only the
                // first occurrence; it runs during AddRange, once per yielded token.
                listTokens.AddRange(simpleTokensFromNode.Where(simpleTokens.Add));
            }

            return listTokens;
        }

        private static IEnumerable<SimpleToken> GetSimpleTokensFromMemberAccessExpressionSyntax(
            MemberAccessExpressionSyntax mae)
        {
            if (!String.IsNullOrEmpty(mae.Expression.ToString()))
            {
                // Covers the whole member access, including the receiver and the dot, as a single
                // member access span. Its end is exclusive after the shift, for example Span 5..9
                // becomes 4..8.
                yield return new SimpleToken(SimpleTokenType.MemberAccessToken, mae.Span.Start - 1, mae.Span.End - 1);
            }
        }

        private static IEnumerable<SimpleToken> GetSimpleTokensFromIdentifierNameSyntax(
            IdentifierNameSyntax identifierName)
        {
            // Roslyn gives identifiers that were inserted during error recovery empty text, and
            // those yield no token.
            if (!String.IsNullOrEmpty(identifierName.Identifier.Text))
            {
                yield return new SimpleToken(SimpleTokenType.IdentifierToken, identifierName.Span.Start - 1,
                    identifierName.Span.End - 1);
            }
        }

        /// <summary>
        /// Char, null and other literal kinds fall through the switch and yield nothing.
        /// </summary>
        private static IEnumerable<SimpleToken> GetSimpleTokensFromLiteral(LiteralExpressionSyntax token)
        {
            switch (token.Kind())
            {
                case Microsoft.CodeAnalysis.CSharp.SyntaxKind.NumericLiteralExpression:
                    yield return new SimpleToken(
                        SimpleTokenType.NumericLiteral,
                        token.SpanStart - 1,
                        token.Span.End - 1);
                    break;
                case Microsoft.CodeAnalysis.CSharp.SyntaxKind.StringLiteralExpression:
                    yield return new SimpleToken(
                        SimpleTokenType.StringLiteral, 
                        token.SpanStart - 1, 
                        token.Span.End - 1);
                    break;
                case Microsoft.CodeAnalysis.CSharp.SyntaxKind.TrueLiteralExpression:
                case Microsoft.CodeAnalysis.CSharp.SyntaxKind.FalseLiteralExpression:
                    yield return new SimpleToken(
                        SimpleTokenType.BooleanLiteral, 
                        token.SpanStart - 1, 
                        token.Span.End - 1);
                    break;
            }
        }

        private static IEnumerable<SimpleToken> GetSimpleTokensFromCastExpression(CastExpressionSyntax token,
            String text)
        {
            // Both values are offsets of the parentheses themselves; end is where the closing
            // parenthesis begins.
            var start = token.OpenParenToken.SpanStart;
            var end = token.CloseParenToken.Span.Start;
            // The bounds check comes first so an offset at or past the end of the text is never
            // indexed.
            var validStart = start < text.Length && text[start] == '(';
            if (validStart)
            {
                yield return new SimpleToken(SimpleTokenType.OpenBracket, start - 1, start - 1);
            }

            var validEnd = end < text.Length && text[end] == ')';
            if (validEnd)
            {
                yield return new SimpleToken(SimpleTokenType.CloseBracket, end - 1, end - 1);
            }

            // Size is the character count strictly between the parentheses; "()" gives 0 and stops
            // here.
            var size = end - start - 1;
            if (!validStart || !validEnd || size <= 0) yield break;

            // Trim lets "( int )" match, but the emitted span still covers the untrimmed inner
            // range.
            var type = text.Substring(start + 1, size).Trim();

            if (ValidTypes.Contains(type))
            {
                // For text "a=(int)b": start 2, end 6, size 3, "int" matches, and the token runs
                // from 2 to 5 in the shifted coordinates.
                yield return new SimpleToken(SimpleTokenType.Type, (start + 1) - 1, start + size);
            }
        }

        private static IEnumerable<SimpleToken> GetSimpleTokensFromBracketedArgumentListSyntax(
            BracketedArgumentListSyntax token,
            String text)
        {
            // Square brackets reuse the same bracket-pair logic, only with '[' and ']' as the
            // expected characters.
            return GetSimpleTokensFromParenthesizedExpressionSyntax(token.OpenBracketToken.SpanStart,
                token.CloseBracketToken.SpanStart, '[', ']', text);
        }

        private static IEnumerable<SimpleToken> GetSimpleTokensFromBracketedParameterListSyntax(
            BracketedParameterListSyntax token,
            String text)
        {
            return GetSimpleTokensFromParenthesizedExpressionSyntax(token.OpenBracketToken.SpanStart,
                token.CloseBracketToken.SpanStart, '[', ']', text);
        }

        private static IEnumerable<SimpleToken> GetSimpleTokensFromArgumentListSyntax(ArgumentListSyntax token,
            String text)
        {
            return GetSimpleTokensFromParenthesizedExpressionSyntax(token.OpenParenToken.SpanStart,
                token.CloseParenToken.SpanStart, '(', ')', text);
        }

        private static IEnumerable<SimpleToken> GetSimpleTokensFromParenthesizedExpressionSyntax(
            ParenthesizedExpressionSyntax token, String text)
        {
            // Bracket tokens come first, then a type token if the parentheses hold only a listed
            // type name, as Roslyn may parse text like "(word)" this way rather than as a cast.
            return GetSimpleTokensFromParenthesizedExpressionSyntax(token.OpenParenToken.SpanStart,
                    token.CloseParenToken.SpanStart, '(', ')', text)
                .Concat(GetSimpleTokensTypeFromArgumentList(token, text));
        }

        private static IEnumerable<SimpleToken> GetSimpleTokensTypeFromArgumentList(ParenthesizedExpressionSyntax token,
            String text)
        {
            var start = token.OpenParenToken.SpanStart;
            var end = token.CloseParenToken.Span.Start;
            var validStart = start < text.Length && text[start] == '(';
            var validEnd = end < text.Length && text[end] == ')';
            var size = end - start - 1;

            if (!(validStart && validEnd && size > 0)) yield break;

            var type = text.Substring(start + 1, size).Trim();

            // The Contains check runs first and rejects an empty trimmed string, so
            // IsPossibleTypeName never indexes type[0] on an empty string.
            if (ValidTypes.Contains(type) && IsPossibleTypeName(type))
            {
                yield return new SimpleToken(SimpleTokenType.Type, (start + 1) - 1, start + size);
            }
        }

        private static bool IsPossibleTypeName(String type)
        {
            // Accepts an identifier-like word: a first character that is a letter or underscore,
            // then only letters, digits or underscores.
            if (IsAlpha(type[0])) return type.All(IsAlphaNumeric);

            return false;
        }

        private static Boolean IsAlphaNumeric(Char c)
        {
            return IsAlpha(c) || (c >= '0' && c <= '9');
        }

        private static Boolean IsAlpha(Char c)
        {
            // Only ASCII letters count, so accented or other non-ASCII letters are rejected.
            return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '_';
        }

        /// <summary>
        /// Emits each bracket independently, so a pair whose closing character does not match still
        /// yields its opening token; each bracket token starts and ends at the same shifted offset.
        /// </summary>
        private static IEnumerable<SimpleToken> GetSimpleTokensFromParenthesizedExpressionSyntax(int start, int end,
            char openBracket, char closeBracket, String text)
        {
            bool validStart = start < text.Length && text[start] == openBracket;
            if (validStart)
            {
                yield return new SimpleToken(SimpleTokenType.OpenBracket, start - 1, start - 1);
            }

            var validEnd = end < text.Length && text[end] == closeBracket;
            if (validEnd)
            {
                yield return new SimpleToken(SimpleTokenType.CloseBracket, end - 1, end - 1);
            }
        }
    }
}
