using System;
using System.Collections.Generic;
using Bellero.Core.PropertyInspector;
using Domain.Core.ValidationSystem;

namespace Bellero.Core.TabManagement
{
    /// <summary>
    /// A row of a grid: it knows its model's id and row index and carries the validation results
    /// of its model, per property.
    /// </summary>
    public interface IGridViewItem
    {
        Guid UniqueId { get; }

        ErrorLevel GetPropertyErrorLevel(string propertyName);

        IEnumerable<ValidationModel> GetErrors(string propertyName);
    }

    /// <summary>
    /// A row of a tree grid.
    /// </summary>
    public interface IHierarchicalGridViewItem : IGridViewItem
    {
        Guid? ParentId { get; }

        bool IsExpanded { get; set; }

        bool HasItems { get; }
    }

    /// <summary>
    /// Base of every grid row (the untyped base of GridViewItem&lt;T&gt;).
    /// </summary>
    public abstract class GridViewItem : BindableBase, IGridViewItem
    {
        private ValidationModelCollection _validationItems;

        public abstract Guid UniqueId { get; }

        /// <summary>
        /// Absolute row index in the paged source.
        /// </summary>
        public int Index { get; set; }

        public virtual ValidationModelCollection ValidationItems
        {
            get => _validationItems;
            set => SetProperty(ref _validationItems, value);
        }

        public abstract object GetItem();

        public abstract void UpdateItem(object item);

        public virtual ErrorLevel GetPropertyErrorLevel(string propertyName)
        {
            return PropertyItemValidationHelper.GetErrorLevelIndicator(GetErrors(propertyName));
        }

        public IEnumerable<ValidationModel> GetErrors(string propertyName)
        {
            return propertyName == null ? null : ValidationItems?[propertyName];
        }
    }
}
