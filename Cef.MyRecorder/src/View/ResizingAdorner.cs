/*
 * Puts four small draggable thumbs on the corners of an element and resizes the element as they
 * are dragged. The top and left corners also move Canvas.Top or Canvas.Left so the opposite edge
 * stays put. Width and height are clamped from below by the dragged thumb's desired size, and
 * EnforceSize caps them at the parent's actual size. The thumbs are held in a VisualCollection,
 * which the VisualChildrenCount and GetVisualChild overrides expose so WPF renders them and
 * hit-tests them.
 */
namespace Cef.MyRecorder.View
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    public class ResizingAdorner : Adorner
    {
        public ResizingAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The collection must exist before BuildAdornerCorner runs, because that method adds
            // each thumb to it.
            this._visualChildren = new VisualCollection(this);
            // Each field starts null, so each call creates exactly one thumb, with a cursor
            // matching its diagonal.
            this.BuildAdornerCorner(ref this._topLeft, Cursors.SizeNWSE);
            this.BuildAdornerCorner(ref this._topRight, Cursors.SizeNESW);
            this.BuildAdornerCorner(ref this._bottomLeft, Cursors.SizeNESW);
            this.BuildAdornerCorner(ref this._bottomRight, Cursors.SizeNWSE);

            this._bottomLeft.DragDelta += HandleBottomLeft;
            this._bottomRight.DragDelta += HandleBottomRight;
            this._topLeft.DragDelta += HandleTopLeft;
            this._topRight.DragDelta += HandleTopRight;
        }

        /// <summary>
        /// The ref parameter lets this method assign the caller's field. A thumb that already
        /// exists is left alone, so no duplicate is added.
        /// </summary>
        private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            if (cornerThumb != null)
            {
                return;
            }

            cornerThumb = new Thumb
                          {
                              Cursor = customizedCursor,
                              Height = 10,
                              Width = 10,
                              Opacity = 0.4,
                              Background = new SolidColorBrush(System.Windows.Media.Colors.MediumBlue)
                          };
            
            // Adding the thumb to the collection makes it a visual child of this adorner.
            _visualChildren.Add(cornerThumb);
        }

        private void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {
            var fe = this.AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (fe == null || thumb == null) return;

            // EnforceSize runs first so an auto (NaN) width or height becomes a real number before
            // the arithmetic, which would otherwise stay NaN.
            this.EnforceSize(fe);

            // For example, width 100 dragged by −95 gives max(5, 10) = 10 with a 10-wide thumb, so
            // the element never shrinks below the thumb.
            fe.Width = System.Math.Max(fe.Width + args.HorizontalChange, thumb.DesiredSize.Width);
            fe.Height = System.Math.Max(args.VerticalChange + fe.Height, thumb.DesiredSize.Height);
        }

        private void HandleTopRight(object sender, DragDeltaEventArgs args)
        {
            var fe = this.AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (fe == null || thumb == null) return;

            this.EnforceSize(fe);

            fe.Width = System.Math.Max(fe.Width + args.HorizontalChange, thumb.DesiredSize.Width);

            // Only change height/top if the height won't end up below the minimum.
            var origHeight = fe.Height;
            // Dragging up gives a negative VerticalChange, so subtracting it grows the height.
            var newHeight = System.Math.Max(fe.Height - args.VerticalChange, thumb.DesiredSize.Height);
            var origTop = System.Windows.Controls.Canvas.GetTop(fe);
            fe.Height = newHeight;

            // The top moves by the clamped height change, not the raw delta, so the bottom edge
            // stays fixed. For example, height 50 and top 100 dragged down by 20 give height 30
            // and top 100 − (30 − 50) = 120, and the bottom stays at 150.
            System.Windows.Controls.Canvas.SetTop(fe, origTop - (newHeight - origHeight));
        }

        private void HandleTopLeft(object sender, DragDeltaEventArgs args)
        {
            var fe = this.AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (fe == null || thumb == null) return;

            this.EnforceSize(fe);

            // Only change width/left if the width won't end up below the minimum.
            var origWidth = fe.Width;
            // This mirrors the top edge on the horizontal axis: the left moves by the clamped
            // width change so the right edge stays fixed.
            var newWidth = System.Math.Max(fe.Width - args.HorizontalChange, thumb.DesiredSize.Width);
            var origLeft = System.Windows.Controls.Canvas.GetLeft(fe);
            fe.Width = newWidth;

            System.Windows.Controls.Canvas.SetLeft(fe, origLeft - (newWidth - origWidth));

            // Only change height/top if the height won't end up below the minimum.
            var origHeight = fe.Height;
            var newHeight = System.Math.Max(fe.Height - args.VerticalChange, thumb.DesiredSize.Height);
            var origTop = System.Windows.Controls.Canvas.GetTop(fe);
            fe.Height = newHeight;

            System.Windows.Controls.Canvas.SetTop(fe, origTop - (newHeight - origHeight));
        }

        private void HandleBottomLeft(object sender, DragDeltaEventArgs args)
        {
            var fe = this.AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (fe == null || thumb == null) return;

            this.EnforceSize(fe);
            // The bottom edge moves down freely, so no Canvas.Top adjustment is needed.
            fe.Height = System.Math.Max(args.VerticalChange + fe.Height, thumb.DesiredSize.Height);

            // Only change width/left if the width won't end up below the minimum.
            var origWidth = fe.Width;
            var newWidth = System.Math.Max(fe.Width - args.HorizontalChange, thumb.DesiredSize.Width);
            var origLeft = System.Windows.Controls.Canvas.GetLeft(fe);

            fe.Width = newWidth;
            System.Windows.Controls.Canvas.SetLeft(fe, origLeft - (newWidth - origWidth));
        }

        /// <summary>
        /// Each thumb's rect is sized by this adorner's own DesiredSize and shifted back by half of
        /// it, so its centre sits on a corner of the adorned element's desired size. For example, a
        /// 200×100 element and a 10×10 size put the top-right rect at (195, −5).
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var adornedElementWidth = this.AdornedElement.DesiredSize.Width;
            var adornedElementHeight = this.AdornedElement.DesiredSize.Height;
            var desiredWidth = (this.DesiredSize.Width);
            var desiredHeight = (this.DesiredSize.Height);

            _topLeft.Arrange(new Rect(-desiredWidth / 2, -desiredHeight / 2, desiredWidth, desiredHeight));
            _topRight.Arrange(new Rect(adornedElementWidth - desiredWidth / 2, -desiredHeight / 2,
                                       desiredWidth, desiredHeight));
            _bottomLeft.Arrange(new Rect(-desiredWidth / 2, adornedElementHeight - desiredHeight / 2,
                                         desiredWidth, desiredHeight));
            _bottomRight.Arrange(new Rect(adornedElementWidth - desiredWidth / 2,
                                          adornedElementHeight - desiredHeight / 2, desiredWidth, desiredHeight));
            return finalSize;
        }

        private void EnforceSize(FrameworkElement adornedElement)
        {
            // double.Equals treats NaN as equal to NaN, unlike ==, so this check does catch an
            // unset width.
            if (adornedElement.Width.Equals(double.NaN))
                adornedElement.Width = adornedElement.DesiredSize.Width;
            if (adornedElement.Height.Equals(double.NaN))
                adornedElement.Height = adornedElement.DesiredSize.Height;

            // The maximum size is refreshed from the parent's current actual size on every drag.
            // It is skipped when the parent is not a FrameworkElement.
            var parent = adornedElement.Parent as FrameworkElement;
            if (parent != null)
            {
                adornedElement.MaxHeight = parent.ActualHeight;
                adornedElement.MaxWidth = parent.ActualWidth;
            }
        }

        /// <summary>
        /// WPF uses this count and GetVisualChild to walk the thumbs for layout, rendering and hit
        /// testing.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _visualChildren.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visualChildren[index];
        }

        /// <summary>
        /// This collection owns the four corner thumbs as visual children of the adorner.
        /// </summary>
        private VisualCollection _visualChildren;

        private Thumb _topLeft;
        private Thumb _topRight;
        private Thumb _bottomLeft;
        private Thumb _bottomRight;

    }
}
