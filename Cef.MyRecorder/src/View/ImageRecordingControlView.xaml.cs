/*
 * Lets the user drag a snapshot rectangle around this control while keeping it inside the
 * control's bounds, and attaches a resizing adorner to that rectangle. The rectangle is centred
 * once, on the first size change after it has been measured. The mouse-move handler is hooked to
 * the control and also to its hosting window, so moving the mouse anywhere in the window updates
 * the rectangle while a drag is active. The control also exposes a Browser dependency property,
 * and a separate event-args class carries an image command's settings and region.
 */
using CefSharp.Wpf;
using Cef.Replay.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Cef.MyRecorder.View
{
    /// <summary>
    /// ImageRecordingControlView.xaml 的互動邏輯
    /// </summary>
    public partial class ImageRecordingControlView : UserControl
    {

        public ImageRecordingControlView()
        {
            InitializeComponent();
            InitializeFocusingArea();
        }

        /// <summary>
        /// Adorner layer found for snapshotArea; it holds the ResizingAdorner that supplies
        /// resizing.
        /// </summary>
        private AdornerLayer _snapshotAreaAdornerLayer;

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
         
            if (_isCentered) return;

            Window window = Window.GetWindow(this);
            // Window.GetWindow can return null before the control is in a window; the handler is
            // removed first, so the window holds it once however often this runs.
            if (window != null)
            {
                window.MouseMove -= ImageRecordingControlView_MouseMove;
                window.MouseMove += ImageRecordingControlView_MouseMove;
            }

            // Horizontal centring, for example a width of 800 and a snapshot width of 200 give a
            // left of 300.
            Canvas.SetLeft(snapshotArea, (sizeInfo.NewSize.Width - snapshotArea.ActualWidth) / 2);
            // The command area's height is counted twice in the vertical centring, for example a
            // height of 600, a snapshot of 200 and a command area of 50 give (600 - 300) / 2 =
            // 150.
            Canvas.SetTop(snapshotArea, (sizeInfo.NewSize.Height - (snapshotArea.ActualHeight + commandArea.ActualHeight * 2)) / 2);

            // Before layout the snapshot width is 0, so the flag stays false and centring runs
            // again on the next size change.
            if (snapshotArea.ActualWidth > 1) _isCentered = true; // 只置中一次即可
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.MouseMove -= ImageRecordingControlView_MouseMove;
                window.MouseMove += ImageRecordingControlView_MouseMove;
            }
        }

        private void InitializeFocusingArea()
        {
            _snapshotAreaAdornerLayer = AdornerLayer.GetAdornerLayer(snapshotArea);
            _snapshotAreaAdornerLayer.Add(new ResizingAdorner(snapshotArea));

            MouseLeftButtonDown += ImageRecordingControlView_MouseLeftButtonDown;
            MouseLeftButtonUp += ImageRecordingControlView_MouseLeftButtonUp;
            MouseMove += ImageRecordingControlView_MouseMove;
        }

        /// <summary>
        /// Drag state: the press point in root coordinates and the snapshot's Canvas position at
        /// that moment.
        /// </summary>
        private Point _startPoint;
        private double _originalLeft;
        private double _originalTop;

        private void ImageRecordingControlView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only when the press lands directly on the snapshot or command area and
            // not on one of the listed input controls.
            if ((e.OriginalSource == snapshotArea || e.OriginalSource == commandArea) &&
                 e.OriginalSource != action_cbx && e.OriginalSource != value_txt && e.OriginalSource != scroll_cbx && e.OriginalSource != comment_txt)
            {
                // Marking the press handled keeps it from routing further while a drag begins.
                e.Handled = true;

                _startPoint = e.GetPosition(root);
                _originalLeft = Canvas.GetLeft(snapshotArea);
                _originalTop = Canvas.GetTop(snapshotArea);

                _isDragging = true;
            }
        }

        private void ImageRecordingControlView_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                Point pos = Mouse.GetPosition(root);
                // The grab offset stays fixed, for example a start point of 100 and an original
                // left of 50 give an offset of 50, so a mouse X of 180 puts the left edge at 130.
                double x = pos.X - (_startPoint.X - _originalLeft);
                double y = pos.Y - (_startPoint.Y - _originalTop);
                
                // X is kept within 0 to ActualWidth minus the snapshot width, so the rectangle
                // cannot leave the control horizontally.
                if (x < 0)
                {
                    x = 0;
                }
                else if (x + snapshotArea.ActualWidth > ActualWidth)
                {
                    x = ActualWidth - snapshotArea.ActualWidth;
                }
                
                // Y uses the same clamp against ActualHeight and the snapshot height only.
                if (y < 0)
                {
                    y = 0;
                }
                else if (y + snapshotArea.ActualHeight > ActualHeight)
                {
                    y = ActualHeight - snapshotArea.ActualHeight;
                }

                Canvas.SetLeft(snapshotArea, x);
                Canvas.SetTop(snapshotArea, y);
            }
        }

        private void ImageRecordingControlView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any left-button release here ends a drag, including a release that did not start
            // one.
            e.Handled = true;
            _isDragging = false;
        }

        private bool _isCentered = false;
        private bool _isDragging = false;

        #region Browser Dependency Property

        /// <summary>
        /// Registered with default metadata, so the default value is null and no change callback
        /// runs.
        /// </summary>
        public static readonly DependencyProperty BrowserProperty =
            DependencyProperty.Register("Browser", typeof(ChromiumWebBrowser), typeof(ImageRecordingControlView), new FrameworkPropertyMetadata());

        public ChromiumWebBrowser Browser
        {
            get { return (ChromiumWebBrowser)GetValue(BrowserProperty); }
            set { SetValue(BrowserProperty, value); }
        }

        #endregion Browser Dependency Property   
    }

    /// <summary>
    /// Carries an image command's kind, click, move and find modes, the image as a string, a
    /// confidence level, typed value and comment, and the image region's position and size.
    /// </summary>
    public class ImageRecordingControlEventArgs : EventArgs
    {
        public ImageCommandKind Mode { get; set; }

        public ClickHowModes ClickHowMode { get; set; }

        public MoveModes MoveMode { get; set; }

        public FindModes FindMode { get; set; }

        public string Image { get; set; }

        public float ConfidenceLevel { get; set; }

        public string TypedValue { get; set; }

        public string TypedComment { get; set; }

        public double ImageX { get; set; }

        public double ImageY { get; set; }

        public double ImageWidth { get; set; }

        public double ImageHeight { get; set; }
    }
}
