namespace Domain.Core.Widgets
{
    /// <summary>
    /// An element whose state follows the value of its variable.
    /// </summary>
    public class ValueChange : ScreenElementBase
    {
        internal ValueChange(string name) : base(name, nameof(ValueChange))
        {
        }
    }
}
