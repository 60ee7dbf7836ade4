/*
 * A recipe inside a recipe group, stored as a PropertyObject of type Recipe. Its Id, label and
 * description live in the property system, while order and the group and family links are plain
 * fields. RecipeData holds the recipe's ingredient values.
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
  public class Recipe : PropertyObject
  {
    [DataMember]
    public IList<RecipeData> RecipeData { get; } = new List<RecipeData>();

    internal Recipe(string name) : base(ObjectType.Recipe, null, name)
    {
      if (name == null)
      {
        throw new ArgumentNullException(nameof(name));
      }
    }

    /// <summary>
    /// Hides the base Id with a value kept in the property store. Only code in the assembly can set
    /// it.
    /// </summary>
    public new long Id
    {
      get { return GetPropertyValue<long>(); }
      internal set { SetPropertyValue(value); }
    }

    public string Label
    {
      get { return GetPropertyValue<string>(); }
      set { SetPropertyValue(value); }
    }

    public string Description
    {
      get { return GetPropertyValue<string>(); }
      set { SetPropertyValue(value); }
    }

    /// <summary>
    /// Unlike Ingredient, Order here is a plain auto-property, so setting it goes through no
    /// SetPropertyValue call.
    /// </summary>
    [DataMember]
    public long Order { get; set; }

    [DataMember]
    public Guid GroupId { get; set; }

    public string GroupName { get; set; }

    public Guid FamilyId { get; set; }

    public string FamilyName { get; set; }

    public override string FullName => PropertyObjectExtensions.CombineNames(FamilyName, GroupName, Name);

    public override IList<Guid> ParentIds => new[] { GroupId, FamilyId };
  }
}
