/*
 * An ingredient of a recipe group, stored as a PropertyObject of type Ingredient. Its label,
 * order, value, input mode, input range and variable type live in the property system. The group
 * and family ids and names are plain fields, and they supply the full name and the parent id list.
 * RecipeData holds this ingredient's values per recipe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement
{
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
  public class Ingredient : PropertyObject
  {
    [DataMember]
    public IList<RecipeData> RecipeData { get; } = new List<RecipeData>();

    /// <summary>
    /// A null name is rejected, but only after the base constructor has run; the base receives null
    /// as the type name.
    /// </summary>
    internal Ingredient(string name) : base(ObjectType.Ingredient, null, name)
    {
      if (name == null)
      {
        throw new ArgumentNullException(nameof(name));
      }
    }

    public string Label
    {
      get { return GetPropertyValue<string>(); }
      set { SetPropertyValue(value); }
    }

    public long Order
    {
      get { return GetPropertyValue<long>(); }
      set { SetPropertyValue(value); }
    }

    public string Description
    {
      get { return GetPropertyValue<string>(); }
      set { SetPropertyValue(value); }
    }

    public object Value
    {
      get { return GetPropertyValue<object>(); }
      set { SetPropertyValue(value); }
    }

    public bool InputMode
    {
      get { return GetPropertyValue<bool>(); }
      set { SetPropertyValue(value); }
    }

    public bool OverwriteInputRange
    {
      get { return GetPropertyValue<bool>(); }
      set { SetPropertyValue(value); }
    }

    /// <summary>
    /// The range bounds are stored as strings, whatever the VariableType is.
    /// </summary>
    public string InputMin
    {
      get { return GetPropertyValue<string>(); }
      set { SetPropertyValue(value); }
    }

    public string InputMax
    {
      get { return GetPropertyValue<string>(); }
      set { SetPropertyValue(value); }
    }

    public string VariableType
    {
      get { return GetPropertyValue<string>(); }
      set { SetPropertyValue(value); }
    }

    /// <summary>
    /// Hides the base Parent with a hard cast, so a non-null parent of another type throws
    /// InvalidCastException.
    /// </summary>
    public new RecipeGroup Parent => (RecipeGroup)base.Parent;

    [DataMember]
    public Guid GroupId { get; set; }

    public string GroupName { get; set; }

    public Guid FamilyId { get; set; }

    public string FamilyName { get; set; }

    /// <summary>
    /// Built from the plain FamilyName, GroupName and Name fields, not by walking Parent, so it is
    /// only complete once those fields are set.
    /// </summary>
    public override string FullName => PropertyObjectExtensions.CombineNames(FamilyName, GroupName, Name);

    /// <summary>
    /// Lists the group first and then the family, in a new array on each call.
    /// </summary>
    public override IList<Guid> ParentIds => new[] { GroupId, FamilyId };

  }
}
