/*
 * String keys for a symmetric shape: node count, inner radius and star shape setting.
 */
namespace BRASANO.Core.Contracts
{
    public static class SymmetricPropertyKey
    {
        public const string InnerRadius = "InnerRadius";
        public const string NumberOfNodes = "NumberOfNodes";
        public const string StarShape = "StarShape";
        public const string Symmetric = "Symmetric";
    }
}
