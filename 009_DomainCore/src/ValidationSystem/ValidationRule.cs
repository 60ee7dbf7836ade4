namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Property names of a validated configuration property: CurrentValue is the struct member
    /// that DriverXmlToPropDefConverter adds for properties that support a current value.
    /// </summary>
    internal static class ValidationRule
    {
        public const string CurrentValue = nameof(CurrentValue);
    }
}
