/*
 * Pairs a success flag with an error message for one password validation.
 */
namespace Bellero.Core.Password
{
    public class PasswordValidationResult
    {
        public bool IsSuccess { get; set; }

        public string ErrorMessage { get; set; }
    }
}
