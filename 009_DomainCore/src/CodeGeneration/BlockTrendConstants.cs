/*
 * Internal block-trend names. Channels equals TOAProperty.BlockTrendOperator.Keys.Channels but is
 * declared separately.
 */
namespace Domain.Core.CodeGeneration
{
    internal static class BlockTrendConstants
    {
        internal const string Channels = "Channels";
        internal const string DataScalesDivide = "DataScalesDivide";
        internal const string DataSource = "DataSource";
        internal const string Variable = "Variable";
    }
}
