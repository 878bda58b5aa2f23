/*
 * Draws a rectangle of a given size and brush over an adorned element and shifts it by a left and
 * top offset. The offset is applied in GetDesiredTransform as a translation appended after the
 * layer's own transform, and each offset change asks the owning adorner layer to recompute that
 * transform. The rectangle is the adorner's single visual child and is measured and arranged
 * directly.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SolraVio.UI.DragDrop {
    public class DragAdorner : Adorner
    {
        private Rectangle _child;
        private double _leftOffset;
        private double _topOffset;

        public DragAdorner(UIElement adornedElement, Size size, Brush brush)
            : base(adornedElement)
        {
            // Turning off hit testing lets mouse hit tests pass through the rectangle to the
            // elements beneath it.
            _child = new Rectangle {Fill = brush, Width = size.Width, Height = size.Height, IsHitTestVisible = false};
        }

        /// <summary>
        /// Base transform first, then the offset, so offsets (30, 10) move the rectangle 30 right
        /// and 10 down from where the layer would place it.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_leftOffset, _topOffset));
            return result;
        }

        public double OffsetLeft
        {
            get { return _leftOffset; }
            set
            {
                _leftOffset = value;
                UpdateLocation();
            }
        }

        public double OffsetTop
        {
            get { return _topOffset; }
            set
            {
                _topOffset = value;
                UpdateLocation();
            }
        }

        /// <summary>
        /// Changes both offsets with a single layer update instead of the two the properties would
        /// trigger.
        /// </summary>
        public void SetOffsets(double left, double top)
        {
            _leftOffset = left;
            _topOffset = top;
            UpdateLocation();
        }

        /// <summary>
        /// The desired size follows the rectangle's fixed Width and Height set in the constructor.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// The index is ignored because VisualChildrenCount is 1, so only the rectangle can be
        /// requested.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Before the adorner is added to a layer, Parent is not an AdornerLayer and nothing is
        /// updated; the stored offsets are still read when GetDesiredTransform runs later.
        /// </summary>
        private void UpdateLocation()
        {
            AdornerLayer adornerLayer = Parent as AdornerLayer;
            if (adornerLayer != null)
                adornerLayer.Update(AdornedElement);
        }
    }
}
