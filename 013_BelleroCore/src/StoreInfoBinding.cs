/*
 * One-time WPF binding to StoreInfo on the nearest visual ancestor of type IStoreAssociated.
 */
using System.Windows.Data;
using Domain.Core.Common;

namespace Bellero.Core
{
  public class StoreInfoBinding : System.Windows.Data.Binding
  {
    /// <summary>
    /// One RelativeSource instance is shared by every binding.
    /// </summary>
    private static readonly RelativeSource StoreSource = new RelativeSource(RelativeSourceMode.FindAncestor){AncestorType = typeof(IStoreAssociated)};
    public StoreInfoBinding() : base("StoreInfo")
    {
      Mode = BindingMode.OneTime;
      RelativeSource = StoreSource;
    }
  }
}
