/*
 * Turns a comparison operator string into an integer comparison used by security-level searches.
 * For example, ">=" with 5 and 3 gives true, while any unrecognised operator gives false.
 */
namespace Domain.Core.CrossReferenceManagement;

public static class OperatorExtension
{
    public static bool Operator(this string logic, int firstOperand, int secondOperand)
    {
        // NOTE: Compare two numbers
        return logic switch
        {
            ">" => firstOperand > secondOperand,
            ">=" => firstOperand >= secondOperand,
            "<" => firstOperand < secondOperand,
            "<=" => firstOperand <= secondOperand,
            "==" => firstOperand == secondOperand,
            "!=" => firstOperand != secondOperand,
            _ => false,
        };
    }
}
