/*
 * Maintains a master screen laid out with left navigation. The navigation switches sit in a stack
 * panel inside the main screen's left grid, and a back switch named "_BackSwitch" may sit at
 * position 0. Add, remove and reorder shift caller indices by one when that back switch is
 * present, so callers count only real switches. Parent and child conversion toggles the back
 * switch and the left expander. A change of navigation type removes the left-only objects, moves
 * or records the switches, sets MasterScreenType, and for Icon and Slide hands the parent/child
 * conversion to the new type's modifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Bellero.Shared;
using Bellero.Shared.Extensions;

namespace Domain.Core.ScreenDesign.Internals
{
    internal class LeftModifier : MasterScreenModifier
    {
        public LeftModifier(MasterScreen masterScreen, StoreInfo storeInfo, IPropertyObjectFactory propertyObjectFactory) : base(masterScreen, storeInfo, propertyObjectFactory)
        {
        }

        /// <summary>
        /// Only screens and folders can become switches. The new switch is created for the item's
        /// "ScreenID" and then placed and filled by AddNavigationSwitch.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection AddChildItem(PropertyObject childItem, int index)
        {
            if (childItem == null)
            {
                throw Exceptions.ArgumentNull(nameof(childItem));
            }

            if (childItem.Type != ObjectType.Screen && childItem.Type != ObjectType.Folder)
            {
                throw Exceptions.ArgumentInvalid(nameof(childItem), "object type should be screen or folder");
            }

            var navigationSwitch = SystemObjectFactory.CreateNavigationSwitch(MasterScreen, PropertyObjectFactory, (int)childItem.GetValue("ScreenID"));
            return AddNavigationSwitch(navigationSwitch, childItem, index);
        }

        /// <summary>
        /// Inserts the switch and copies the item's label, icon, security level and id onto it.
        /// Returns one Add change. Example: with a back switch and three switches (4 children),
        /// index 2 becomes 3 and the new switch lands after the second real switch. A negative
        /// index, or one that reaches past the last child, appends instead.
        /// </summary>
        private ScreenNavigationChangeInfoCollection AddNavigationSwitch(PropertyObject navigationSwitch, PropertyObject addedItem, int index)
        {
            var stackPanel = GetStackPanel();
            var backSwitch = stackPanel.Children["_BackSwitch"];
            var i = index;
            // A negative index is left unshifted so it still falls into the append branch.
            if (backSwitch != null && index >= 0) i++;
            if (i < 0 || i >= stackPanel.Children.Count)
            {
                stackPanel.Children.Add(navigationSwitch);
            }
            else
            {
                stackPanel.Children.Insert(i, navigationSwitch);
            }

            UpdateNavigationSwitchAllScreenRelatedProperty(navigationSwitch, addedItem);

            var listChange = new ChangeInfo(navigationSwitch.Type, navigationSwitch.SubType, navigationSwitch.UniqueId, navigationSwitch.Name, MasterScreen.UniqueId);
            var changes = CreateChanges();
            changes.Add(ChangeType.Add, listChange, navigationSwitch);

            return changes;
        }

        /// <summary>
        /// Looks up the switch by its navigation id, detaches it from the stack panel and reports
        /// it as a Delete change owned by the master screen.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection RemoveChildItem(int id)
        {
            var navigationSwitch = MasterScreen.GetNavigationSwitchById(id);
            GetStackPanel().Children.Remove(navigationSwitch);

            var listChange = new ChangeInfo(navigationSwitch.Type, navigationSwitch.SubType, navigationSwitch.UniqueId, navigationSwitch.Name, MasterScreen.UniqueId);
            var changes = CreateChanges();
            return changes.Add(ChangeType.Delete, listChange, navigationSwitch);
        }

        /// <summary>
        /// Used when this master screen is top level. Drops any back switch and makes sure the main
        /// screen has a left expander ("_ToggleSwitch"). No change entries are produced either way.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection ConvertMasterScreenAsParent()
        {
            var stackPanel = GetStackPanel();
            var backSwitch = stackPanel.Children["_BackSwitch"];
            if (backSwitch != null) stackPanel.Children.Remove(backSwitch);

            var screen = GetMainScreen();
            var leftExpander = screen.Children["_ToggleSwitch"];
            // Returning here keeps a second expander from being added when one already exists.
            if (leftExpander != null) return ScreenNavigationChangeInfoCollection.Empty;

            leftExpander = SystemObjectFactory.CreateLeftExpander(PropertyObjectFactory);
            screen.Children.Add(leftExpander);

            return ScreenNavigationChangeInfoCollection.Empty;
        }

        /// <summary>
        /// Used when this master screen sits under a parent of the same type. Puts a back switch
        /// first in the stack panel if there is none, then removes the left expander. This is the
        /// mirror of ConvertMasterScreenAsParent.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection ConvertMasterScreenAsChild()
        {
            var stackPanel = GetStackPanel();
            var backSwitch = stackPanel.Children["_BackSwitch"];
            if (backSwitch == null)
            {
                backSwitch = SystemObjectFactory.CreateBackNavigationSwitch(PropertyObjectFactory, MasterScreen.MasterScreenType);
                stackPanel.Children.Insert(0, backSwitch);
            }

            RemoveLeftExpander();

            return ScreenNavigationChangeInfoCollection.Empty;
        }

        /// <summary>
        /// Follows a screen id change by retargeting the switch that pointed at oldId. Nothing
        /// happens if no switch is found.
        /// </summary>
        public override void ModifyOnChangeId(int newId, int oldId)
        {
            var navigationSwitch = MasterScreen.GetNavigationSwitchById(oldId);
            navigationSwitch?.SetValue("NavigationId", newId);
        }

        /// <summary>
        /// newIndex counts real switches only, so the back switch pushes the target up by one.
        /// Example: newIndex 0 with a back switch gives toIndex 1, just below the back switch.
        /// Moving to the current position is a no-op.
        /// </summary>
        public override void ModifyChildIndex(int newIndex, int childId)
        {
            var backSwitch = GetStackPanel().Children["_BackSwitch"];
            var toIndex = newIndex;
            if (backSwitch != null)
            {
                toIndex++;
            }

            var childItem = MasterScreen.GetNavigationSwitchById(childId);
            var parent = childItem.Parent;
            var fromIndex = parent.Children.IndexOf(childItem);
            if (fromIndex == toIndex) return;

            // Removing before inserting means toIndex is applied to the list with the item taken
            // out.
            parent.Children.RemoveAt(fromIndex);
            parent.Children.Insert(toIndex, childItem);
        }

        /// <summary>
        /// Shifts every real switch's NavigationId by changeIdsBy, with a missing id read as 0.
        /// Example: id 4 and changeIdsBy 10 give 14. The back switch keeps its value.
        /// </summary>
        public override void UpdateAllNavigationIDs(int changeIdsBy)
        {
            foreach (var navigationSwitch in GetNavigationSwitches())
            {
                if (navigationSwitch.Name == "_BackSwitch") continue;

                var navigationId = navigationSwitch.GetValueOrDefault("NavigationId", 0);
                navigationSwitch.SetValue("NavigationId", (navigationId + changeIdsBy));
            }
        }

        private void RemoveLeftGrid()
        {
            var leftGrid = GetLeftGrid();
            leftGrid?.Parent.Children.Remove(leftGrid);
        }

        private void RemoveLeftExpander()
        {
            var leftExpander = GetLeftExpander();
            leftExpander?.Parent.Children.Remove(leftExpander);
        }

        /// <summary>
        /// Returns the live child collection of the stack panel, so it includes the back switch
        /// when present.
        /// </summary>
        internal PropertyObjectCollection GetNavigationSwitches()
        {
            return GetStackPanel().Children;
        }

        /// <summary>
        /// Dotted names are paths from the master screen down through nested children. Callers
        /// treat a null result as absent.
        /// </summary>
        private PropertyObject GetStackPanel()
        {
            return MasterScreen.Children["_MainScreen._LeftGrid._StackPanel"];
        }

        private PropertyObject GetLeftGrid()
        {
            return MasterScreen.Children["_MainScreen._LeftGrid"];
        }

        private PropertyObject GetLeftExpander()
        {
            return MasterScreen.Children["_MainScreen._ToggleSwitch"];
        }

        /// <summary>
        /// Left to Left needs no work. Any value the switch does not list throws. folderChildren is
        /// not used by this type.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection ModifyOnChangeNavigationType(NavigationType toType, NavigationType? parentNavigationType, IList<PropertyObject> folderChildren)
        {
            switch (toType)
            {
                case NavigationType.Left:
                    return ScreenNavigationChangeInfoCollection.Empty;
                case NavigationType.Icon:
                    return ChangeLeftToIconNavigation(parentNavigationType);
                case NavigationType.Slide:
                    return ChangeLeftToSlideNavigation(parentNavigationType);
                case NavigationType.Blank:
                    return ChangeLeftToBlankNavigation();
                default:
                    throw new ArgumentOutOfRangeException(nameof(toType), toType, null);
            }
        }

        /// <summary>
        /// The switches are captured before the left grid is removed so they can still be reached
        /// afterwards. Each one is restyled for icon layout, with the back switch flagged, and
        /// moved into the new scroll viewer's "Body1" grid. The Icon modifier then runs the child
        /// conversion when the parent is also Icon, otherwise the parent conversion.
        /// </summary>
        private ScreenNavigationChangeInfoCollection ChangeLeftToIconNavigation(NavigationType? parentNavigationType)
        {
            var navigationSwitches = GetNavigationSwitches();
            RemoveLeftNavigationSpecificObjects();

            var newScreen = SystemObjectFactory.CreateScrollViewerWithUniformGrid(PropertyObjectFactory);
            var uniform = newScreen.Children["Body1"];
            foreach (var navigationSwitch in navigationSwitches)
            {
                SystemObjectFactory.ModifyNavigationSwitchPropertiesRelatedToNavigationType((GraphicObject)navigationSwitch, NavigationType.Icon, navigationSwitch.Name == "_BackSwitch");
                uniform.Children.Add(navigationSwitch);
            }

            GetMainScreen().Children.Add(newScreen);
            MasterScreen.MasterScreenType = NavigationType.Icon;

            var newModifier = new IconModifier(MasterScreen, StoreInfo, PropertyObjectFactory);
            return parentNavigationType == NavigationType.Icon ? newModifier.ConvertMasterScreenAsChild() : newModifier.ConvertMasterScreenAsParent();
        }

        /// <summary>
        /// Builds a slide component whose ContentIdList holds the NavigationId of each real switch
        /// in stack order. Each switch is reported as deleted. The initial screen id, read from
        /// frame "F1" before that frame is removed, becomes the slide's current index. Example:
        /// switches with ids 5, 7 and 9 give ContentIdList [5, 7, 9].
        /// </summary>
        private ScreenNavigationChangeInfoCollection ChangeLeftToSlideNavigation(NavigationType? parentNavigationType)
        {
            var changes = CreateChanges();
            var navigationSwitches = GetNavigationSwitches();

            const string blank1ChildName = "F1";
            var blankGrid = GetBlankGrid();
            var frame1 = blankGrid.Children[blank1ChildName];
            int currentScreenId = (int)frame1.GetValue("ScreenId");
            blankGrid.Children.Remove(frame1);

            RemoveLeftNavigationSpecificObjects();

            // If the created component has no list-typed ContentIdList, no ids are copied and no
            // Delete changes are recorded.
            var slideComponent = SystemObjectFactory.CreateContentDisplayOrSlideContentDisplay(PropertyObjectFactory, NavigationType.Slide);
            var contentIdList = slideComponent.GetValue("ContentIdList") as IListProperty;
            if (contentIdList != null)
            {
                foreach (var navigationSwitch in navigationSwitches)
                {
                    if (navigationSwitch.Name == "_BackSwitch") continue;

                    // A placeholder element is appended first, then overwritten through the
                    // indexed path, e.g. "ContentIdList.2" for the third switch.
                    contentIdList.Add(1);
                    slideComponent.SetValue($"{"ContentIdList"}.{contentIdList.Count - 1}", navigationSwitch.GetValue("NavigationId"));

                    changes.Add(ChangeType.Delete, new ChangeInfo(navigationSwitch.Type, navigationSwitch.SubType, navigationSwitch.UniqueId, navigationSwitch.Name, MasterScreen.UniqueId), navigationSwitch);
                }
            }

            // The slide goes first in the blank grid, the slot the removed "F1" frame was read
            // from.
            GetBlankGrid().Children.Insert(0, slideComponent);

            MasterScreen.MasterScreenType = NavigationType.Slide;

            // The new type is set before the Slide modifier is created, so that modifier works on
            // a screen already marked as Slide.
            var newModifier = new SlideModifier(MasterScreen, StoreInfo, PropertyObjectFactory);
            newModifier.UpdateCurrentIndex(currentScreenId);
            var changeInfo = parentNavigationType == NavigationType.Slide ? newModifier.ConvertMasterScreenAsChild() : newModifier.ConvertMasterScreenAsParent();
            changes.AddRange(changeInfo);

            return changes;
        }

        /// <summary>
        /// Delete changes are gathered before the left grid is removed, while the switches are
        /// still reachable. Unlike Icon and Slide, no parent/child conversion follows.
        /// </summary>
        private ScreenNavigationChangeInfoCollection ChangeLeftToBlankNavigation()
        {
            var changes = CreateChanges();

            var navigationSwitches = GetNavigationSwitches();
            foreach (var navigationSwitch in navigationSwitches)
            {
                if (navigationSwitch.Name == "_BackSwitch") continue;

                changes.Add(ChangeType.Delete, new ChangeInfo(navigationSwitch.Type, navigationSwitch.SubType, navigationSwitch.UniqueId, navigationSwitch.Name, MasterScreen.UniqueId), navigationSwitch);
            }

            RemoveLeftNavigationSpecificObjects();

            MasterScreen.MasterScreenType = NavigationType.Blank;
            return changes;
        }

        /// <summary>
        /// Removes the left grid, which holds the stack panel and its switches, together with the
        /// expander.
        /// </summary>
        private void RemoveLeftNavigationSpecificObjects()
        {
            RemoveLeftGrid();
            RemoveLeftExpander();
        }
    }
}
