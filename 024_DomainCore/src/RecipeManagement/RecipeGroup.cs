/*
 * The middle level of the recipe hierarchy: a group under a family that holds ingredients and
 * recipes. Ingredients is a typed view over the base child collection, while Recipes is a separate
 * plain list. EnumerateChildren yields both. The full name and parent ids come from the plain
 * FamilyId and FamilyName fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement
{
  [PropertyObjectChildren(nameof(RecipeGroup.Ingredients), nameof(RecipeGroup.Recipes))]
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
  public class RecipeGroup : PropertyObject
  {
    [DataMember]
    public IList<Recipe> Recipes { get; } = new List<Recipe>();

    internal RecipeGroup(string name) : base(ObjectType.RecipeGroup, null, name)
    {
      if (name == null)
      {
        throw new ArgumentNullException(nameof(name));
      }
    }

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

    [DataMember]
    public Guid FamilyId { get; set; }

    public string FamilyName { get; set; }

    [DataMember]
    public long Order { get; set; }

    /// <summary>
    /// A hard cast, so a non-null parent of another type throws InvalidCastException.
    /// </summary>
    public new RecipeFamily Parent => (RecipeFamily) base.Parent;

    private PropertyObjectCollectionWrapper<Ingredient> _ingredients;

    /// <summary>
    /// Created on first access and reused afterwards, just like RecipeGroups in RecipeFamily.
    /// </summary>
    [DataMember]
    public IList<Ingredient> Ingredients => _ingredients ?? (_ingredients = new PropertyObjectCollectionWrapper<Ingredient>(base.Children));

    /// <summary>
    /// A two-part name of family then group, where Ingredient and Recipe use three parts.
    /// </summary>
    public override string FullName => PropertyObjectExtensions.CombineNames(FamilyName, Name);

    public override IList<Guid> ParentIds => new[] { FamilyId };

    /// <summary>
    /// Yields lazily, all ingredients first and then all recipes. For example, 2 ingredients and 3
    /// recipes give 5 items, with the ingredients at positions 0 and 1.
    /// </summary>
    public override IEnumerable<PropertyObject> EnumerateChildren()
    {
      foreach (var ingredient in Ingredients)
      {
        yield return ingredient;
      }

      foreach (var recipe in Recipes)
      {
        yield return recipe;
      }
    }
  }
}
