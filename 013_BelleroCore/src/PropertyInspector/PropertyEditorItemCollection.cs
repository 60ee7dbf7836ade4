/*
 * Keyed, observable list of child editor items. It keeps each child's Parent pointing at the
 * owning item and reports every add, remove, replace and reset to that owner. With the
 * parameterless constructor there is no owner, so children get a null Parent and no notification
 * is sent.
 */
using Domain.Core.Common;
using System;
using System.Collections.Specialized;

namespace Bellero.Core.PropertyInspector
{
  public class PropertyEditorItemCollection : ObservableKeyedCollectionBase<string, PropertyEditorItem>
  {
    private readonly PropertyEditorItemWithChildren _owner;

    public PropertyEditorItemCollection(PropertyEditorItemWithChildren owner)
    {
      _owner = owner;
    }

    public PropertyEditorItemCollection()
    {

    }

    /// <summary>
    /// Under a list host flagged IsSingleStructElementHost, the key is the child's FullName with
    /// the host's FullName removed from the front: host "A.B" and child "A.B.C" give ".C".
    /// Otherwise the key is the short Name.
    /// </summary>
    protected override string GetKey(PropertyEditorItem item)
    {
      if (item == null) throw new ArgumentNullException(nameof(item));
      
      if (_owner is ListPropertyEditorItem listPropertyEditorItem && listPropertyEditorItem.IsSingleStructElementHost)
      {
        return item.FullName.Remove(0, listPropertyEditorItem.FullName.Length);
      }

      return item.Name;
    }

    /// <summary>
    /// Returns null instead of throwing when no item has that key.
    /// </summary>
    public PropertyEditorItem GetItem(string propertyName) =>
      TryGetValue(propertyName, out PropertyEditorItem item) ? item : null;

    protected override bool InsertItem(int index, PropertyEditorItem item, bool throwException)
    {
      if (item == null) throw new ArgumentNullException(nameof(item));

      // Parent is set and the owner notified only when the base class accepted the item.
      if (!base.InsertItem(index, item, throwException))
      {
        return false;
      }

      item.Parent = _owner;

      _owner?.NotifyChildrenChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));

      return true;
    }

    protected override void RemoveItem(int index)
    {
      // The item is read before removal so its Parent can be cleared and it can be named in the
      // notification.
      PropertyEditorItem item = this[index];
      base.RemoveItem(index);
      item.Parent = null;

      _owner?.NotifyChildrenChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
    }

    protected override void SetItem(int index, PropertyEditorItem item)
    {
      if (item == null) throw new ArgumentNullException(nameof(item));

      PropertyEditorItem oldItem = this[index];
      base.SetItem(index, item);
      oldItem.Parent = null;
      item.Parent = _owner;

      _owner?.NotifyChildrenChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
    }

    protected override void ClearItems()
    {
      // Parents are cleared before the base clear, which would otherwise leave nothing to
      // enumerate.
      foreach (PropertyEditorItem item in this)
      {
        item.Parent = null;
      }

      base.ClearItems();

      _owner?.NotifyChildrenChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
  }
}
