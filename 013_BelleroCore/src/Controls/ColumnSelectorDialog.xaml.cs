/*
 * Code-behind for the column selector dialog view; it only loads its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Bellero.Core.Controls
{
    public partial class ColumnSelectorDialog
    {
        public ColumnSelectorDialog()
        {
            InitializeComponent();
        }
    }
}
