/*
 * Wraps a PropertyObject as a node of a selectable tree, with selection and expansion state raised
 * through change notification. Child nodes mirror the object's children.
 */
namespace Bellero.Core.BindingManagement
{
    using System.Collections.Generic;
    using System.Linq;
    using Bellero.Shared.Extensions;
    using Domain.Core.PropertySystem;

    public class SelectableObject : BindableBase
    {
        private bool                   _isSelected;
        private IList<SelectableObject>    _children;
        /// <summary>
        /// Nodes start expanded, so the full tree is visible until the user collapses it.
        /// </summary>
        private bool                   _isExpanded = true;

        public SelectableObject(PropertyObject obj) { this.Object = obj; }

        public PropertyObject Object { get; }

        public string Name => this.Object.Name;

        /// <summary>
        /// Children are wrapped on first access and then cached, so later changes to the object's
        /// children are not reflected.
        /// </summary>
        public IList<SelectableObject> Children => _children ??= this.Object
                                                                      .Children
                                                                      .Select(c => new SelectableObject(c))
                                                                      .ToList(this.Object.Children.Count);

        public bool IsSelected
        {
            get => _isSelected;
            set => this.SetProperty(ref _isSelected, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }
    }
}
