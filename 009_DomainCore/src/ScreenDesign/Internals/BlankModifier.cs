/*
 * Converts a master screen with Blank navigation into Left, Icon or Slide navigation and returns
 * the resulting changes. ModifyOnChangeNavigationType picks a path by target type. Each path edits
 * the screen's element tree and sets MasterScreen.MasterScreenType. It then hands the work to a
 * new LeftModifier, IconModifier or SlideModifier, which adds the folder children in order and
 * converts the master screen as a child or as a parent. The changes from every step go into one
 * collection from CreateChanges.
 */
using System;
using System.Collections.Generic;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign.Internals;

internal class BlankModifier : MasterScreenModifier
{
    public BlankModifier(MasterScreen masterScreen, StoreInfo storeInfo, IPropertyObjectFactory propertyObjectFactory)
        : base(masterScreen, storeInfo, propertyObjectFactory)
    {
    }

    /// <summary>
    /// Does nothing, as do ModifyChildIndex and UpdateAllNavigationIDs below.
    /// </summary>
    public override void ModifyOnChangeId(int newId, int oldId)
    {
    }

    public override void ModifyChildIndex(int newIndex, int childId)
    {
    }

    public override void UpdateAllNavigationIDs(int changeIdsBy)
    {
    }

    public override ScreenNavigationChangeInfoCollection ModifyOnChangeNavigationType(NavigationType toType, NavigationType? parentNavigationType, IList<PropertyObject> folderChildren)
    {
        // Blank to Blank returns the empty collection without touching the screen. Any value
        // outside the four named types throws ArgumentOutOfRangeException.
        switch (toType)
        {
            case NavigationType.Left:
            case NavigationType.Icon:
                return ChangeBlankToLeftOrIconNavigation(toType, parentNavigationType, folderChildren);
            case NavigationType.Slide:
                return ChangeBlankToSlideNavigation(parentNavigationType, folderChildren);
            case NavigationType.Blank:
                return ScreenNavigationChangeInfoCollection.Empty;
            default:
                throw new ArgumentOutOfRangeException(nameof(toType), toType, null);
        }
    }

    /// <summary>
    /// The second switch must cover the same cases as the first. Its throw is reached only if the
    /// two disagree, and by then the canvas is already on the main screen.
    /// </summary>
    private ScreenNavigationChangeInfoCollection ChangeBlankToLeftOrIconNavigation(NavigationType toType, NavigationType? parentNavigationType, IList<PropertyObject> folderChildren)
    {
        var allChanges = CreateChanges();

        PropertyObject leftAreaCanvas;

        switch (toType)
        {
            case NavigationType.Left:
                leftAreaCanvas = SystemObjectFactory.CreateLeftGridWithStackPanel(PropertyObjectFactory);
                break;
            case NavigationType.Icon:
                leftAreaCanvas = SystemObjectFactory.CreateScrollViewerWithUniformGrid(PropertyObjectFactory);
                break;
            default:
                throw Exceptions.ArgumentInvalid(nameof(toType), "only Left and Icon is supported");
        }

        // Add LeftArea or ScrollViewer with Uniform grid
        var mainGridChildren = GetMainScreen().Children;
        // Appended after the main screen's existing children.
        mainGridChildren.Add(leftAreaCanvas);

        // Set before the modifier is built and before any child is added, so the type already
        // reads Left or Icon during those calls.
        MasterScreen.MasterScreenType = toType;

        IMasterScreenModifier iconModifier;
        switch (toType)
        {
            case NavigationType.Left:
                iconModifier = new LeftModifier(MasterScreen, StoreInfo, PropertyObjectFactory);
                break;
            case NavigationType.Icon:
                iconModifier = new IconModifier(MasterScreen, StoreInfo, PropertyObjectFactory);
                break;
            default:
                throw Exceptions.ArgumentInvalid(nameof(toType), "only Left and Icon is supported");
        }

        var index = 0;
        foreach (var child in folderChildren)
        {
            // The index counts from 0 in folderChildren order: three children go to 0, 1 and 2,
            // and their changes are appended in that order.
            var addChildChangeInfo = iconModifier.AddChildItem(child, index++);
            allChanges.AddRange(addChildChangeInfo);
        }

        // Child conversion happens only when the parent uses the same navigation type. A null
        // parent type, or a different one such as an Icon screen under a Left parent, converts as
        // parent.
        var convertMasterScreen = parentNavigationType == toType
            ? iconModifier.ConvertMasterScreenAsChild()
            : iconModifier.ConvertMasterScreenAsParent();

        allChanges.AddRange(convertMasterScreen);

        return allChanges;
    }

    private ScreenNavigationChangeInfoCollection ChangeBlankToSlideNavigation(NavigationType? parentNavigationType, IList<PropertyObject> folderChildren)
    {
        var allChanges = CreateChanges();

        var blankGrid = GetBlankGrid();

        var navSwitch = blankGrid.Children[Constants.F1];

        // Read before the switch is removed, because that switch is the only source of the current
        // slide. The unboxing cast throws if the value is null or not an int.
        var currentSlideIndex = (int)navSwitch.GetValue(Constants.ScreenId);

        // Remove the navigation switch F1
        blankGrid.Children.Remove(navSwitch);

        // Add SlideContentDisplay
        var slideContentDisplay = SystemObjectFactory.CreateContentDisplayOrSlideContentDisplay(PropertyObjectFactory, NavigationType.Slide);
        // Inserted at index 0, so it comes first among the blank grid's children.
        GetBlankGrid().Children.Insert(0, slideContentDisplay);

        MasterScreen.MasterScreenType = NavigationType.Slide;

        var iconModifier = new SlideModifier(MasterScreen, StoreInfo, PropertyObjectFactory);

        // Loop through all>> Add Child
        var index = 0;
        foreach (var child in folderChildren)
        {
            var addChildChangeInfo = iconModifier.AddChildItem(child, index++);
            allChanges.AddRange(addChildChangeInfo);
        }

        // Called after every child is added, with the screen id taken from the removed switch.
        iconModifier.UpdateCurrentIndex(currentSlideIndex);

        // Same rule as for Left and Icon: child conversion happens only under a Slide parent.
        var convertMasterScreen = parentNavigationType == NavigationType.Slide
            ? iconModifier.ConvertMasterScreenAsChild()
            : iconModifier.ConvertMasterScreenAsParent();

        allChanges.AddRange(convertMasterScreen);

        return allChanges;
    }
}
