/*
 * Validates password strings by length and, in complex mode, also by character classes.
 */
using System.Text.RegularExpressions;

namespace Domain.Core.ValidationSystem;

public static class ValidatorHelper
{
    /// <summary>
    /// The pattern requires at least one digit, one lowercase letter, one uppercase letter and one
    /// character from the symbol class, each anywhere in the string.
    /// </summary>
    private static readonly Regex PasswordComplexity
        = new Regex(@"((?=.*\d)(?=.*[a-z])(?=.*[A-Z])(?=.*['""""!@#\$%\^&\*\?\\\/+-,.><=;\]\[\{\}\)\(^~\-_\:\;|`]))", RegexOptions.Compiled);

    public static bool IsValidPassword(string propertyObjectValue, bool isComplexPassword)
    {
        bool NormalFunc(string password)
        {
            var length = password.Length;
            return length > 2 && length <= 100;
        }

        bool ComplexFunc(string password)
        {
            var length = password.Length;
            return length > 7 && length <= 100 && PasswordComplexity.IsMatch(password);
        }

        // Normal mode accepts 3 to 100 characters; complex mode accepts 8 to 100 and also requires
        // the pattern. For example, "abc" passes only normal mode.
        System.Func<string, bool> validPasswordFunc = isComplexPassword ? ComplexFunc : NormalFunc;
        return validPasswordFunc(propertyObjectValue);
    }
}
