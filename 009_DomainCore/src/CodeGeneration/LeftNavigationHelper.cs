/*
 * Merges a left-navigation child screen into its parent. The child's operations, minus the first
 * two, move to the parent along with a back-switch operation. The child's stack panel is taken out
 * of its left grid and appended to the parent's left grid with Visibility set to 2. The stack
 * panel and its back switch get the child's UniqueId added to their names, which matches the
 * target the parent's folder switch is pointed at. Both screens are changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared.Extensions;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    internal static class LeftNavigationHelper
    {
        /// <summary>
        /// Number of leading child operations that are not moved to the parent.
        /// </summary>
        private const int ToggleSwitchActionCount = 2;

        internal static (MasterScreen Parent, MasterScreen Child) CreateLeftLeftScreens(MasterScreen parent, MasterScreen child, int folderId)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }

            // Runs before the grid removal and clears the child's own operation list. For example,
            // with five child operations, the last three plus one back-switch operation are
            // returned.
            var operationToBeMovedToParent = GetAndUpdateLeftChildOperation(child);
            var filteredControl = RemoveLeftGridAndGetStackPanel(child);

            // The child id passed here must equal the suffix added to the stack panel's name in
            // RemoveLeftGridAndGetStackPanel.
            ChangeLeftParentOperation(parent, operationToBeMovedToParent, child.UniqueId, folderId);
            ChangeLeftParentData(parent, filteredControl);
            parent.AddConditionalExpressions(folderId);

            return (parent, child);
        }

        private static void ChangeLeftParentData(MasterScreen master, PropertyObject stack)
        {
            // If either the stack panel or the parent's left grid is missing, the detached stack
            // panel is not attached anywhere, even though the child has already lost its left
            // grid.
            if (stack == null)
            {
                return;
            }

            var leftGrid = master.Children["_MainScreen._LeftGrid"];
            if (leftGrid == null)
            {
                return;
            }

            stack.SetValue("Visibility", 2);
            leftGrid.Children.Add(stack);
        }

        private static void ChangeLeftParentOperation(MasterScreen parent, IList<TriggerOperation> operationToBeMovedToParent, Guid childId, int folderId)
        {
            parent.ChangeOperationOfFolderNavigationSwitch(folderId, "_StackPanel", "_StackPanel" + childId);
            parent.SystemOperation.AddRange(operationToBeMovedToParent, 0);
        }

        private static IList<TriggerOperation> GetAndUpdateLeftChildOperation(MasterScreen child)
        {
            var operations = new List<TriggerOperation>();
            var childOperation = child.SystemOperation;
            operations.AddRange(childOperation.Skip(ToggleSwitchActionCount));
            operations.Add(NavigationGeneratorHelper.GetBackSwitchOperation(child.UniqueId, NavigationType.Left));
            childOperation.Clear();
            return operations;
        }

        private static PropertyObject RemoveLeftGridAndGetStackPanel(MasterScreen child)
        {
            var grid = child.Children["_MainScreen._LeftGrid"];
            var stack = grid?.Children["_StackPanel"];
            if (stack == null)
            {
                return null;
            }

            // The renamed "_StackPanel" plus child id is the name the parent's folder switch is
            // given in ChangeLeftParentOperation.
            stack.Name += child.UniqueId;
            var toggleBtn = stack.Children["_BackSwitch"];
            if (toggleBtn != null)
            {
                toggleBtn.Name += child.UniqueId;
            }

            // The whole left grid is dropped from the child. Only the stack panel is kept, and its
            // Parent is cleared before it is added to the parent's grid.
            grid.Parent.Children.Remove(grid);
            stack.Parent = null;
            return stack;
        }
    }
}
