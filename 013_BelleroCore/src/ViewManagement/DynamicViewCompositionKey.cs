/*
 * View composition key that adds a Guid to the view and view-model keys, so instances with the
 * same keys can stay distinct. Equality needs the same runtime type and all three values to match.
 */
using System;

namespace Bellero.Core.ViewManagement
{
  public sealed class DynamicViewCompositionKey : ViewCompositionKey
  {
    private bool Equals(DynamicViewCompositionKey other)
    {
      return ViewKey == other.ViewKey && ViewModelKey == other.ViewModelKey && UniqueId.Equals(other.UniqueId);
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return obj.GetType() == GetType() && Equals((DynamicViewCompositionKey) obj);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
      unchecked
      {
        // Combines the same three fields that equality compares, multiplying by 397 and xoring.
        // unchecked lets overflow wrap around.
        return (((ViewKey != null ? ViewKey.GetHashCode() : 0) * 397) ^ (ViewModelKey != null ? ViewModelKey.GetHashCode() : 0)) * 397 ^ UniqueId.GetHashCode();
      }
    }

    public DynamicViewCompositionKey(string viewKey, string viewModelKey, Guid uniqueId) : base(viewKey, viewModelKey)
    {
      UniqueId = uniqueId;
    }

    /// <summary>
    /// Without an id, UniqueId keeps its default, so two such keys with equal view and view-model
    /// keys are equal.
    /// </summary>
    public DynamicViewCompositionKey(string viewKey, string viewModelKey) : base(viewKey, viewModelKey)
    {
    }

    public Guid UniqueId { get; }
  }
}
