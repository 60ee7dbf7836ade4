/*
 * A recipe control's configuration as a PropertyObject. The property system holds the selected
 * family, group and recipe ids, the import/export location and folder, the data direction, the
 * data location and database encryption. RecipeControlIdsInfo is a separate plain field of flags
 * telling which families, groups and recipes exist or were found.
 */
using System;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.RecipeManagement
{
  public class RecipeControl : PropertyObject
  {
    internal RecipeControl(string name) : base(ObjectType.RecipeControl, null, name)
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

    /// <summary>
    /// The three ids are typed as object, so this class does not fix the form in which they are
    /// stored.
    /// </summary>
    public object FamilyID
    {
      get { return GetPropertyValue<object>(); }
      set { SetPropertyValue(value); }
    }

    public object GroupID
    {
      get { return GetPropertyValue<object>(); }
      set { SetPropertyValue(value); }
    }

    public object RecipeID
    {
      get { return GetPropertyValue<object>(); }
      set { SetPropertyValue(value); }
    }

    /// <summary>
    /// Enum values are stored as Int32 and cast back when read. An integer with no matching member
    /// casts to an undefined enum value without error.
    /// </summary>
    public RecipeExportImportDataLocation ExportImportDataLocation
    {
      get { return (RecipeExportImportDataLocation)GetPropertyValue<Int32>(); }
      set { SetPropertyValue((Int32)value); }
    }

    public string ExportImportFolderName
    {
      get { return GetPropertyValue<string>(); }
      set { SetPropertyValue(value); }
    }

    public RecipeDataDirection RecipeDataDirection
    {
      get { return (RecipeDataDirection)GetPropertyValue<Int32>(); }
      set { SetPropertyValue((Int32) value); }
    }

    public DataLocation DataLocation
    {
      get { return (DataLocation)GetPropertyValue<Int32>(); }
      set { SetPropertyValue((Int32) value); }
    }

    public Boolean EncryptDatabase
    {
      get { return GetPropertyValue<Boolean>(); }
      set { SetPropertyValue(value); }
    }

    /// <summary>
    /// A plain property outside the property store, so setting it goes through no SetPropertyValue
    /// call.
    /// </summary>
    public RecipeControlIdsInfo RecipeControlIdsInfo { get; set; }
  }

  public class RecipeControlIdsInfo
  {
    public bool HasAnyFamily { get; set; }

    public bool HasAnyGroupInFamily { get; set; }

    public bool HasAnyRecipeInGroup { get; set; }

    public bool IsFamilyFound { get; set; }

    public bool IsGroupFound { get; set; }

    public bool IsRecipeFound { get; set; }
  }
}
