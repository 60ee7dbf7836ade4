using System.Windows.Controls;

namespace Bellero.Start.Views
{
    /// <summary>
    /// The explorer's tree, the data area of the ExplorerView.
    /// </summary>
    public partial class ExplorerTree : TreeView
    {
        public ExplorerTree()
        {
            InitializeComponent();
        }
    }
}
