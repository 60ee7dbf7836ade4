/*
 * Builds the fixed system graphic objects that navigation layouts place on screens: a toggle
 * expander, content displays, a scroll area with a uniform grid, a left grid with a stack panel,
 * bottom menu and slide switches, and navigation switches. Each builder asks the
 * IPropertyObjectFactory for a GraphicObject of a given type and name, gives it a fresh Guid, and
 * takes its edit Options from GetSystemObjectEditOption for that same name. It then sets property
 * values through dotted path strings. Two builders nest a second object in the first's Children.
 * Navigation switch orientation, alignment and margins come from
 * ModifyNavigationSwitchPropertiesRelatedToNavigationType, which is also exposed on its own for an
 * existing switch.
 */
using System;
using System.Linq;

using Bellero.Shared.Extensions;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

using static Domain.Core.Common.PropertyObjectExtensions;

namespace Domain.Core.ScreenDesign.Internals
{
    internal static class SystemObjectFactory
    {
        #region Private Fields

        #region Values

        /// <summary>
        /// Used both as the scroll viewer's ScrollAreaWidth and as the inner uniform grid's Width,
        /// so the grid spans exactly the scrollable width.
        /// </summary>
        private const int ScrollAreaWidth = 1024;
        /// <summary>
        /// Besides fill transparency, this value is also passed as the Width of every switch made
        /// by CreateSystemSwitch, so changing it changes both.
        /// </summary>
        private const int FillColorTransparency = 100;
        private const int Columns = 3;
        private const int Height = 50;
        /// <summary>
        /// Applied as the margin on all four sides of Icon navigation switches.
        /// </summary>
        private const int SwitchValue = 10;

        #endregion

        #endregion

        #region Methods

        #region Creating Special Containers and objects

        internal static PropertyObject CreateLeftExpander(IPropertyObjectFactory propertyObjectFactory)
        {
            if (propertyObjectFactory == null)
            {
                throw new ArgumentNullException("propertyObjectFactory");
            }

            // The cast requires the factory to return a GraphicObject for
            // ObjectType.GraphicObject; any other result throws InvalidCastException. The name
            // passed here must match a case in GetSystemObjectEditOption, otherwise Options falls
            // back to None.
            var leftExpander = (GraphicObject)propertyObjectFactory.CreatePropertyObject(ObjectType.GraphicObject, "LeftExpander", "_ToggleSwitch", null);
            leftExpander.UniqueId = Guid.NewGuid();
            leftExpander.Options = GetSystemObjectEditOption("_ToggleSwitch");

            leftExpander.SetValue("ObjectAlignment.Horizontal", ObjectAlignmentH.Left);
            leftExpander.SetValue("ObjectAlignment.Vertical", ObjectAlignmentV.Top);
            return leftExpander;
        }

        internal static PropertyObject CreateContentDisplayOrSlideContentDisplay(IPropertyObjectFactory propertyObjectFactory, NavigationType navigationType)
        {
            if (propertyObjectFactory == null)
            {
                throw new ArgumentNullException("propertyObjectFactory");
            }

            // Only Slide gets the SlideContentDisplay type; every other navigation type, Icon
            // and Blank included, gets the plain ContentDisplay.
            var contentDisplay = (GraphicObject)propertyObjectFactory.CreatePropertyObject(ObjectType.GraphicObject, navigationType == NavigationType.Slide ? "SlideContentDisplay" : "ContentDisplay", "F1", null);
            contentDisplay.UniqueId = Guid.NewGuid();
            contentDisplay.Options = GetSystemObjectEditOption("F1");

            // Row 1 is the same row that CreateScrollViewerWithUniformGrid gives the scroll
            // viewer.
            contentDisplay.SetValue("Location.Row", 1);
            contentDisplay.SetValue("IsSystem", true);
            // The 'as' cast turns a missing or non-list ContentIdList into a no-op instead of an
            // error. When the list exists, it is emptied in place, so the display starts with no
            // content ids whatever the factory default held.
            var contentIdListProperty = contentDisplay.GetValue("ContentIdList") as IListProperty;
            contentIdListProperty?.RemoveRange(0, contentIdListProperty.Count);
            return contentDisplay;
        }

