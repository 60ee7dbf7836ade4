namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Data sharing setting of a variable; stored as an int.
    /// </summary>
    public enum DataSharing
    {
        None = 0
    }
}
