/*
 * Groups required handles with the paths between them, an optional line thickness and a colour map
 * under two integer keys; the path list and the map start empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    public class CustomHandleInfo
    {
        public CustomHandleInfo(IList<Handle> handles)
        {
            Handles = handles ?? throw new ArgumentNullException(nameof(handles));
        }
        
        public IList<HandlePath> HandlePaths { get; } = new List<HandlePath>();
        public IList<Handle> Handles { get; }
        public int OptionalLineThickness { get; set; }
        public IDictionary<int, IDictionary<int, Color>> IdColorMap { get; } = new Dictionary<int, IDictionary<int, Color>>();
    }
}
