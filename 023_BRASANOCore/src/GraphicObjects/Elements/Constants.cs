namespace BRASANO.Core.GraphicObjects.Elements
{
    public static class Constants
    {
        /// <summary>
        /// Names of the functions a container's script may hold to place its children itself (row and column
        /// layouts): MoveTo places a child at a point, TestMoveTo and TestMoveResizeHandle preview a drag of a child
        /// or of one of its resize handles, ApplyMoveTo and ApplyMoveResizeHandle apply the previewed drag.
        /// </summary>
        public enum AllowMoveCommands
        {
            MoveTo,
            TestMoveTo,
            ApplyMoveTo,
            TestMoveResizeHandle,
            ApplyMoveResizeHandle
        }
    }
}
