/*
 * The top of the recipe hierarchy: a PropertyObject of type RecipeFamily whose groups are kept in
 * the base child collection. Id, label and description live in the property system, while Order is
 * a plain field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement
{
  [PropertyObjectChildren(nameof(RecipeFamily.RecipeGroups))]
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
  public class RecipeFamily : PropertyObject
  {
    internal RecipeFamily(string name) : base(ObjectType.RecipeFamily, null, name)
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
    public long Order { get; set; }

    private PropertyObjectCollectionWrapper<RecipeGroup> _childrenWrapper;

    /// <summary>
    /// The wrapper over base.Children is built on first access and then reused, so RecipeGroups is
    /// a view of the base children typed as RecipeGroup.
    /// </summary>
    [DataMember]
    public IList<RecipeGroup> RecipeGroups => _childrenWrapper ?? (_childrenWrapper = new PropertyObjectCollectionWrapper<RecipeGroup>(base.Children));
  }
}
