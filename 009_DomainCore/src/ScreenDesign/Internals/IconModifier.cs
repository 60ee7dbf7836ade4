/*
 * Keeps an icon-style master screen consistent as navigation entries are added, removed, reordered
 * or renumbered. The entries are navigation switches held in a uniform grid inside a scroll
 * canvas. The grid's Rows, Columns, Height and Width follow the screens folder's Icon.NumberOfRows
 * and Icon.NumberOfColumns settings and the target resolution. After each size change the scroll
 * canvas's scroll area is copied from the grid. Conversions to parent or child form, and to left,
 * slide or blank navigation, restructure the screen's objects. Each mutating public method returns
 * a change collection describing the objects it added or deleted.
 */
using System;
using System.Collections.Generic;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign.Internals
{
    internal class IconModifier : MasterScreenModifier
    {
        /// <summary>
        /// Name of the column count setting inside the screens folder's Icon group
        /// ("Icon.NumberOfColumns").
        /// </summary>
        internal const string NumberOfColumns = nameof(NumberOfColumns);

        public IconModifier(MasterScreen masterScreen, StoreInfo storeInfo, IPropertyObjectFactory propertyObjectFactory)
            : base(masterScreen, storeInfo, propertyObjectFactory)
        {
        }

        /// <summary>
        /// Accepts only screens or folders. It builds a navigation switch from the item's ScreenID
        /// value and places it in the grid. A null or other-typed item throws before anything
        /// changes.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection AddChildItem(PropertyObject childItem, int index)
        {
            if (childItem == null)
            {
                throw Exceptions.ArgumentNull("childItem");
            }

            if (childItem.Type != ObjectType.Screen && childItem.Type != ObjectType.Folder)
            {
                throw Exceptions.ArgumentInvalid("childItem", "object type should be screen or folder");
            }

            PropertyObject navigationSwitch = SystemObjectFactory.CreateNavigationSwitch(this.MasterScreen, this.PropertyObjectFactory, (int)childItem.GetValue("ScreenID"));
            return this.AddNavigationSwitch(navigationSwitch, childItem, index);
        }

        /// <summary>
        /// The grid is grown before the insert, so a full grid gains its extra row first. Scroll
        /// sizes are synced afterwards, and one Add change for the new switch is returned.
        /// </summary>
        private ScreenNavigationChangeInfoCollection AddNavigationSwitch(PropertyObject navigationSwitch, PropertyObject addedItem, int index)
        {
            PropertyObject uniformGrid = this.GetUniformGrid();
            this.UpdateHeightBeforeAdding();

            PropertyObject backNavigationSwitch = uniformGrid.Children["_BackSwitch"];

            // A non-negative caller index counts only real entries, so it is shifted past a back
            // switch at slot 0. For example, index 2 with a back switch present becomes 3. A
            // negative index is left alone and means append.
            int addIndex = index;
            // If there is a back navigation switch, it should be the first child.
            // In this case, increase the index by 1.
            if (backNavigationSwitch != null && index >= 0)
            {
                addIndex += 1;
            }

            // An index at or past the end appends instead of inserting. This avoids an
            // out-of-range insert.
            if (addIndex < 0 || addIndex >= uniformGrid.Children.Count)
            {
                uniformGrid.Children.Add(navigationSwitch);
            }
            else
            {
                uniformGrid.Children.Insert(addIndex, navigationSwitch);
            }

            this.UpdateNavigationSwitchAllScreenRelatedProperty(navigationSwitch, addedItem);
            this.AdjustScrollInnerHeight();

            var changeInfo = new ChangeInfo(navigationSwitch.Type, navigationSwitch.SubType, navigationSwitch.UniqueId, navigationSwitch.Name, this.MasterScreen.UniqueId);
            return this.CreateChanges().Add(ChangeType.Add, changeInfo, navigationSwitch);
        }

        /// <summary>
        /// Adds one row only when the grid is exactly full, Rows × Columns children. For example,
        /// with NumberOfRows 4 and ResolutionY 800 the row height is 200. A 3×4 grid holding 12
        /// children gains 200 in Height and moves to Rows 4.
        /// </summary>
        private void UpdateHeightBeforeAdding()
        {
            int numberOfRows = (int)this.MasterScreen.RootScreensFolder.GetValue("Icon.NumberOfRows");
            // A zero row setting would divide by zero below, so sizing is skipped entirely.
            if (numberOfRows == 0)
            {
                return;
            }

            PropertyObject uniformGrid = this.GetUniformGrid();
            int rows = (int)uniformGrid.GetValue("Rows");
            int cols = (int)uniformGrid.GetValue("Columns");
            int maxChildCount = rows * cols;
            if (uniformGrid.Children.Count != maxChildCount)
            {
                return;
            }

            int? height = (int?)uniformGrid.GetValue("Height");
            // Integer division truncates the row height. For example, 768 / 5 gives 153.
            int rowHeight = PropertyHelper.CurrentTargetResolution.ResolutionY / numberOfRows;
            height = height + rowHeight;
            uniformGrid.SetValue("Height", height);
            rows += 1;
            uniformGrid.SetValue("Rows", rows);
        }

        /// <summary>
        /// Runs after the child has been removed. It drops one row only when exactly a full row's
        /// worth of slots has emptied. For example, Rows 4 and Columns 4 give 16 slots, and 12
        /// remaining children equal 16 − 4. In that case Height shrinks by one row height and Rows
        /// becomes 3.
        /// </summary>
        private void UpdateHeightAfterRemoving()
        {
            int numberOfRows = (int)this.MasterScreen.RootScreensFolder.GetValue("Icon.NumberOfRows");
            if (numberOfRows == 0)
            {
                return;
            }

            PropertyObject uniformGrid = this.GetUniformGrid();
            int rows = (int)uniformGrid.GetValue("Rows");
            int cols = (int)uniformGrid.GetValue("Columns");
            int occupiedChildCount = rows * cols;
            int remainingChildCount = uniformGrid.Children.Count;
            int maxChildCount = occupiedChildCount - cols;
            if (remainingChildCount != maxChildCount)
            {
                return;
            }

            var height = (int)uniformGrid.GetValue("Height");
            height -= PropertyHelper.CurrentTargetResolution.ResolutionY / numberOfRows;
            uniformGrid.SetValue("Height", height);
            rows -= 1;
            uniformGrid.SetValue("Rows", rows);
        }

        /// <summary>
        /// Responds to a change of the visible row setting. It resizes the grid to its current
        /// Rows, then refreshes the scroll area.
        /// </summary>
        private void UpdateVisibleNumberOfRows()
        {
            this.UpdateNumberOfRows();
            this.AdjustScrollInnerHeight();
        }

        /// <summary>
        /// Responds to a change of the column setting. It recomputes Rows, Columns and size from
        /// the child count, then refreshes the scroll area.
        /// </summary>
        private void UpdateVisibleNumberOfColumns()
        {
            this.UpdateNumberOfColumns();
            this.AdjustScrollInnerHeight();
        }

        /// <summary>
        /// Removes the S_Home object from the main screen and returns its Delete change info with
        /// the object. It returns (null, null) when there is none, so callers test the object
        /// before recording.
        /// </summary>
        private (ChangeInfo changeInfo, PropertyObject removedItem) RemoveMenuInChild()
        {
            PropertyObject mainScreen = this.GetMainScreen();

            PropertyObject homeMenu = mainScreen.Children["S_Home"];
            if (homeMenu == null)
            {
                return (null, null);
            }

            mainScreen.Children.Remove(homeMenu);

            var changeInfo = new ChangeInfo(homeMenu.Type, homeMenu.SubType, homeMenu.UniqueId, homeMenu.Name, this.MasterScreen.UniqueId);
            return (changeInfo, homeMenu);
        }

        private PropertyObject GetScrollCanvas()
        {
            return this.MasterScreen.Children["_MainScreen.ScrollViewer1"];
        }

        /// <summary>
        /// Copies the grid's Height and Width into the scroll canvas's scroll area. It must follow
        /// every grid resize, or the scrollable region no longer matches the grid.
        /// </summary>
        private void AdjustScrollInnerHeight()
        {
            PropertyObject uniformGrid = this.GetUniformGrid();
            PropertyObject scrollCanvas = this.GetScrollCanvas();
            scrollCanvas.SetValue("ScrollAreaHeight", uniformGrid.GetValue("Height"));
            scrollCanvas.SetValue("ScrollAreaWidth", uniformGrid.GetValue("Width"));
        }

        /// <summary>
        /// Rebuilds the layout from scratch. Rows are just enough to hold every child, back switch
        /// included, at the configured column count. Height is that row count times the row height,
        /// and Width is the full horizontal resolution.
        /// </summary>
        private void UpdateNumberOfColumns()
        {
            int numberOfRows = (int)this.MasterScreen.RootScreensFolder.GetValue("Icon.NumberOfRows");
            if (numberOfRows == 0)
            {
                return;
            }

            PropertyObject uniformGrid = this.GetUniformGrid();
            int numberOfColumns = (int)this.MasterScreen.RootScreensFolder.GetValue("Icon.NumberOfColumns");
            int numberOfUsedRows = CalculateNumberOfRows(uniformGrid.Children.Count, numberOfColumns);
            int rowHeight = PropertyHelper.CurrentTargetResolution.ResolutionY / numberOfRows;

            uniformGrid.SetValue("Height", rowHeight * numberOfUsedRows);
            uniformGrid.SetValue("Width", PropertyHelper.CurrentTargetResolution.ResolutionX);
            uniformGrid.SetValue("Rows", numberOfUsedRows);
            uniformGrid.SetValue("Columns", numberOfColumns);
        }

        /// <summary>
        /// Ceiling division with zero guarded. For example, 10 children in 4 columns give 2 full
        /// rows plus a remainder of 2, so 3 rows. 8 children in 4 columns give 2 rows. Zero columns
        /// give 0 rather than a divide-by-zero error.
        /// </summary>
        internal static int CalculateNumberOfRows(int childCount, int numberOfColumns)
        {
            if (numberOfColumns == 0)
            {
                return 0;
            }

            int fullRows = childCount / numberOfColumns;
            if (childCount % numberOfColumns == 0)
            {
                return fullRows;
            }

            return fullRows + 1;
        }

        /// <summary>
        /// Sets Height to the row height times the grid's current Rows, without touching Rows
        /// itself. For example, ResolutionY 800 with NumberOfRows 4 and Rows 3 gives a Height of
        /// 600.
        /// </summary>
        private void UpdateNumberOfRows()
        {
            int numberOfRows = (int)this.MasterScreen.RootScreensFolder.GetValue("Icon.NumberOfRows");
            if (numberOfRows == 0)
            {
                return;
            }

            PropertyObject uniformGrid = this.GetUniformGrid();
            int visibleHeight = (PropertyHelper.CurrentTargetResolution.ResolutionY / numberOfRows) * (int)uniformGrid.GetValue("Rows");
            uniformGrid.SetValue("Height", visibleHeight);
        }

        /// <summary>
        /// Removes the switch whose navigation id matches. It shrinks the grid if a row has
        /// emptied, syncs the scroll area and returns one Delete change.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection RemoveChildItem(int id)
        {
            PropertyObject navigationSwitch = this.MasterScreen.GetNavigationSwitchById(id);
            this.GetUniformGrid().Children.Remove(navigationSwitch);

            this.UpdateHeightAfterRemoving();
            this.AdjustScrollInnerHeight();

            var changeInfo = new ChangeInfo(navigationSwitch.Type, navigationSwitch.SubType, navigationSwitch.UniqueId, navigationSwitch.Name, this.MasterScreen.UniqueId);
            return this.CreateChanges().Add(ChangeType.Delete, changeInfo, navigationSwitch);
        }

        /// <summary>
        /// Recomputes sizing, then drops the back switch, since a parent screen has none. Removing
        /// it is not recorded in the returned changes. A home menu is added and reported only if
        /// S_Home is missing; otherwise the collection comes back without entries.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection ConvertMasterScreenAsParent()
        {
            this.UpdateTargetResolutionRelatedData();

            ScreenNavigationChangeInfoCollection changes = this.CreateChanges();

            PropertyObject uniformGrid = this.GetUniformGrid();

            PropertyObject backNavigationSwitch = uniformGrid.Children["_BackSwitch"];
            if (backNavigationSwitch != null)
            {
                uniformGrid.Children.Remove(backNavigationSwitch);
            }

            PropertyObject mainScreen = this.GetMainScreen();

            PropertyObject homeMenu = mainScreen.Children["S_Home"];
            if (homeMenu != null)
            {
                return changes;
            }

            homeMenu = SystemObjectFactory.CreateMenuButton(this.PropertyObjectFactory);
            mainScreen.Children.Add(homeMenu);

            changes.Add(ChangeType.Add, new ChangeInfo(homeMenu.Type, homeMenu.SubType, homeMenu.UniqueId, homeMenu.Name, this.MasterScreen.UniqueId), homeMenu);
            return changes;
        }

        /// <summary>
        /// Gives the screen child form. If no back switch exists, one is created and inserted at
        /// slot 0, with the grid grown first when full. The S_Home menu is then removed and
        /// reported as a Delete when present. The back switch insertion itself is not reported.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection ConvertMasterScreenAsChild()
        {
            this.UpdateTargetResolutionRelatedData();

            ScreenNavigationChangeInfoCollection changes = this.CreateChanges();

            PropertyObject uniformGrid = this.GetUniformGrid();

            PropertyObject backNavigationSwitch = uniformGrid.Children["_BackSwitch"];
            if (backNavigationSwitch == null)
            {
                backNavigationSwitch = SystemObjectFactory.CreateBackNavigationSwitch(this.PropertyObjectFactory, this.MasterScreen.MasterScreenType);
                this.UpdateHeightBeforeAdding();
                uniformGrid.Children.Insert(0, backNavigationSwitch);
                this.AdjustScrollInnerHeight();
            }

            (ChangeInfo changeInfo, PropertyObject propertyObject) = this.RemoveMenuInChild();
            if (propertyObject == null)
            {
                return changes;
            }

            changes.Add(ChangeType.Delete, changeInfo, propertyObject);
            return changes;
        }

        public override void ModifyOnTargetResolutionChange()
        {
            this.UpdateTargetResolutionRelatedData();
        }

        /// <summary>
        /// Both helpers return early under the same zero-row condition. When they do run,
        /// UpdateNumberOfColumns runs second, so the final Height and Rows come from it. The scroll
        /// sync must come last.
        /// </summary>
        internal void UpdateTargetResolutionRelatedData()
        {
            this.UpdateNumberOfRows();
            this.UpdateNumberOfColumns();
            this.AdjustScrollInnerHeight();
        }

        /// <summary>
        /// Only the two icon settings trigger work. Any other non-empty property name is ignored. A
        /// null or empty name throws.
        /// </summary>
        public override void ModifyOnScreensFolderPropertyChange(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw Exceptions.ArgumentCannotBeEmpty("propertyName");
            }

            switch (propertyName)
            {
                case "Icon.NumberOfRows":
                    this.UpdateVisibleNumberOfRows();
                    break;
                case "Icon.NumberOfColumns":
                    this.UpdateVisibleNumberOfColumns();
                    break;
            }
        }

        private PropertyObject GetUniformGrid()
        {
            return this.MasterScreen.Children["_MainScreen.ScrollViewer1.Body1"];
        }

        /// <summary>
        /// Moves the switch found under oldId to newId by rewriting its NavigationId.
        /// </summary>
        public override void ModifyOnChangeId(int newId, int oldId)
        {
            this.MasterScreen.GetNavigationSwitchById(oldId).SetValue("NavigationId", newId);
        }

        /// <summary>
        /// Like AddNavigationSwitch, newIndex excludes the back switch. For example, newIndex 0
        /// with a back switch becomes 1. The move uses the switch's actual parent collection and
        /// does nothing if the switch is already in place.
        /// </summary>
        public override void ModifyChildIndex(int newIndex, int childId)
        {
            PropertyObject uniformGrid = this.GetUniformGrid();
            PropertyObject backNavigationSwitch = uniformGrid.Children["_BackSwitch"];

            int realIndex = newIndex;
            if (backNavigationSwitch != null)
            {
                realIndex++;
            }

            PropertyObject childItem = this.MasterScreen.GetNavigationSwitchById(childId);
            PropertyObject parent = childItem.Parent;
            int currentIndex = parent.Children.IndexOf(childItem);
            if (currentIndex == realIndex)
            {
                return;
            }

            // Removal comes first so the insert position is applied to the list without the moved
            // item.
            parent.Children.RemoveAt(currentIndex);
            parent.Children.Insert(realIndex, childItem);
        }

        public override void UpdateAllNavigationIDs(int changeIdsBy)
        {
            foreach (PropertyObject navigationSwitch in this.GetNavigationSwitches())
            {
                // Back navigation switch id doesn't change
                if (navigationSwitch.Name == "_BackSwitch")
                {
                    continue;
                }

                // A missing NavigationId counts as 0. For example, id 5 shifted by −1 becomes 4.
                int currentNavigationId = navigationSwitch.GetValueOrDefault("NavigationId", 0);
                navigationSwitch.SetValue("NavigationId", currentNavigationId + changeIdsBy);
            }
        }

        /// <summary>
        /// Returns the grid's live child collection, back switch included, so callers filter
        /// _BackSwitch themselves.
        /// </summary>
        internal PropertyObjectCollection GetNavigationSwitches()
        {
            return this.GetUniformGrid().Children;
        }

        /// <summary>
        /// Icon-to-icon is a no-op with no changes. Any value outside the four handled types
        /// throws.
        /// </summary>
        public override ScreenNavigationChangeInfoCollection ModifyOnChangeNavigationType(NavigationType toType, NavigationType? parentNavigationType, IList<PropertyObject> folderChildren)
        {
            switch (toType)
            {
                case NavigationType.Left:
                    return this.ChangeIconToLeftNavigation(parentNavigationType);
                case NavigationType.Icon:
                    return ScreenNavigationChangeInfoCollection.Empty;
                case NavigationType.Slide:
                    return this.ChangeIconToSlideNavigation(parentNavigationType);
                case NavigationType.Blank:
                    return this.ChangeIconToBlankNavigation();
                default:
                    throw new ArgumentOutOfRangeException(nameof(toType), toType, null);
            }
        }

        /// <summary>
        /// The switch collection is fetched before the icon objects are removed. Each switch, back
        /// switch included, is restyled for left navigation and added to the new stack panel. The
        /// screen is then retyped, and LeftModifier finishes as child or parent depending on the
        /// parent's navigation type.
        /// </summary>
        private ScreenNavigationChangeInfoCollection ChangeIconToLeftNavigation(NavigationType? parentNavigationType)
        {
            ScreenNavigationChangeInfoCollection changes = this.CreateChanges();

            PropertyObjectCollection navigationSwitches = this.GetNavigationSwitches();
            (ChangeInfo changeInfo, PropertyObject removedItem) = this.RemoveIconNavigationSpecificObjects();
            if (removedItem != null)
            {
                changes.Add(ChangeType.Delete, changeInfo, removedItem);
            }

            PropertyObject leftNavigationMenu = SystemObjectFactory.CreateLeftGridWithStackPanel(this.PropertyObjectFactory);
            PropertyObject stackPanel = leftNavigationMenu.Children["_StackPanel"];
            foreach (PropertyObject navigationSwitch in navigationSwitches)
            {
                SystemObjectFactory.ModifyNavigationSwitchPropertiesRelatedToNavigationType((GraphicObject)navigationSwitch, NavigationType.Left, navigationSwitch.Name == "_BackSwitch");
                stackPanel.Children.Add(navigationSwitch);
            }

            this.GetMainScreen().Children.Add(leftNavigationMenu);

            this.MasterScreen.MasterScreenType = NavigationType.Left;

            var leftModifier = new LeftModifier(this.MasterScreen, this.StoreInfo, this.PropertyObjectFactory);

            ScreenNavigationChangeInfoCollection screenNavigationChanges = parentNavigationType == NavigationType.Left
                ? leftModifier.ConvertMasterScreenAsChild()
                : leftModifier.ConvertMasterScreenAsParent();

            changes.AddRange(screenNavigationChanges);

            return changes;
        }

        /// <summary>
        /// Removes the scroll canvas and then the home menu, returning only the home menu's change.
        /// The canvas removal is not reported. When no scroll canvas exists, nothing is removed and
        /// (null, null) is returned.
        /// </summary>
        private (ChangeInfo changeInfo, PropertyObject removedItem) RemoveIconNavigationSpecificObjects()
        {
            PropertyObject mainScreen = this.GetMainScreen();

            PropertyObject scrollCanvas = this.GetScrollCanvas();
            if (scrollCanvas == null)
            {
                return (null, null);
            }

            mainScreen.Children.Remove(scrollCanvas);

            return this.RemoveMenuInChild();
        }

        /// <summary>
        /// The screen id is read from the blank grid's F1 child before F1 is removed. This is later
        /// handed to SlideModifier.UpdateCurrentIndex. Every non-back switch becomes one
        /// ContentIdList entry and is reported as deleted.
        /// </summary>
        private ScreenNavigationChangeInfoCollection ChangeIconToSlideNavigation(NavigationType? parentNavigationType)
        {
            ScreenNavigationChangeInfoCollection changes = this.CreateChanges();

            PropertyObjectCollection navigationSwitches = this.GetNavigationSwitches();
            PropertyObject blankGrid = this.GetBlankGrid();

            PropertyObject blankNavigationSwitch = blankGrid.Children["F1"];
            int screenId = (int)blankNavigationSwitch.GetValue("ScreenId");
            blankGrid.Children.Remove(blankNavigationSwitch);

            (ChangeInfo changeInfo, PropertyObject removedItem) = this.RemoveIconNavigationSpecificObjects();
            if (removedItem != null)
            {
                changes.Add(ChangeType.Delete, changeInfo, removedItem);
            }

            PropertyObject contentDisplaySlideNavigationMenu = SystemObjectFactory.CreateContentDisplayOrSlideContentDisplay(this.PropertyObjectFactory, NavigationType.Slide);
            var contentIdList = contentDisplaySlideNavigationMenu.GetValue("ContentIdList") as IListProperty;
            if (contentIdList != null)
            {
                foreach (PropertyObject navigationSwitch in navigationSwitches)
                {
                    // back navigation switch should not be included
                    if (navigationSwitch.Name == "_BackSwitch")
                    {
                        continue;
                    }

                    // A placeholder element is appended first. Its last slot, at Count − 1, is
                    // then overwritten with the switch's NavigationId through the indexed property
                    // path.
                    contentIdList.Add(1);
                    contentDisplaySlideNavigationMenu.SetValue($"{"ContentIdList"}.{contentIdList.Count - 1}", navigationSwitch.GetValue("NavigationId"));

                    changes.Add(
                        ChangeType.Delete,
                        new ChangeInfo(navigationSwitch.Type, navigationSwitch.SubType, navigationSwitch.UniqueId, navigationSwitch.Name, this.MasterScreen.UniqueId),
                        navigationSwitch);
                }
            }

            // The slide display is placed at slot 0 of the blank grid. The screen type is then set
            // to Slide before SlideModifier runs its conversion.
            this.GetBlankGrid().Children.Insert(0, contentDisplaySlideNavigationMenu);

            this.MasterScreen.MasterScreenType = NavigationType.Slide;

            var slideModifier = new SlideModifier(this.MasterScreen, this.StoreInfo, this.PropertyObjectFactory);
            slideModifier.UpdateCurrentIndex(screenId);

            ScreenNavigationChangeInfoCollection screenNavigationChanges = parentNavigationType == NavigationType.Slide
                ? slideModifier.ConvertMasterScreenAsChild()
                : slideModifier.ConvertMasterScreenAsParent();

            changes.AddRange(screenNavigationChanges);

            return changes;
        }

        /// <summary>
        /// Reports every non-back switch as deleted and strips the icon-specific objects. It then
        /// retypes the screen as Blank, with no replacement navigation created.
        /// </summary>
        private ScreenNavigationChangeInfoCollection ChangeIconToBlankNavigation()
        {
            ScreenNavigationChangeInfoCollection changes = this.CreateChanges();

            foreach (PropertyObject navigationSwitch in this.GetNavigationSwitches())
            {
                // back navigation switch doesn't exist in blank screen
                if (navigationSwitch.Name == "_BackSwitch")
                {
                    continue;
                }

                changes.Add(ChangeType.Delete,
                    new ChangeInfo(navigationSwitch.Type, navigationSwitch.SubType, navigationSwitch.UniqueId, navigationSwitch.Name, this.MasterScreen.UniqueId),
                    navigationSwitch);
            }

            (ChangeInfo changeInfo, PropertyObject removedItem) = this.RemoveIconNavigationSpecificObjects();
            if (removedItem != null)
            {
                changes.Add(ChangeType.Delete, changeInfo, removedItem);
            }

            this.MasterScreen.MasterScreenType = NavigationType.Blank;

            return changes;
        }
    }
}
