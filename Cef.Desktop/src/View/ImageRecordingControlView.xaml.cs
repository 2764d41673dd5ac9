using Cef.Desktop.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System;
using Cef.MyRecorder.View;

namespace Cef.Desktop.View
{
    /// <summary>
    /// ImageRecordingControlView contrôle la prise de l'instantané d'écran:
    /// - une zone où on prend l'image de l'instantané pour l'associer à l'action;
    /// - une interface minimale de commande pour l'association d'une action au snapshot.
    /// </summary>
    public partial class ImageRecordingControlView : UserControl
    {

        #region Variables.

        private bool _isCentered;
        private AdornerLayer _snapshotAreaAdornerLayer;

        // Variables d'instance pour la gestion de la translation de snapshotArea
        private Point _startPoint;
        private double _originalLeft;
        private double _originalTop;
        private bool _isDragging = false;
        private Window _window;

        #endregion

        #region Constructors.

        public ImageRecordingControlView()
        {
            this.InitializeComponent();
            // Alpha 1 keeps the frame almost invisible yet still hit-testable, so clicks inside it
            // start a drag; a null or fully transparent fill would let clicks fall through to the
            // canvas.
            this.SnapshotAreaBrush = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255));
            this.InitializeFocusingArea();
        }

        #endregion

        #region Methods.

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Rien à faire en mode conception.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Centering happens once; later resizes must not snap the frame back after the user
            // has moved it.
            if (_isCentered)
            {
                return;
            }

            // Ecouteur de mouvement de souris.
            Window.GetWindow(this).MouseMove -= ImageRecordingControlView_MouseMove;
            Window.GetWindow(this).MouseMove += ImageRecordingControlView_MouseMove;

            // Centre la zone de snapshot.
            Canvas.SetLeft(this.snapshotArea, (sizeInfo.NewSize.Width - this.snapshotArea.ActualWidth) / 2);
            // Twice the command strip's height is reserved below the frame when centering
            // vertically.
            Canvas.SetTop(this.snapshotArea, (sizeInfo.NewSize.Height - (this.snapshotArea.ActualHeight + this.commandArea.ActualHeight * 2)) / 2);

            // Until layout has given the frame a real width the centering is retried on the next
            // size change; the window's MouseMove handler is added once only.
            if (this.snapshotArea.ActualWidth > 1)
            {
                this._isCentered = true;
            }
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);


            // Ajoute un ecouteur sur la fenêtre pour surveiller le mouvement de la souris
            if (_window != null)
            {
                // The window left behind keeps no handler, so it does not hold this control.
                _window.MouseMove -= ImageRecordingControlView_MouseMove;
            }
            Window window = _window = Window.GetWindow(this);
            if (window != null)
            {
                // Listening on the window as well keeps the drag going when the pointer moves
                // faster than the frame and leaves this control.
                window.MouseMove -= ImageRecordingControlView_MouseMove;
                window.MouseMove += ImageRecordingControlView_MouseMove;
            }
        }

        /// <summary>
        /// Ajoute l'adorner de redimensionnement à la zone de snapshot et les écouteurs de souris.
        /// </summary>
        private void InitializeFocusingArea()
        {
            // Called from the constructor, so an adorner layer must already be found for the
            // frame; the AdornerDecorator in the XAML provides it, and without it this returns
            // null and Add throws.
            this._snapshotAreaAdornerLayer = AdornerLayer.GetAdornerLayer(this.snapshotArea);
            this._snapshotAreaAdornerLayer.Add(new ResizingAdorner(this.snapshotArea));

            this.MouseLeftButtonDown += this.ImageRecordingControlView_MouseLeftButtonDown;
            this.MouseLeftButtonUp += this.ImageRecordingControlView_MouseLeftButtonUp;
            this.MouseMove += this.ImageRecordingControlView_MouseMove;
        }

        private void ImageRecordingControlView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only when the press lands directly on the frame or the strip's
            // background, not on a child inside them.
            if (e.OriginalSource == snapshotArea || e.OriginalSource == commandArea)
            {
                if (e.OriginalSource != this.action_cbx
                    && e.OriginalSource != this.value_txt
                    && e.OriginalSource != this.scroll_cbx
                    && e.OriginalSource != this.comment_txt)
                {
                    // Marking the press handled keeps it from reaching other handlers while the
                    // drag runs.
                    e.Handled = true;
                    // The press point and the frame's position are both kept so each move keeps
                    // the grab offset; e.g. a press at (150, 80) on a frame at (100, 50) places
                    // the frame at pointer minus (50, 30).
                    _startPoint = e.GetPosition(root);
                    _originalLeft = Canvas.GetLeft(snapshotArea);
                    _originalTop = Canvas.GetTop(snapshotArea);
                    _isDragging = true;
                    // The release then reaches this control even outside it, so the drag ends.
                    this.CaptureMouse();
                }
            }
        }

        // Ce code active l'opération de déplacement
        private void ImageRecordingControlView_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                Point currentPoint = Mouse.GetPosition(root);
                // Pointer minus grab offset gives the frame's new top-left corner.
                double offsetX = currentPoint.X - (_startPoint.X - _originalLeft);
                double offsetY = currentPoint.Y - (_startPoint.Y - _originalTop);

                // Limiter la position du déplacement à l'intérieur des limites de la fenêtre
                if (offsetX < 0)
                    offsetX = 0;
                else if (offsetX + snapshotArea.ActualWidth > this.ActualWidth)
                    offsetX = this.ActualWidth - snapshotArea.ActualWidth;

                // Clamping keeps the whole frame inside the control; if the frame is larger than
                // the control, the upper bound gives a negative value.
                if (offsetY < 0)
                    offsetY = 0;
                else if (offsetY + snapshotArea.ActualHeight > this.ActualHeight)
                    offsetY = this.ActualHeight - snapshotArea.ActualHeight;

                Canvas.SetLeft(snapshotArea, offsetX);
                Canvas.SetTop(snapshotArea, offsetY);

                // Checked on every move so the main window steps aside as soon as the frame
                // reaches it.
                CheckCommandWindowOverlap();
            }
        }

        /// <summary>
        /// Frame coordinates are control-relative while the command window's are screen
        /// coordinates, so the test relies on the overlay starting at the screen origin. Only the
        /// frame's two top corners are tested.
        /// </summary>
        private void CheckCommandWindowOverlap()
        {
            if (Desktop == null || CommandWindow == null)
                return;

            // Obtenir les coordonnées de snapshotArea
            double snapshotAreaLeft = Canvas.GetLeft(snapshotArea);
            double snapshotAreaTop = Canvas.GetTop(snapshotArea);
            double snapshotAreaRight = snapshotAreaLeft + snapshotArea.ActualWidth;


            // Créer un rectangle représentant la zone de la fenêtre Command Window
            Rect rectCommandWindow = new Rect(CommandWindow.Left, CommandWindow.Top, CommandWindow.ActualWidth, CommandWindow.ActualHeight);

            // Vérifier si l'un des coins supérieurs de snapshotArea est dans la zone de la fenêtre Command Window
            if (rectCommandWindow.Contains(snapshotAreaLeft, snapshotAreaTop)
                || rectCommandWindow.Contains(snapshotAreaRight, snapshotAreaTop))
            {
                // Déterminer l'écran actuel de la fenêtre window
                System.Windows.Forms.Screen currentScreen = GetScreen(CommandWindow);
                // The screen's bounds are in pixels; Left and ActualWidth in device-independent units.
                double pixelsPerUnit = VisualTreeHelper.GetDpi(CommandWindow).DpiScaleX;

                // Ajuster la position de la fenêtre Command Window
                if (CommandWindow.Left <= currentScreen.Bounds.Width / 2 / pixelsPerUnit)
                {
                    // Si la fenêtre est du côté gauche de l'écran, déplacer vers la partie droit
                    this.CommandWindow.Left = currentScreen.Bounds.Right / pixelsPerUnit - this.CommandWindow.ActualWidth;
                }
                else
                {
                    // Sinon, déplacer vers la partie gauche de l'écran
                    this.CommandWindow.Left = 0;
                }
            }
        }


        private void ImageRecordingControlView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Release is handled even when no drag was active, and always ends any drag.
            e.Handled = true;
            _isDragging = false;
            this.ReleaseMouseCapture();
        }

        #endregion

        #region DependencyProperty

        public static readonly DependencyProperty DesktopProperty
        = DependencyProperty.Register(nameof(Desktop)
            , typeof(DesktopRecorderWindow)
            , typeof(ImageRecordingControlView)
            , new FrameworkPropertyMetadata(null));

        public DesktopRecorderWindow Desktop
        {
            get
            {
                return (DesktopRecorderWindow)GetValue(DesktopProperty);
            }
            set
            {
                // Setting the property in code pushes the window to the view model only when the
                // DataContext is already an ImageRecordingControlViewModel; a DataContext assigned
                // later gets nothing.
                SetValue(DesktopProperty, value);

                if (this.DataContext is ImageRecordingControlViewModel)
                {
                    (this.DataContext as ImageRecordingControlViewModel).Desktop = value;
                }
            }
        }

        #endregion

        #region CommandWindow

        public static readonly DependencyProperty CommandWindowProperty
            = DependencyProperty.Register(nameof(CommandWindow)
                , typeof(Window)
                , typeof(ImageRecordingControlView)
                , new FrameworkPropertyMetadata(null));

        public Window CommandWindow
        {
            get
            {
                return (Window)this.GetValue(CommandWindowProperty);
            }
            set
            {
                // Each non-null assignment subscribes again and the old window's handlers are
                // never removed, so assigning the same window twice runs the handlers twice.
                this.SetValue(CommandWindowProperty, value);

                if (value != null)
                {
                    value.LocationChanged += CommandWindow_LocationChanged;
                    value.SizeChanged += CommandWindow_SizeChanged;
                    // The window's area is known from the start, not only after it first moves.
                    CommandWindow_LocationChanged(value, EventArgs.Empty);
                }
            }
        }

        private void CommandWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The 7-unit offset is added to both X and Y; width and height are copied unchanged.
            CommandWindowX = (sender as Window).Left + 7;
            CommandWindowY = (sender as Window).Top + 7;
            CommandWindowWidth = e.NewSize.Width;
            CommandWindowHeight = e.NewSize.Height;
        }

        private void CommandWindow_LocationChanged(object sender, EventArgs e)
        {
            CommandWindowX = (sender as Window).Left + 7;
            CommandWindowY = (sender as Window).Top + 7;
            // A move does not change size, but width and height are refreshed here as well so all
            // four values stay in step.
            CommandWindowWidth = (sender as Window).ActualWidth;
            CommandWindowHeight = (sender as Window).ActualHeight;
        }

        public static readonly DependencyProperty CommandWindowXProperty
           = DependencyProperty.Register(nameof(CommandWindowX)
               , typeof(double)
               , typeof(ImageRecordingControlView)
               , new FrameworkPropertyMetadata((double)0));

        public double CommandWindowX
        {
            get { return (double)this.GetValue(CommandWindowXProperty); }
            set { this.SetValue(CommandWindowXProperty, value); }
        }

        public static readonly DependencyProperty CommandWindowYProperty
           = DependencyProperty.Register(nameof(CommandWindowY)
               , typeof(double)
               , typeof(ImageRecordingControlView)
               , new FrameworkPropertyMetadata((double)0));

        public double CommandWindowY
        {
            get { return (double)this.GetValue(CommandWindowYProperty); }
            set { this.SetValue(CommandWindowYProperty, value); }
        }

        public static readonly DependencyProperty CommandWindowWidthProperty
           = DependencyProperty.Register(nameof(CommandWindowWidth)
               , typeof(double)
               , typeof(ImageRecordingControlView)
               , new FrameworkPropertyMetadata((double)0));

        public double CommandWindowWidth
        {
            get { return (double)this.GetValue(CommandWindowWidthProperty); }
            set { this.SetValue(CommandWindowWidthProperty, value); }
        }

        public static readonly DependencyProperty CommandWindowHeightProperty
           = DependencyProperty.Register(nameof(CommandWindowHeight)
               , typeof(double)
               , typeof(ImageRecordingControlView)
               , new FrameworkPropertyMetadata((double)0));

        public double CommandWindowHeight
        {
            get { return (double)this.GetValue(CommandWindowHeightProperty); }
            set { this.SetValue(CommandWindowHeightProperty, value); }
        }

        public static readonly DependencyProperty SnapshotAreaBrushProperty
            = DependencyProperty.Register(nameof(SnapshotAreaBrush)
                , typeof(Brush)
                , typeof(ImageRecordingControlView)
                , new FrameworkPropertyMetadata(null));

        public Brush SnapshotAreaBrush
        {
            get
            {
                return (Brush)this.GetValue(SnapshotAreaBrushProperty);
            }
            set
            {
                this.SetValue(SnapshotAreaBrushProperty, value);
            }
        }



        /// <summary>
        /// Uses the native handle, so the window must already be shown; the Windows Forms Screen
        /// works in pixels while WPF Left/Top are device-independent units, and they differ when
        /// scaling is not 100%.
        /// </summary>
        public static System.Windows.Forms.Screen GetScreen(Window window)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(window);
            return System.Windows.Forms.Screen.FromHandle(helper.Handle);
        }




        #endregion



    }
}
