/*
 * A one-time binding to ScreenUniqueId on the nearest ancestor implementing IScreenAssociated, so
 * an element picks up its screen's id without naming a source.
 */
using System.Windows.Data;
using Bellero.Core.TabManagement;

namespace Bellero.Core
{
    public class ScreenIdBinding : Binding
    {
        public ScreenIdBinding()
            : base(nameof(IScreenAssociated.ScreenUniqueId))
        {
            Mode = BindingMode.OneTime;
            RelativeSource = ScreenSource;
        }

        private static readonly RelativeSource ScreenSource = new RelativeSource(RelativeSourceMode.FindAncestor)
        {
            AncestorType = typeof(IScreenAssociated)
        };
    }
}
