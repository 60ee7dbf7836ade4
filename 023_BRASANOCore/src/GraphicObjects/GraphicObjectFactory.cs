using Bellero.Shared.Options;
using Domain.Core.ScreenDesign;

namespace BRASANO.Core.GraphicObjects
{
    public static partial class GraphicObjectFactory
    {
        public static GraphicVisualBase CreateVisual(GraphicObject propertyObject)
        {
            return CreateVisual(propertyObject, false);
        }

        private static GraphicVisualBase CreateContainerVisual(GraphicObject propertyObject, ContainerType containerType)
        {
            switch (containerType)
            {
                case ContainerType.GroupObject:
                {
                    return CreateGroupVisual(propertyObject);
                }
                default:
                {
                    return new ContainerGraphicVisual(propertyObject);
                }
            }
        }

        private static GraphicVisualBase CreateGroupVisual(GraphicObject propertyObject)
        {
            return new GroupGraphicVisual(propertyObject);
        }

        /// <summary>
        /// Both display subtypes use the same visual. GetContentId tells them apart by SubType.
        /// </summary>
        private static GraphicVisualBase CreateGraphicVisual(GraphicObject propertyObject)
        {
            if (propertyObject.SubType == "ContentDisplay" || propertyObject.SubType == "SlideContentDisplay")
            {
                return new ContentDisplayGraphicVisual(propertyObject);
            }
            return new GraphicVisual(propertyObject);
        }
    }
}
