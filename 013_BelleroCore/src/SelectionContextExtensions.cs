/*
 * Returns the first selected object, or null when the context is null or nothing is selected.
 */
using System.Linq;
using Domain.Core.PropertySystem;

namespace Bellero.Core
{
    public static class SelectionContextExtensions
    {
        public static PropertyObject GetSelectedObject(this ISelectionContext selectionContext)
        {
            if (selectionContext == null)
            {
                return null;
            }

            return selectionContext.SelectedObjects.FirstOrDefault();
        }
    }
}
