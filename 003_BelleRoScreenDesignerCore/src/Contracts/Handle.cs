/*
 * Value type for one designer handle: an id, a parent id, integer coordinates, a colour and a
 * visibility flag.
 */
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Contracts
{
    //To support visual designer
    public struct Handle
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public Color Color { get; set; }
        public bool IsVisible { get; set; }

        /// <summary>
        /// Creates a visible, transparent handle whose parent id is 0.
        /// </summary>
        public Handle(int id, int x, int y)
        {
            Id = id;
            X = x;
            Y = y;
            Color = Colors.Transparent;
            IsVisible = true;
            ParentId = 0;
        }

        public Handle(int id, int x, int y, int parentId, bool isVisible, Color color)
        {
            Id = id;
            X = x;
            Y = y;
            Color = color;
            IsVisible = isVisible;
            ParentId = parentId;
        }

    }
}
