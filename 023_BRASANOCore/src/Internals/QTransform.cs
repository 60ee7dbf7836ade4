/*
 * Builds a WPF TransformGroup by appending rotate, scale and translate children in call order.
 * Each call returns the object itself so calls can chain, and GetImplementation exposes the live
 * group.
 */
using System.Windows.Media;

namespace BRASANO.Core.Internals
{
    public class QTransform : ITransform
    {
        private TransformGroup transformGroup;

        public QTransform()
        {
            reset();
        }

        public object GetImplementation() => transformGroup;

        /// <summary>
        /// Replaces the group rather than clearing it, so a group returned earlier by
        /// GetImplementation keeps its children.
        /// </summary>
        public void reset() => transformGroup = new TransformGroup();

        public ITransform rotate(int angle)
        {
            var rotateTransform = new RotateTransform(angle);
            transformGroup.Children.Add(rotateTransform);
            return this;
        }

        public ITransform scale(double width, double height)
        {
            var scaleTransform = new ScaleTransform(width, height);
            transformGroup.Children.Add(scaleTransform);
            return this;
        }

        public ITransform translate(int deltaX, int deltaY)
        {
            var translateTransform = new TranslateTransform(deltaX, deltaY);
            transformGroup.Children.Add(translateTransform);
            return this;
        }
    }
}
