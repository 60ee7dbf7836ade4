/*
 * Collects the editor items built in one pass together with the validation models they were built
 * against.
 */
using System.Collections.Generic;
using Domain.Core.ValidationSystem;

namespace Bellero.Core.PropertyInspector
{
  public class PropertyEditorItemBuildResult
  {
    /// <summary>
    /// Starts empty and is filled after construction; the list itself cannot be replaced.
    /// </summary>
    public IList<PropertyEditorItem> PropertyEditorItems { get; } = new List<PropertyEditorItem>();

    public ObjectValidationModelCollection ValidationModels { get; }

    public PropertyEditorItemBuildResult(ObjectValidationModelCollection validationModels)
    {
      ValidationModels = validationModels;
    }
  }
}