        internal static PropertyObject CreateScrollViewerWithUniformGrid(IPropertyObjectFactory propertyObjectFactory)
        {
            if (propertyObjectFactory == null)
            {
                throw new ArgumentNullException("propertyObjectFactory");
            }

            var scrollViewer = (GraphicObject)propertyObjectFactory.CreatePropertyObject(ObjectType.GraphicObject, "ScrollCanvas", "ScrollViewer1", null);
            scrollViewer.UniqueId = Guid.NewGuid();
            scrollViewer.Options = GetSystemObjectEditOption("ScrollViewer1");
            scrollViewer.SetValue("ScrollAreaWidth", ScrollAreaWidth);
            scrollViewer.SetValue("Location.Row", 1);
            scrollViewer.SetValue("Visibility", 1);

            // The uniform grid is built separately and then becomes the scroll viewer's only child
            // added here. The caller receives just the outer scroll viewer.
            var uniformGrid = (GraphicObject)propertyObjectFactory.CreatePropertyObject(ObjectType.GraphicObject, "UniformGrid", "Body1", null);
            uniformGrid.UniqueId = Guid.NewGuid();
            uniformGrid.Options = GetSystemObjectEditOption("Body1");
            uniformGrid.SetValue("Columns", Columns);
            uniformGrid.SetValue("Rows", 0);
            uniformGrid.SetValue("Width", ScrollAreaWidth);
            uniformGrid.SetValue("ObjectAlignment.Vertical", ObjectAlignmentV.Middle);

            scrollViewer.Children.Add(uniformGrid);

            return scrollViewer;
        }

        internal static PropertyObject CreateLeftGridWithStackPanel(IPropertyObjectFactory propertyObjectFactory)
        {
            if (propertyObjectFactory == null)
            {
                throw new ArgumentNullException("propertyObjectFactory");
            }

            var grid = (GraphicObject)propertyObjectFactory.CreatePropertyObject(ObjectType.GraphicObject, "Grid", "_LeftGrid", null);
            grid.UniqueId = Guid.NewGuid();
            grid.Options = GetSystemObjectEditOption("_LeftGrid");
            // Rows and Columns are trimmed to their first entry by removing count - 1 items from
            // index 1. For example, a default of 3 rows removes 2, while a list with 0 or 1
            // entries is left as it is.
            var rowsItemsCount = grid.GetListItemCount("Rows");
            if (rowsItemsCount > 1)
            {
                grid.RemoveListElement("Rows", 1, rowsItemsCount - 1);
            }

            var columnsItemsCount = grid.GetListItemCount("Columns");
            if (columnsItemsCount > 1)
            {
                grid.RemoveListElement("Columns", 1, columnsItemsCount - 1);
            }

            grid.SetValue("ObjectAlignment.Horizontal", ObjectAlignmentH.Left);
            grid.SetValue("Fill.Color.Transparency", FillColorTransparency);

            // The stack panel gets the same fill transparency as the grid and is nested as the
            // grid's child; the grid is what gets returned.
            var stackPanel = (GraphicObject)propertyObjectFactory.CreatePropertyObject(ObjectType.GraphicObject, "StackPanel", "_StackPanel", null);
            stackPanel.UniqueId = Guid.NewGuid();
            stackPanel.Options = GetSystemObjectEditOption("_StackPanel");
            stackPanel.SetValue("Fill.Color.Transparency", FillColorTransparency);

            grid.Children.Add(stackPanel);

            return grid;
        }

        #endregion

        #region Creating Menu and Navigation Switches

        /// <summary>
        /// Menu, Next and Prev differ only in name, caption and side. Menu and Next sit
        /// bottom-right, and Prev sits bottom-left.
        /// </summary>
        internal static PropertyObject CreateMenuButton(IPropertyObjectFactory propertyObjectFactory)
        {
            return CreateSystemSwitch(
                propertyObjectFactory,
                "S_Home",
                "Menu",
                ObjectAlignmentH.Right);
        }

        internal static PropertyObject CreateNextSlideSwitch(IPropertyObjectFactory propertyObjectFactory)
        {
            return CreateSystemSwitch(
                propertyObjectFactory,
                "S_Next",
                "Next",
                ObjectAlignmentH.Right);
        }

