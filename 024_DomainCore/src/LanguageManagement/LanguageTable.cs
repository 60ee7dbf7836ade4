/*
 * Holds one language as a table of text entries. LanguageTextValue is an immutable entry with a
 * Guid, a numeric id, an order and the text. LanguageTable groups these entries under a named
 * language that also has a font type and an order.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.LanguageManagement
{
  public class LanguageTextValue
  {
    public Guid UniqueId { get; }
    public Int64 Id { get; }
    public Int64 Order { get; }
    public string Value { get; }

    public LanguageTextValue(Guid uniqueId, Int64 id, String value, Int64 order)
    {
      Value = value;
      UniqueId = uniqueId;
      Id = id;
      Order = order;
    }
  }

  public class LanguageTable : IUniqueModel
  {
    /// <summary>
    /// A null list is rejected, so LanguageTexts is never null. The caller's list instance is
    /// stored as is, so later changes the caller makes to it show up here.
    /// </summary>
    public LanguageTable(IList<LanguageTextValue> values)
    {
      LanguageTexts = values ?? throw new ArgumentNullException(nameof(values));
    }

    public LanguageTable()
    {
      LanguageTexts = new List<LanguageTextValue>();
    }

    public Guid UniqueId { get; set; }
    public String Name { get; set; }
    public Int64 Id { get; set; }
    public Int32 FontType { get; set; }
    public Int64 Order { get; set; }
    public IList<LanguageTextValue> LanguageTexts { get; }
  }
}
