/*
 * Redeclares ToString, so any implementing class satisfies it through its inherited
 * object.ToString.
 */
namespace Domain.Core.Common
{
    public interface IStringify
    {
        string ToString();
    }
}
