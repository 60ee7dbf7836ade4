/*
 * Folder layout templates, each listed variant having no children.
 */
namespace Domain.Core.ScreenDesign.Internals
{
    internal enum FolderTemplate
    {
        BlankWithNoChildren,
        IconWithNoChildren,
        LeftWithNoChildren,
        SlideWithNoChildren
    }
}
