namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// FieldsDependent is 0, the default of an unset direction.
    /// </summary>
    public enum FieldListDirection
    {
        FieldsDependent = 0,
        FieldsIn = 1,
        FieldsOut = 2,
        FieldsInOut = 3,
        Parameters = 4,
        // Names the format modules use for these values (one value where two names mean one thing).
        Undefined = FieldsDependent, Unspecified = FieldsDependent,
        In = FieldsIn, Input = FieldsIn,
        Out = FieldsOut, Output = FieldsOut,
        InOut = FieldsInOut
    }
}
