namespace Domain.Core.MessageService
{
    /// <summary>
    /// Marks a message key as one the graphic editor shows prominently, and names the resource id of
    /// the text shown for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class GraphicEditorImportantMessageAttribute : Attribute
    {
        public GraphicEditorImportantMessageAttribute(string resourceId)
        {
            ResourceId = resourceId;
        }

        public string ResourceId { get; }
    }
}
