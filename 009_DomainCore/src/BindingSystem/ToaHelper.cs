/*
 * Turns a string literal, as the parser gives it back, into its plain text; null or empty input
 * gives an empty string.
 */
using System;
using Bellero.Shared.Extensions;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
    public static class ToaHelper
    {
        public static string ReturnFromParserString(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            // Verbatim form: @"say ""hi""" loses the leading @" and the closing quote, and the
            // doubled quotes collapse, giving say "hi".
            if (source.StartsWith("@\"", StringComparison.Ordinal) && source.EndsWith("\"", StringComparison.Ordinal))
            {
                var res = source.RemoveIfStartsWith("@\"", StringComparison.OrdinalIgnoreCase).RemoveIfEndsWith("\"", StringComparison.OrdinalIgnoreCase).Replace("\"\"", "\"");

                return res;
            }

            // Otherwise a leading quote and a trailing quote are each removed if present, and
            // doubled quotes collapse; backslash escapes are left as they are.
            return source.RemoveIfStartsWith("\"", StringComparison.OrdinalIgnoreCase).RemoveIfEndsWith("\"", StringComparison.OrdinalIgnoreCase).Replace("\"\"", "\"");
        }
    }
}
