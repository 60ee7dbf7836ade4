namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Checks one value against one rule.
    /// </summary>
    internal interface IGenericValidator
    {
        bool Validate(object value);
    }
}
