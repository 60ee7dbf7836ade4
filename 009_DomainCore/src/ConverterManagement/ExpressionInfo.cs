/*
 * Holds what an expression analysis found: member type names, operator strings, and whether any
 * unrecognized literals appeared.
 */
using System.Collections.Generic;

namespace Domain.Core.ConverterManagement
{
    internal class ExpressionInfo
    {
        internal bool DoesContainUnrecognizedLiterals;
        internal IList<string> ExpressionMemberTypes { get; } = new List<string>();

        internal IList<string> ExpressionOperators { get; } = new List<string>();
    }
}
