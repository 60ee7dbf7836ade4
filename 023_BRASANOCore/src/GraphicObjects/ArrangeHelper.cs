using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace BRASANO.Core.GraphicObjects
{
  /// <summary>
  /// Helper class telling which property changes require an arrange operation.
  /// </summary>
  public static class ArrangeHelper
  {
    #region Public Methods

    /// <summary>
    /// Determines whether the specified property name should or should not trigger the arrange operation.
    /// </summary>
    public static bool ShouldArrange( string propertyName ) => Match( propertyName, PropertiesRequiresArrange );

    /// <summary>
    /// Determines whether the specified property name should or should not trigger the parent arrange operation.
    /// </summary>
    public static bool ShouldArrangeParent( string propertyName ) => Match( propertyName, PropertiesRequiresParentArrange );

    #endregion Public Methods

    #region Private Static Methods

    /// <summary>
    /// Only the first name from EnumeratePropertyNames is checked, so a compound property path is
    /// matched by its leading name, case-insensitively.
    /// </summary>
    private static bool Match( string propertyName, ICollection<string> map )
    {
      if ( propertyName == null )
        return false;

      propertyName = propertyName
          .EnumeratePropertyNames()
          .FirstOrDefault();

      return ( propertyName != null ) && map.Contains( propertyName );
    }

    #endregion Private Static Methods

    #region Private Fields

    private static readonly ICollection<string> PropertiesRequiresArrange = new HashSet<string>( StringComparer.OrdinalIgnoreCase ) {
      "Rows",
      "Columns",
      "Margin",
      "Orientation"
    };

    /// <summary>
    /// Margin is in both sets, so changing it rearranges both the element and its parent.
    /// </summary>
    private static readonly ICollection<string> PropertiesRequiresParentArrange = new HashSet<string>( StringComparer.OrdinalIgnoreCase ) {
      "Location",
      "Margin",
      "ObjectAlignment",
      "Visibility",
      "Angle"
    };
    #endregion Private Fields
  }
}
