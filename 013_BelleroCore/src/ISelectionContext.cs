using System.Collections.Generic;
using Domain.Core.PropertySystem;

namespace Bellero.Core
{
    /// <summary>
    /// Holds the currently selected objects.
    /// </summary>
    public interface ISelectionContext
    {
        /// <summary>
        /// Gets the selected objects.
        /// </summary>
        IList<PropertyObject> SelectedObjects { get; }

        /// <summary>
        /// Gets the full name of the property to navigate to.
        /// </summary>
        string PropertyFullNameToNavigate { get; }

        /// <summary>
        /// Gets the property display options.
        /// </summary>
        PropertyDisplayOptions PropertyDisplayOptions { get; }

        /// <summary>
        /// Selects the specified objects.
        /// </summary>
        /// <param name="objects">The objects.</param>
        void Select(IList<PropertyObject> objects);

        /// <summary>
        /// Selects the objects described by the specified arguments.
        /// </summary>
        /// <param name="args">The selection arguments.</param>
        void Select(SelectedObjectArgs args);

        /// <summary>
        /// Clears the selection.
        /// </summary>
        void Clear();

        /// <summary>
        /// Refreshes the selection.
        /// </summary>
        void RefreshSelection();
    }
}
