/*
 * Validator kinds numbered 0 (Range) to 18 (RegEx). Short names such as Eq, Ne and RegEx are
 * separate members with their own numbers, not aliases of Equals, NotEquals or RegularExpression.
 */
namespace Domain.Core.PropertySystem
{
    public enum Validator
    {
        Range,

        IpAddress,

        RegularExpression,

        Required,

        StringLength,

        GridLength,

        FilePathValidator,

        DirectoryPathValidator,

        In,

        Equals,

        NotEquals,

        MultiRange,
        DirectoryPath,
        Eq,
        FilePath,
        Length,
        MultipleRanges,
        Ne,
        RegEx
    }
}
