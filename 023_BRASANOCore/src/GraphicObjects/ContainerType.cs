namespace BRASANO.Core.GraphicObjects
{
    /// <summary>
    /// The layout (container) types, named as the sub type of their graphic object. Screen, Tab, Box, Modal and
    /// GroupObject place their children freely; Grid and CssGrid by row and column. None stands for a type that is
    /// not a container.
    /// </summary>
    public enum ContainerType
    {
        None = 0,
        Screen,
        Tab,
        Box,
        Modal,
        GroupObject,
        Grid,
        CssGrid
    }
}
