using System.Collections.ObjectModel;

namespace MELSALIO.Swf.CommonControls.Tree
{
    /// <summary>
    /// An item shown in a TreeList; its children become the rows beneath it. Items added to
    /// Children later are shown as they come.
    /// </summary>
    public interface ITreeModel
    {
        ObservableCollection<object> Children { get; }
    }
}
