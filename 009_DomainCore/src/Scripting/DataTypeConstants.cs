namespace Domain.Core.Scripting
{
    /// <summary>
    /// Characters of a data type path; an array element path such as "Array[3]" ends with the right
    /// bracket.
    /// </summary>
    internal static class DataTypeConstants
    {
        public const string RightBracket = "]";
    }
}
