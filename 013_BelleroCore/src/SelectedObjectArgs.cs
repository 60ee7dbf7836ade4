/*
 * Carries the objects to show in a property view, an optional property to navigate to, the
 * trigger, the screen id and display options.
 */
using System;
using System.Collections.Generic;
using Bellero.Core.Events;
using Domain.Core.PropertySystem;

namespace Bellero.Core
{
  public class SelectedObjectArgs
  {
    private PropertyDisplayOptions _propertyDisplayOptions = new PropertyDisplayOptions();
    public IList<PropertyObject> SelectedObjects { get; set; }
    public string PropertyFullNameToNavigate { get; set; }

    public ViewNavigationTrigger TriggerToShowProperties { get; set; } = ViewNavigationTrigger.OnLoad;

    public PropertyDisplayOptions PropertyDisplayOptions
    {
      get => _propertyDisplayOptions;
      // Rejecting null keeps the getter non-null. New instances start with default options.
      set => _propertyDisplayOptions = value ?? throw new ArgumentNullException(nameof(value));
    }

    public Guid? ScreenId { get; set; }
  }
}
