namespace Domain.Core.ScreenDesign.System.Enums
{
    /// <summary>
    /// Values of an N-state lamp's WordStateType property. The values match the code generator's
    /// word state types (0 state, 1 bit, 2 range).
    /// </summary>
    internal enum WordStateType
    {
        Normal = 0,
        Range = 2
    }
}
