/*
 * Makes the views this collection view source generates VirtualizedCollectionView instead of the
 * default type.
 */
using System.Windows;
using System.Windows.Data;

namespace Bellero.Core.DataVirtualization;

public class VirtualizedCollectionViewSource : CollectionViewSource
{
    static VirtualizedCollectionViewSource()
    {
        // This changes only the default for this class, so an explicit CollectionViewType still
        // takes precedence.
        CollectionViewTypeProperty.OverrideMetadata(typeof(VirtualizedCollectionViewSource),
            new FrameworkPropertyMetadata(typeof(VirtualizedCollectionView)));
    }
}
