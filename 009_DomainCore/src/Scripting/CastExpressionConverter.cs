/*
 * Rewrites a single-line C# expression string in two passes. The first pass turns C# casts into
 * calls of the form $Math.cast($Enums.CastDataType.TYPE,expr). The second pass gives identifiers
 * written with a leading "@" a "$" instead. Each pass parses the text, runs a CSharpSyntaxRewriter
 * over the parse root, and returns the rewritten text only if that rewriter set IsChanged;
 * otherwise the input string comes back unchanged. Nested casts are handled by the cast rewriter
 * calling back into Convert on the inner operand text.
 */
using Domain.Core.BindingSystem;
using Domain.Core.Intellisense.Internals;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Domain.Core.Scripting
{
    public static class CastExpressionConverterHelper
    {
        public static string Convert(string expression)
        {
            // Casts are rewritten before identifiers, so "(int)@a" ends up as
            // "$Math.cast($Enums.CastDataType.INT,$a)".
            return ConvertIdentifierName(ConvertCastExpression(expression));
        }
        public static string ConvertCastExpression(string expression)
        {
            var result = ExpressionParser.CreateSingleLineParser().Parse(expression, out SyntaxParseResult syntaxParseError);
            var converter = new CastExpressionConverter();
            var statementRoot = converter.Visit(syntaxParseError.RootNode);

            // A new converter is created for each call, so IsChanged reflects only this one parse.
            if (converter.IsChanged)
            {
                return statementRoot?.ToString().TrimStart('=');
            }

            return expression;
        }

        public static string ConvertIdentifierName(string expression)
        {
            var result = ExpressionParser.CreateSingleLineParser().Parse(expression, out SyntaxParseResult syntaxParseError);
            var converter = new IdentifierNameConverter();
            var statementRoot = converter.Visit(syntaxParseError.RootNode);

            if (converter.IsChanged)
            {
                return statementRoot?.ToString().TrimStart('=');
            }

            return expression;
        }
    }

    public class CastExpressionConverter : CSharpSyntaxRewriter
    {
        private const string CastSyntax = "$Math.cast($Enums.CastDataType.";

        public bool IsChanged { get; private set; }

        public override SyntaxNode VisitCastExpression(CastExpressionSyntax node)
        {
            if (node is null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            var expression = FormattableString.Invariant($"{CastSyntax}{node.Type.ToString().ToUpperInvariant()},");
            // The replacement node is returned without visiting its children, so a cast inside the
            // operand has to be converted here by running the whole Convert pipeline on its text;
            // "(int)(float)y" becomes
            // "$Math.cast($Enums.CastDataType.INT,$Math.cast($Enums.CastDataType.FLOAT,y))".
            if (node.Expression.DescendantNodesAndSelf().OfType<CastExpressionSyntax>().Any())
            {
                expression += FormattableString.Invariant($"{CastExpressionConverterHelper.Convert(node.Expression.ToString())})");
            }
            else
            {
                expression += FormattableString.Invariant($"{node.Expression})");
            }

            IsChanged = true;
            return SyntaxFactory.ParseExpression(expression);
        }
    }

    public class IdentifierNameConverter : CSharpSyntaxRewriter
    {
        public bool IsChanged { get; private set; }

        public override SyntaxNode VisitIdentifierName(IdentifierNameSyntax node)
        {
            if (node is null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            // Every "@" in the name is replaced, not only the first, so "@speed" becomes "$speed".
            if (node.ToString().StartsWith("@", StringComparison.OrdinalIgnoreCase))
            {
                IsChanged = true;
                return SyntaxFactory.IdentifierName(node.ToString().Replace("@", "$"));
            }
            return base.VisitIdentifierName(node);
        }
    }
   
}
