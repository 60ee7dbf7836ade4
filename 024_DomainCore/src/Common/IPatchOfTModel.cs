using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Domain.Core.Common
{
    /// <summary>
    /// Typed patch of one object: the operations are built from property paths of TModel, e.g.
    /// patch.Replace(m =&gt; m.Name, "New"), and are applied in recorded order by ApplyTo.
    /// </summary>
    /// <typeparam name="TModel">Type of the object to patch.</typeparam>
    public interface IPatch<TModel> : IPatch where TModel : class
    {
        /// <summary>
        /// Adds the value at the property path.
        /// </summary>
        IPatch<TModel> Add<TProp>(Expression<Func<TModel, TProp>> path, TProp value);

        /// <summary>
        /// Inserts the value into the list at the index.
        /// </summary>
        IPatch<TModel> Add<TProp>(Expression<Func<TModel, IList<TProp>>> path, TProp value, int index);

        /// <summary>
        /// Appends the value to the end of the list.
        /// </summary>
        IPatch<TModel> Add<TProp>(Expression<Func<TModel, IList<TProp>>> path, TProp value);

        /// <summary>
        /// Removes the value at the property path.
        /// </summary>
        IPatch<TModel> Remove<TProp>(Expression<Func<TModel, TProp>> path);

        /// <summary>
        /// Removes the list item at the index.
        /// </summary>
        IPatch<TModel> Remove<TProp>(Expression<Func<TModel, IList<TProp>>> path, int index);

        /// <summary>
        /// Removes count list items starting at the index.
        /// </summary>
        IPatch<TModel> Remove<TProp>(Expression<Func<TModel, IList<TProp>>> path, int index, int count);

        /// <summary>
        /// Replaces the value at the property path.
        /// </summary>
        IPatch<TModel> Replace<TProp>(Expression<Func<TModel, TProp>> path, TProp value);

        /// <summary>
        /// Replaces the list item at the index.
        /// </summary>
        IPatch<TModel> Replace<TProp>(Expression<Func<TModel, IList<TProp>>> path, TProp value, int index);

        /// <summary>
        /// Replaces the last list item.
        /// </summary>
        IPatch<TModel> Replace<TProp>(Expression<Func<TModel, IList<TProp>>> path, TProp value);

        /// <summary>
        /// Moves a list item from one index to another.
        /// </summary>
        IPatch<TModel> Move<TProp>(Expression<Func<TModel, IList<TProp>>> from, int indexFrom, int indexTo);

        /// <summary>
        /// Copy of the patch with each operation cloned.
        /// </summary>
        IPatch<TModel> Clone();
    }
}
