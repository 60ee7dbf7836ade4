/*
 * LanguageText maps Guid keys to strings under one id and order, and LanguageTextInfo carries a
 * single text with its two ids.
 */
using Domain.Core.Common;
using System;
using System.Collections.Generic;

namespace Domain.Core.LanguageManagement
{
  public class LanguageText : IUniqueModel
  {
    public LanguageText()
    {
      Texts = new Dictionary<Guid, String>();
    }

    /// <summary>
    /// The given dictionary is stored without a null check, so passing null leaves Texts null.
    /// </summary>
    public LanguageText(IDictionary<Guid, String> texts)
    {
      Texts = texts;
    }

    public Int64 Id { get; set; }
    public Guid UniqueId { get; set; }
    public IDictionary<Guid, String> Texts { get; }
    public Int64 Order { get; set; }
  }

  public class LanguageTextInfo
  {
    public Guid UniqueId { get; set; }
    public Int64 Id { get; set; }
    public String LanguageText { get; set; }
  }
}
