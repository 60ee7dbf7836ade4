namespace BRASANO.Core.Internals
{
    /// <summary>
    /// A transform that scripts build step by step; each step applies after the ones before it.
    /// </summary>
    public interface ITransform
    {
        /// <summary>
        /// The drawing engine's transform object this stands for.
        /// </summary>
        object GetImplementation();

        void reset();

        ITransform rotate(int angle);

        ITransform scale(double width, double height);

        ITransform translate(int deltaX, int deltaY);
    }
}
