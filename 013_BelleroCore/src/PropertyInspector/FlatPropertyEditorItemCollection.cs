using System;
using Domain.Core.Common;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Represents a collection of <see cref="PropertyEditorItem"/> objects organized by their FullName.
    /// </summary>
    public class FlatPropertyEditorItemCollection : ObservableKeyedCollectionBase<string, PropertyEditorItem>
	{
        #region Protected Methods

        /// <summary>
        /// Gets the key by corresponding the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// The key of the specified item.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null" />.</exception>
        protected override string GetKey(PropertyEditorItem item)
        {
            // Each item is keyed by its FullName, so two items sharing a full name cannot both be
            // in the collection.
            if ( item == null )
            {
                throw new ArgumentNullException( "item" );
            }

            return item.FullName;
        }

        #endregion Protected Methods
    }
}
