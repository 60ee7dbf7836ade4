/*
 * Conditions a filter can apply, numbered 0 for Like through 7 for NotIn.
 */
namespace Domain.Core.Common
{
    public enum FilterConditionType
    {
        Like,
        IsNull,
        IsNotNull,
        Equals,
        NotEquals,
        In,
        Default,
        NotIn
    }
}
