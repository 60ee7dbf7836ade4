using System;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.ScreenDesign;

namespace BRASANO.Core.GraphicObjects
{
    public static partial class GraphicObjectFactory
    {
        public static GraphicVisualBase CreateVisual(GraphicObject propertyObject)
        {
            return CreateVisual(propertyObject, false);
        }

        /// <summary>
        /// A model whose sub type names a <see cref="ContainerType"/> or one of the domain's layout types (the root
        /// layout of a screen, for example Canvas) becomes a container visual holding a visual for each of the model's
        /// graphic object children (none with <paramref name="skipChildren"/>); any other model becomes a graphic
        /// visual.
        /// </summary>
        public static GraphicVisualBase CreateVisual(GraphicObject propertyObject, bool skipChildren)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            var isContainer = propertyObject.SubType.TryParseToEnum<ContainerType>(out var containerType) && containerType != ContainerType.None
                              || propertyObject.SubType.TryParseToEnum<LayoutType>(out _);
            if (!isContainer)
            {
                return CreateGraphicVisual(propertyObject);
            }

            var visual = CreateContainerVisual(propertyObject, containerType);
            if (!skipChildren && visual is ContainerGraphicVisual container)
            {
                // The children are in the model already, so adding their visuals leaves the model as it is.
                foreach (var child in propertyObject.Children.OfType<GraphicObject>())
                {
                    container.Children.Add(CreateVisual(child, false));
                }
            }

            return visual;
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
