/*
 * Holds a fore and back WPF Pen, both fixed in the constructor and never checked for null.
 */
using System.Windows.Media;

namespace BRASANO.Core.Contracts
{
    public class StrokePens
    {
        #region Constructors

        public StrokePens(Pen forePen, Pen backPen)
        {
            ForePen = forePen;
            BackPen = backPen;
        }

        #endregion Constructors

        #region Properties

        public Pen ForePen { get; }
        public Pen BackPen { get; }

        #endregion Properties
    }
}
