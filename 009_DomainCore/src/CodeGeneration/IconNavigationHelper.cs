/*
 * Merges an icon-navigation child screen into its parent. The child's main scroll viewer and most
 * of its system operations move into the parent. The parent's folder switch is pointed at the
 * moved viewer's new name, and a back-switch operation and the folder's conditional expressions
 * are added. The rename in MoveChildScrollViewerToParentMasterScreen and the switch change both
 * build the name "ScrollViewer1" plus the child's UniqueId, so the two must agree. Both screens
 * are changed in place and returned as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    public static class IconNavigationHelper
    {
        internal static (MasterScreen, MasterScreen) CreateIconIconScreens(MasterScreen parent, MasterScreen child, int folderId)
        {
            MoveChildScrollViewerToParentMasterScreen(parent, child);

            // Targets the name given to the moved viewer above, so the folder switch reaches the
            // child's content, which now lives in the parent.
            parent.ChangeOperationOfFolderNavigationSwitch(folderId, "ScrollViewer1", "ScrollViewer1" + child.UniqueId);

            ChangeOperationOfBackNavigationSwitch(parent, child.UniqueId);
            parent.AddConditionalExpressions(folderId);

            return (parent, child);
        }

        private static void MoveChildScrollViewerToParentMasterScreen(MasterScreen parent, MasterScreen child)
        {
            var childScrollViewer = child.Children["_MainScreen.ScrollViewer1"];
            if (childScrollViewer == null)
            {
                return;
            }

            var parentOperationList = parent.SystemOperation;
            var childSystemOperationList = child.SystemOperation;
            child.SystemOperation = childSystemOperationList;
            // Every child operation except the last goes to the parent. With an empty child list,
            // Take(-1) yields nothing.
            parentOperationList.AddRange(childSystemOperationList.Take(childSystemOperationList.Count - 1), 0);
            parent.SystemOperation = parentOperationList;

            // This check runs after the operations were copied, so an exception here leaves the
            // parent's operation list already extended.
            var parentMasterScreen = childScrollViewer.Parent;
            if (parentMasterScreen == null)
            {
                throw Exceptions.InvalidOperation("ScrollViewer parent can not be null here");
            }

            childScrollViewer.SetValue("Visibility", 2);

            child.Children["_MainScreen.ScrollViewer1.Body1"]
                .Children["_BackSwitch"].Name = "_BackSwitch" + child.UniqueId;
            // Suffixing the child's UniqueId keeps the names of viewers from several merged
            // children apart inside one parent.
            childScrollViewer.Name = "ScrollViewer1" + child.UniqueId;
            parentMasterScreen.Children.Remove(childScrollViewer);

            childScrollViewer.Parent = null;
            parent.Children[0].Children.Insert(0, childScrollViewer);
        }

        private static void ChangeOperationOfBackNavigationSwitch(MasterScreen parent, Guid id)
        {
            parent.SystemOperation.Add(NavigationGeneratorHelper.GetBackSwitchOperation(id, NavigationType.Icon));
        }
    }
}
