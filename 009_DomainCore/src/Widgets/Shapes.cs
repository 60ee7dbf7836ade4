/*
 * Declares the primitive shape elements, each a thin subclass of ScreenElementBase with an
 * internal constructor taking a name, so instances can only be created from within this assembly.
 */
namespace Domain.Core.Widgets
{
    // The primitive shapes; each one's subtype is its class name.

    public class Arch : ScreenElementBase
    {
        /// <summary>
        /// Because the subtype string comes from nameof, renaming a class also changes the subtype
        /// it passes to the base.
        /// </summary>
        internal Arch(string name) : base(name, nameof(Arch))
        {
        }
    }

    public class Doughnut : ScreenElementBase
    {
        internal Doughnut(string name) : base(name, nameof(Doughnut))
        {
        }
    }

    public class Ellipse : ScreenElementBase
    {
        internal Ellipse(string name) : base(name, nameof(Ellipse))
        {
        }
    }

    public class Image : ScreenElementBase
    {
        internal Image(string name) : base(name, nameof(Image))
        {
        }
    }

    public class Pie : ScreenElementBase
    {
        internal Pie(string name) : base(name, nameof(Pie))
        {
        }
    }

    public class Polygon : ScreenElementBase
    {
        internal Polygon(string name) : base(name, nameof(Polygon))
        {
        }
    }

    public class Rectangle : ScreenElementBase
    {
        internal Rectangle(string name) : base(name, nameof(Rectangle))
        {
        }
    }

    /// <summary>
    /// SymPolygon differs from Polygon here only in the subtype string handed to the base
    /// constructor.
    /// </summary>
    public class SymPolygon : ScreenElementBase
    {
        internal SymPolygon(string name) : base(name, nameof(SymPolygon))
        {
        }
    }
}
