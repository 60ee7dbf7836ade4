/*
 * Stores validation models for one object in a dictionary of lists grouped by property full name,
 * while presenting them as a single flat ICollection. Every add goes through AddItem, which files
 * a model with a null or empty name under the empty-string key and rejects models whose
 * ObjectUniqueId differs from the collection's. Count is kept separately and updated by AddItem,
 * Remove and Clear. Enumeration flattens the groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Domain.Core.ValidationSystem;

public class ValidationModelCollection : ICollection<ValidationModel>
{
    private IDictionary<string, IList<ValidationModel>> _items;

    public int Count { get; private set; }

    public bool IsReadOnly => false;

    public Guid ObjectUniqueId { get; }

    /// <summary>
    /// The dictionary is created on first access, so every member can use it without a null check.
    /// </summary>
    private IDictionary<string, IList<ValidationModel>> Items
    {
        get
        {
            if (_items != null)
            {
                return _items;
            }

            _items = new Dictionary<string, IList<ValidationModel>>();

            return _items;
        }
    }

    /// <summary>
    /// Returns a read-only wrapper over the property's live list, so later adds show through it. An
    /// unknown property gives null rather than an empty collection, and a null name looks up the
    /// empty-string group.
    /// </summary>
    public IReadOnlyCollection<ValidationModel> this[string propertyName]
    {
        get
        {
            if (!Items.TryGetValue(propertyName ?? string.Empty, out var validationModels))
            {
                return null;
            }

            return new ReadOnlyCollection<ValidationModel>(validationModels);
        }
    }

    public ValidationModelCollection(Guid objectUniqueId)
    {
        this.ObjectUniqueId = objectUniqueId;
    }

    public ValidationModelCollection(IEnumerable<ValidationModel> models, Guid objectUniqueId) : this(objectUniqueId)
    {
        if (models == null)
        {
            throw new ArgumentNullException(nameof(models));
        }

        AddRange(models);
    }

    public void Add(ValidationModel item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        AddItem(item);
    }

    public void AddRange(IEnumerable<ValidationModel> items)
    {
        if (items == null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        // Entries are added one at a time, so a null entry or a foreign ObjectUniqueId throws
        // after the earlier entries have already been stored.
        foreach (var entry in items)
        {
            if (entry == null)
            {
                throw new ArgumentException("Collection contains null entries.", nameof(items));
            }

            AddItem(entry);
        }
    }

    public void Clear()
    {
        Count = 0;
        Items.Clear();
    }

    public bool Contains(ValidationModel item)
    {
        if (item == null)
        {
            return false;
        }

        var key = item.PropertyFullName;

        if (string.IsNullOrEmpty(key))
        {
            key = string.Empty;
        }

        var itemFound = false;

        if (Items.TryGetValue(key, out var items))
        {
            itemFound = items.Contains(item);
        }

        return itemFound;
    }

    /// <summary>
    /// Each group is copied in dictionary order, and the index advances by that group's size. For
    /// example, groups of 2 and 3 copied at index 0 fill slots 0-1 and 2-4.
    /// </summary>
    void ICollection<ValidationModel>.CopyTo(ValidationModel[] array, int arrayIndex)
    {
        foreach (var entry in Items.Values)
        {
            entry.CopyTo(array, arrayIndex);

            arrayIndex += entry.Count;
        }
    }

    public IEnumerator<ValidationModel> GetEnumerator()
    {
        return Items.SelectMany(validation => validation.Value).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public bool Remove(ValidationModel item)
    {
        if (item == null)
        {
            return false;
        }

        var key = item.PropertyFullName;

        if (string.IsNullOrEmpty(key))
        {
            key = string.Empty;
        }

        if (!Items.TryGetValue(key, out var items))
        {
            return false;
        }

        if (!items.Remove(item))
        {
            return false;
        }

        // Count drops only after an item was actually found and removed, so it stays equal to the
        // total across all groups.
        Count--;

        if (!items.Any())
        {
            // Remove entry if there aren't any items left
            Items.Remove(key);
        }

        return true;
    }

    private void AddItem(ValidationModel validationModel)
    {
        var key = validationModel.PropertyFullName;

        if (string.IsNullOrEmpty(key))
        {
            key = string.Empty;
        }

        if (validationModel.ObjectUniqueId != ObjectUniqueId)
        {
            throw new ArgumentException($"Item can't be added in this collection.", nameof(validationModel));
        }

        if (!Items.TryGetValue(key, out var items))
        {
            items = new List<ValidationModel>();

            Items[key] = items;
        }

        items.Add(validationModel);

        Count++;
    }
}
