namespace BRASANO.Core.GraphicObjects
{
    /// <summary>
    /// The children of a container visual, kept in step with the children of the container's model while
    /// <see cref="EnableModelChildrenSync"/> is on.
    /// </summary>
    public interface IContainerGraphicVisualChildren
    {
        bool EnableModelChildrenSync { get; set; }
    }
}
