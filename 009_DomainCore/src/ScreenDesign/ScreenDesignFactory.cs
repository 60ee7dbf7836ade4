using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign.Internals;
using System;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    /// Screen design factory.
    /// </summary>
    internal class ScreenDesignFactory : IScreenDesignFactory
    {
        private readonly IPropertyObjectFactory _propertyObjectFactory;
        #region " Costructors "

        /// <summary>
        /// Initializes a new instance of <see cref="ScreenDesignFactory"/> class.
        /// </summary>
        /// <param name="propertyObjectFactory">The instance of <see cref="IPropertyObjectFactory"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="propertyObjectFactory" /> is null.</exception>
        public ScreenDesignFactory(IPropertyObjectFactory propertyObjectFactory)
        {
            _propertyObjectFactory = propertyObjectFactory ?? throw new ArgumentNullException(nameof(propertyObjectFactory));
        }
        #endregion

        #region " Methods "

        private Screen CreateScreen(LayoutType layoutType)
            => Create(ObjectType.Screen, layoutType) as Screen;

        private Content CreateContent(LayoutType layoutType)
            => Create(ObjectType.Content, layoutType) as Content;

        /// <summary>
        /// Creates the new <see cref="Screen"/> or <see cref="Content"/> by using the screen id and layout type.
        /// </summary>
        /// <param name="objectType">Type of the object. <see cref="ObjectType.Screen"/> or <see cref="ObjectType.Content"/></param>
        /// <param name="layoutType">The layout type.</param>
        /// <param name="screenId">The screen identifier.</param>
        /// <returns>The <see cref="Screen"/> or <see cref="Content"/> instance.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="objectType" /> is not supported.</exception>
        public PropertyObject CreateScreen(ObjectType objectType, LayoutType layoutType, int screenId)
        {
            switch (objectType)
            {
                case ObjectType.Screen:
                    var screen = CreateScreen(layoutType);
                    // The numeric id goes to ScreenID for screens and to ContentID for content
                    // pages.
                    screen.ScreenID = screenId;
                    return screen;
                case ObjectType.Content:
                    var content = CreateContent(layoutType);
                    content.ContentID = screenId;
                    return content;
                default:
                    throw Exceptions.ArgumentOutOfRange(nameof(objectType), objectType, $"Object type '{objectType}' is not supported.");
            }
        }

        /// <summary>
        /// Creates the folder.
        /// </summary>
        /// <param name="folderInfo">The folder information.</param>
        /// <returns>The new folder.</returns>
        public Folder CreateFolder(ScreenFolderInfo folderInfo)
        {
            // The cast throws if the factory does not return a Folder for this type.
            var result = (Folder)_propertyObjectFactory.CreatePropertyObject(ObjectType.Folder);

            result.Name = folderInfo.Name;
            result.ScreenID = folderInfo.Id;
            result.UniqueId = folderInfo.UniqueId;
            result.NavigationType = folderInfo.NavigationType;

            return result;
        }

        /// <summary>
        /// Creates the content folder.
        /// </summary>
        /// <param name="contentFolderInfo">The content folder information.</param>
        /// <returns>The ContentFolder.</returns>
        public ContentFolder CreateContentFolder(ContentFolderInfo contentFolderInfo)
        {
            var result = (ContentFolder)_propertyObjectFactory.CreatePropertyObject(ObjectType.ContentFolder);
            result.Name = contentFolderInfo.Name;
            result.UniqueId = contentFolderInfo.UniqueId;
            return result;
        }

        /// <summary>
        /// Every screen or content page is created with exactly one root layout child whose subtype
        /// and name both come from the layout type.
        /// </summary>
        private PropertyObject Create(ObjectType objectType, LayoutType layoutType)
        {
            var propertyObject = _propertyObjectFactory.CreatePropertyObject(objectType);

            var rootLayout = _propertyObjectFactory.CreatePropertyObject(ObjectType.GraphicObject, layoutType.ToString());
            // Each root layout gets a fresh unique id, so two screens built from the same layout
            // type never share one.
            rootLayout.UniqueId = Guid.NewGuid();
            rootLayout.Name = layoutType.ToString();

            // The root layout can't be moved, rotated or removed. Whether it can be resized
            // depends on the layout type and on whether its owner is a content page.
            if (rootLayout is GraphicObject rootGraphicObject)
            {
                rootGraphicObject.IsMovable = false;
                rootGraphicObject.IsResizable = ScreenHelper.IsRootLayoutResizable(layoutType, propertyObject is Content);
                rootGraphicObject.IsRotatable = false;
                rootGraphicObject.IsRemovable = false;
            }

            // The owner's type is checked above before the layout is attached, so resizability
            // uses the object being built, not its children.
            propertyObject.Children.Add(rootLayout);
            return propertyObject;
        }

        /// <summary>
        /// Creates the specified <see cref="PropertyObject"/> by using the object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>The <see cref="PropertyObject"/> instance.</returns>
        public PropertyObject Create(ObjectType objectType)
        {
            return _propertyObjectFactory.CreatePropertyObject(objectType);
        }
        #endregion
    }
}
