namespace BRASANO.Core.Internals
{
    /// <summary>
    /// The scale attribute of a scale drawing: its type (<see cref="ScaleHelper"/>'s ScaleType), tick divisions and
    /// lengths, end indicators and axis.
    /// </summary>
    public interface IScale
    {
        int AxisPosition { get; }
        int AxisPositionHtype { get; }
        int AxisPositionVtype { get; }
        bool HideEndIndicator { get; }
        bool HideStartIndicator { get; }
        int MajorDivisions { get; }
        int MajorLength { get; }
        int MinorDivisions { get; }
        int MinorLength { get; }
        bool ShowAxis { get; }
        int Type { get; }
    }
}
