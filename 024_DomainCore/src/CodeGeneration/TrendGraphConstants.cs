/*
 * Internal trend graph names, visible only inside this assembly.
 */
namespace Domain.Core.CodeGeneration
{
    internal static partial class TrendGraphConstants
    {
        internal const string Variable = "Variable";
        internal const string TrendGraph = "TrendGraph";
    }
}