        internal static PropertyObject CreatePrevSlideSwitch(IPropertyObjectFactory propertyObjectFactory)
        {
            return CreateSystemSwitch(
                propertyObjectFactory,
                "S_Prev",
                "Prev",
                ObjectAlignmentH.Left);
        }

        /// <summary>
        /// The name is used both as the object name and to look up edit options, and S_Home, S_Next
        /// and S_Prev are the only names that also allow property editing. Every switch built here
        /// is Vertical, bottom-aligned and uses the same caption for press and release, with width
        /// 100 and height 50.
        /// </summary>
        private static PropertyObject CreateSystemSwitch(
            IPropertyObjectFactory propertyObjectFactory,
            string name,
            string text,
            ObjectAlignmentH horizontalAlignment)
        {
            if (propertyObjectFactory == null)
            {
                throw new ArgumentNullException("propertyObjectFactory");
            }

            var systemSwitch = (GraphicObject)propertyObjectFactory.CreatePropertyObject(ObjectType.GraphicObject, "Switch", name, null);
            systemSwitch.UniqueId = Guid.NewGuid();
            systemSwitch.Options = GetSystemObjectEditOption(name);
            systemSwitch.SetValue("Vertical", true);
            systemSwitch.SetValue("Press.Text", text);
            systemSwitch.SetValue("Release.Text", text);
            systemSwitch.SetValue("Width", FillColorTransparency);
            systemSwitch.SetValue("Height", Height);
            systemSwitch.SetValue("ObjectAlignment.Horizontal", horizontalAlignment);
            systemSwitch.SetValue("ObjectAlignment.Vertical", ObjectAlignmentV.Bottom);

            return systemSwitch;
        }

        /// <summary>
        /// The switch name is made unique against the master screen and all of its descendants,
        /// starting from "_NavigationSwitch". GetSystemObjectEditOption gives any name with that
        /// prefix move and resize rights. Styling follows masterScreen.MasterScreenType, so only
        /// Left and Icon master screens avoid an ArgumentOutOfRangeException.
        /// </summary>
        internal static PropertyObject CreateNavigationSwitch(MasterScreen masterScreen, IPropertyObjectFactory propertyObjectFactory, int objectId)
        {
            if (masterScreen == null)
            {
                throw new ArgumentNullException("masterScreen");
            }

            if (propertyObjectFactory == null)
            {
                throw new ArgumentNullException("propertyObjectFactory");
            }

            var uniqueNameGenerator = new Bellero.Shared.UniqueNameGenerator();
            uniqueNameGenerator.SetUsedNames(masterScreen.EnumerateSelfAndAllChildren().Select(x => x.Name).ToHashedSet());
            string name = uniqueNameGenerator.GetNextName("_NavigationSwitch");
            var navigationSwitch = (GraphicObject)propertyObjectFactory.CreatePropertyObject(ObjectType.GraphicObject, "NavigationSwitch", name, null);
            navigationSwitch.UniqueId = Guid.NewGuid();
            navigationSwitch.Options = GetSystemObjectEditOption(name);
            // NavigationId stores the caller's objectId; it is the only per-target value set on
            // the switch.
            navigationSwitch.SetValue("NavigationId", objectId);
            ModifyNavigationSwitchPropertiesRelatedToNavigationType(navigationSwitch, masterScreen.MasterScreenType, false);

            return navigationSwitch;
        }

        /// <summary>
        /// Unlike CreateNavigationSwitch, the name is the fixed "_BackSwitch" and is not made
        /// unique. Passing isBackSwitch true keeps an Icon back switch's Vertical value unchanged.
        /// </summary>
        internal static PropertyObject CreateBackNavigationSwitch(IPropertyObjectFactory propertyObjectFactory, NavigationType navigationType)
        {
            if (propertyObjectFactory == null)
            {
                throw new ArgumentNullException("propertyObjectFactory");
            }

            var backSwitch = (GraphicObject)propertyObjectFactory.CreatePropertyObject(ObjectType.GraphicObject, "NavigationSwitch", "_BackSwitch", null);
            backSwitch.UniqueId = Guid.NewGuid();
            backSwitch.Options = GetSystemObjectEditOption("_BackSwitch");
            backSwitch.SetValue("Text", "<<");
            ModifyNavigationSwitchPropertiesRelatedToNavigationType(backSwitch, navigationType, true);

            return backSwitch;
        }

