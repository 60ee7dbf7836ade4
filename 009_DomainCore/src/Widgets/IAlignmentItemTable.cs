namespace Domain.Core.Widgets
{
    /// <summary>
    /// A setting placed by a horizontal and a vertical alignment value.
    /// </summary>
    public interface IAlignmentItemTable
    {
        int HorizontalAlignment { get; set; }

        int VerticalAlignment { get; set; }
    }
}
