namespace Domain.Core.PropertySystem;

/// <summary>
/// This is used internally in PropertySystem.
/// </summary>
public interface IGraphicObjectDefaultSizeProvider
{
    /// <summary>
    /// Default size for a graphic object type.
    /// </summary>
    GraphicObjectSize GetSizeInfo(string type);
}
