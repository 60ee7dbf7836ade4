using System.Collections.Generic;

namespace Domain.Core.PropertySystem;

/// <summary>
/// Represents a list property.
/// </summary>
public interface IListProperty : IProperty, IPropertyCollection
{
    /// <summary>
    /// Gets the list start index.
    /// </summary>
    int ListStartIndex { get; }

    /// <summary>
    /// Determine if the list element is a struct
    /// </summary>
    bool IsStructList();

    /// <summary>
    /// Add multiple elements of the list. The elements will be added to the end of the list.
    /// </summary>
    /// <param name="count">Specify the number of new elements.</param>
    void Add(int count);

    /// <summary>
    /// Add multiple elements of the list. The elements will be added to the end of the list.
    /// </summary>
    /// <param name="count">Specify the number of new elements.</param>
    /// <param name="copyOption">Specify the copy option.</param>
    void Add(int count, PropertyCopyOption copyOption);

    /// <summary>
    /// Insert multiple elements to a list.
    /// </summary>
    /// <param name="index">Specify the insertion index.</param>
    /// <param name="count">Specify the number of new elements.</param>
    void Insert(int index, int count);

    /// <summary>
    /// Insert multiple elements to a list.
    /// </summary>
    /// <param name="index">Specify the insertion index.</param>
    /// <param name="count">Specify the number of new elements.</param>
    /// <param name="copyOption">Specify the copy option.</param>
    void Insert(int index, int count, PropertyCopyOption copyOption);

    /// <summary>
    /// Removes multiple elements in a list.
    /// </summary>
    /// <param name="index">Specify the index of the first element, which should be rmeoved.</param>
    /// <param name="count">Specify the count of the elements to be removed.</param>
    void RemoveRange(int index, int count);

    /// <summary>
    /// Defines how many new elements will be added when the list is allowed to add new elements, e.g. DisplayItem.Recipe.List can add multiple new recipes because this list is a dynamic list.
    /// However, DisplayItem.Alarm.List cannot be modified because this list is a static list.
    /// </summary>
    int GetDefaultElementCount();
}
