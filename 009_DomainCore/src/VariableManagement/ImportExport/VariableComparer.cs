/*
 * Extension method that decides whether two variables describe the same symbol variable. It
 * compares their own properties first and then recurses into their children, matching each child
 * by name.
 */
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.SystemArchitecture;

namespace Domain.Core.VariableManagement.ImportExport
{
    static class VariableComparer
    {
        /// <summary>
        /// Returns true only when every listed property is equal and every child of `variable`
        /// finds an equal child in `variableToCompare`. Children are compared by calling this
        /// method recursively.
        /// </summary>
        public static bool IsSameSymbolVariable(this Variable variable, Variable variableToCompare)
        {
            // Scan rates are compared by their binding text, so two `BindingValue` instances with
            // the same text count as equal.
            if (variable.FullName == variableToCompare.FullName &&
                variable.DataType == variableToCompare.DataType &&
                variable.Size == variableToCompare.Size &&
                variable.InputRange == variableToCompare.InputRange &&
                variable.ParentId == variableToCompare.ParentId &&
                variable.FolderId == variableToCompare.FolderId &&
                variable.FolderName == variableToCompare.FolderName &&
                variable.NoOfElements == variableToCompare.NoOfElements &&
                variable.DataSharing == variableToCompare.DataSharing &&
                variable.StringEncode == variableToCompare.StringEncode &&
                variable.DeviceAddress == variableToCompare.DeviceAddress &&
                variable.IsSymbolVariable == variableToCompare.IsSymbolVariable &&
                (variable.ScanRate as BindingValue)?.BindingText == (variableToCompare.ScanRate as BindingValue)?.BindingText &&
                variable.Comments == variableToCompare.Comments)
            {
                var columnMatch = true;
                // A child matches only if the other side has a child with the same name, the same
                // FolderId and the same ParentId, and that pair is itself equal.
                foreach (var variableChild in variable.Children)
                {
                    if (variableToCompare.Children.TryGetValue(variableChild.Name, out Variable sourceVariableMatchChild) &&
                        (variableChild.FolderId == sourceVariableMatchChild.FolderId) &&
                        (variableChild.ParentId == sourceVariableMatchChild.ParentId))
                    {
                        columnMatch = IsSameSymbolVariable(variableChild, sourceVariableMatchChild);
                        if (!columnMatch)
                            break;
                    }
                    else
                    {
                        columnMatch = false;
                        break;
                    }
                }
                // If `variable` has no children, the loop never runs and the result stays true.
                return columnMatch;
            }
            return false;
        }
    }
}