        /// <summary>
        /// Throws if navigationSwitch is null. Besides the first build, this can be called on an
        /// existing switch to restyle it for another navigation type.
        /// </summary>
        internal static void ModifyNavigationSwitchPropertiesRelatedToNavigationType(GraphicObject navigationSwitch, NavigationType navigationType, bool isBackSwitch)
        {
            if (navigationSwitch == null)
            {
                throw new ArgumentNullException("navigationSwitch");
            }

            // Only Left and Icon are handled. Slide, Blank or any other type throws,
            // so callers must not create navigation switches for those layouts.
            switch (navigationType)
            {
                case NavigationType.Left:
                    navigationSwitch.SetValue("Vertical", false);
                    navigationSwitch.SetValue("ObjectAlignment.Horizontal", ObjectAlignmentH.Right);
                    // Left switches lie flat, sit on the right and have no margin; Icon
                    // switches are centred with a 10-unit margin on all four sides.
                    SetMarginNavigationProperties(navigationSwitch, 0);
                    break;
                case NavigationType.Icon:
                    // Under Icon, only non-back switches are made vertical. Under Left, every
                    // switch, back switch included, is set horizontal.
                    if (!isBackSwitch)
                    {
                        navigationSwitch.SetValue("Vertical", true);
                    }

                    navigationSwitch.SetValue("ObjectAlignment.Horizontal", ObjectAlignmentH.Center);
                    SetMarginNavigationProperties(navigationSwitch, SwitchValue);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("navigationType", navigationType, null);
            }
        }

        /// <summary>
        /// Writes the same value to all four margin sides; a value of 0 clears any margin the
        /// factory default gave.
        /// </summary>
        private static void SetMarginNavigationProperties(PropertyObject navigationSwitch, int value)
        {
            navigationSwitch.SetValue("Margin.Left", value);
            navigationSwitch.SetValue("Margin.Right", value);
            navigationSwitch.SetValue("Margin.Top", value);
            navigationSwitch.SetValue("Margin.Bottom", value);
        }

        #endregion

        /// <summary>
        /// Maps a system object name to its edit rights. Most names get move and resize, the three
        /// bottom switches also get property editing, ScrollViewer1 can only be resized, and the
        /// header, footer and content view box canvases also accept drag-over. Matching is exact
        /// and case-sensitive, and null or unknown names get None.
        /// </summary>
        internal static GraphicObjectEditOption GetSystemObjectEditOption(string systemGraphicObjName)
        {
            switch (systemGraphicObjName)
            {
                case "_ToggleSwitch":
                case "F1":
                case "Body1":
                case "_LeftGrid":
                case "_StackPanel":
                case "_BackSwitch":
                case "_MainScreen":
                case "NavigationSwitch":
                case "Blank1":
                    return GraphicObjectEditOption.CanMove | GraphicObjectEditOption.CanResize;
                case "S_Home":
                case "S_Next":
                case "S_Prev":
                    return GraphicObjectEditOption.CanMove | GraphicObjectEditOption.CanResize | GraphicObjectEditOption.CanEditProperties;
                case "ScrollViewer1":
                    return GraphicObjectEditOption.CanResize;
                case "_HeaderCanvas":
                case "_FooterCanvas":
                case "_ContentViewBox":
                    return GraphicObjectEditOption.CanMove | GraphicObjectEditOption.CanResize | GraphicObjectEditOption.CanDragOver;
                default:
                    // This prefix check is what gives generated navigation switch names move and
                    // resize rights. The literal "NavigationSwitch" case above only matches that
                    // exact name, which has no leading underscore.
                    if (systemGraphicObjName != null && systemGraphicObjName.StartsWith("_NavigationSwitch", StringComparison.Ordinal))
                    {
                        return GraphicObjectEditOption.CanMove | GraphicObjectEditOption.CanResize;
                    }

                    return GraphicObjectEditOption.None;
            }
        }

        #endregion
    }
}
