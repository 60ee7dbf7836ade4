/*
 * Describes how one property editor is shown: its name and view templates and its item. It also
 * says whether the editor, or some of its children, should be skipped when the tree is built.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Bellero.Core.PropertyInspector
{
  public sealed class PropertyEditorInfo
  {
    /// <summary>
    /// Created only on the first SkipChild call, so it stays null when no child was named.
    /// </summary>
    private HashSet<string> _skippedChildren;

    public DataTemplate PropertyNameTemplate { get; set; }

    public DataTemplate ViewTemplate { get; set; }

    public PropertyEditorItem PropertyEditorItem { get; set; }

    public bool SkipBuildingChildren { get; set; }

    public bool Skip { get; set; }

    public PropertyEditorInfo()
    {
    }

    public PropertyEditorInfo(PropertyEditorItem propertyEditorItem)
    {
      PropertyEditorItem = propertyEditorItem ?? throw new ArgumentNullException(nameof(propertyEditorItem));
    }

    /// <summary>
    /// Returns the same instance so that calls can be chained; adding a name twice has no further
    /// effect.
    /// </summary>
    public PropertyEditorInfo SkipChild(string childPropertyName)
    {
      if(childPropertyName == null) throw new ArgumentNullException(nameof(childPropertyName));

      if (_skippedChildren == null)
      {
        _skippedChildren = new HashSet<string>();
      }

      _skippedChildren.Add(childPropertyName);
      return this;
    }

    /// <summary>
    /// SkipBuildingChildren skips every child whatever its name; otherwise only the names given to
    /// SkipChild are skipped.
    /// </summary>
    public bool ShouldSkipChild(string childPropertyName)
    {
      if (childPropertyName == null) throw new ArgumentNullException(nameof(childPropertyName));

      return SkipBuildingChildren || (_skippedChildren?.Contains(childPropertyName) ?? false);
    }
  }
}
