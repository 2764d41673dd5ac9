using Cef.Desktop.Service;
using Cef.Desktop.View;
using Cef.Replay.Model;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Cef.Desktop.ViewModel
{
    /// <summary>
    /// The command strip and the frame of the desktop overlay: Add saves what lies under the frame
    /// on the screen as the reference image in the image folder and hands the step on.
    /// </summary>
    public class ImageRecordingControlViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private DesktopRecorderWindow _desktop;

        private ImageCommandKind _selectedAction;
        private ClickHowModes _behaviorMode;
        private MoveModes _moveMode;
        private FindModes _findMode;

        private KeyboardKeys _selectedKeyboardKey;

        private string _typedValue;

        private string _selectedScrollAction;

        private string _typedComment;

        private float _confidenceLevel = 0.5f;

        private double _imageX;
        private double _imageY;
        private double _imageWidth;
        private double _imageHeight;

        public event EventHandler<ImageRecordingControlEventArgs> CommandAdded;
        public event EventHandler<EventArgs> RecordingStopped;

        public ImageRecordingControlViewModel()
        {
            // Commands are created before any Selected* property is set below, because the
            // SelectedAction setter calls RaiseCanExecuteChanged on AddCommand.
            AddCommand = new RelayCommand(Add, CanAdd);
            AddKeyCommand = new RelayCommand(AddKey);
            StopRecordCommand = new RelayCommand(StopRecord);

            var allowedActions = Enum.GetValues(typeof(ImageCommandKind)).Cast<ImageCommandKind>().ToList();
            allowedActions.Remove(ImageCommandKind.None);
            allowedActions.Remove(ImageCommandKind.Type);
            allowedActions.Remove(ImageCommandKind.ClickRight);
            AllowedActions = new ObservableCollection<ImageCommandKind>(allowedActions);
            SelectedAction = AllowedActions.FirstOrDefault(aa => aa == ImageCommandKind.Click);

            ClickBehaviorModes = new ObservableCollection<ClickHowModes>(Enum.GetValues(typeof(ClickHowModes)).Cast<ClickHowModes>());
            SelectedBehavior = ClickHowModes.Normal;

            MoveModes = new ObservableCollection<MoveModes>(Enum.GetValues(typeof(MoveModes)).Cast<MoveModes>());
            SelectedMoveMode = Cef.Replay.Model.MoveModes.Down;

            FindImageModes = new ObservableCollection<FindModes>(Enum.GetValues(typeof(FindModes)).Cast<FindModes>());
            SelectedFindMode = FindModes.WaitForAppear;

            KeyboardKeysList = new ObservableCollection<KeyboardKeys>(Enum.GetValues(typeof(KeyboardKeys)).Cast<KeyboardKeys>());
            SelectedKeyboardKey = KeyboardKeysList[0];

            // These strings are stored as the step value, so the spellings must match what replay
            // expects.
            AllowedScrollActions = new ObservableCollection<string>(new[] { "Top", "UpPage", "UpHalf", "DownHalf", "DownPage", "Bottom" });
            SelectedScrollAction = AllowedScrollActions[3];

            // The frame's first size.
            ImageWidth = 200;
            ImageHeight = 100;
        }

        /// <summary>
        /// Takes a screenshot of the whole screen and crops the frame's area (X, Y, W, H, in
        /// device-independent units from the screen's origin) out of it into the image folder.
        /// </summary>
        /// <returns>Full path of the saved image, or null when there is nothing to save</returns>
        private string TakeImageAndCrop()
        {
            if (this.Desktop == null)
                return null;

            // DpiX is a non-public static member of SystemParameters, read through reflection.
            var dpiX = (int)typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null);
            // At 144 dpi, zoom = 96 / 144 ≈ 0.667, so X = 100 becomes 150 screenshot pixels.
            float zoom = 96f / dpiX;

            var x = (int)Math.Max(ImageX / zoom, 0);
            var y = (int)Math.Max(ImageY / zoom, 0);
            var w = (int)(ImageWidth / zoom);
            var h = (int)(ImageHeight / zoom);

            if (w == 0 || h == 0)
                return null;

            var imageDirectory = DesktopServiceLocator.ApplicationConfigurationService.GetImageDirectory(true);

            string dpiSuffix = "";
            // The DPI goes into the name only when it differs from 96, for example "_dpi_144".
            if (dpiX != 96)
                dpiSuffix = "_dpi_" + dpiX.ToString();

            var screenshotName = String.Format("desktop_{0:yyyyMMdd}_{0:HHmmssfff}", DateTime.Now) + dpiSuffix + ".png";
            var screenshotPath = Path.Combine(imageDirectory, screenshotName);
            if (File.Exists(screenshotPath))
                return screenshotPath;

            try
            {
                DesktopScreenShot.SaveFullScreenShotToPng(screenshotPath);

                var src = new System.Windows.Media.Imaging.BitmapImage();
                src.BeginInit();
                src.UriSource = new Uri(screenshotPath, UriKind.Absolute);
                // OnLoad reads the whole file during EndInit and releases it, so the same file can
                // be overwritten with the crop below.
                src.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                src.EndInit();

                // CroppedBitmap throws for a rectangle outside its source.
                if (x + w > src.PixelWidth)
                    w = src.PixelWidth - x;
                if (y + h > src.PixelHeight)
                    h = src.PixelHeight - y;

                var cropped = new System.Windows.Media.Imaging.CroppedBitmap(src, new Int32Rect(x, y, w, h));
                using (var fileStream = new FileStream(screenshotPath, FileMode.Truncate))
                {
                    var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(cropped));
                    encoder.Save(fileStream);
                }
            }
            catch (Exception e)
            {
                DesktopServiceLocator.LoggingService.Error(e);
                return null;
            }

            return screenshotPath;
        }

        #region Commands

        private bool CanAdd() { return SelectedAction != ImageCommandKind.None; }
        public RelayCommand AddCommand { get; private set; }
        public void Add()
        {
            if (!CanAdd())
                return;

            string screenshotPath = TakeImageAndCrop();

            string value;
            // Click, Scroll, Find and Move store the mode name; other actions store the typed
            // text, and blank text becomes null.
            switch (this.SelectedAction)
            {
                case ImageCommandKind.Click:
                    value = this.SelectedBehavior.ToString();
                    break;
                case ImageCommandKind.Scroll:
                    value = this.SelectedScrollAction;
                    break;
                case ImageCommandKind.Find:
                    value = SelectedFindMode.ToString();
                    break;
                case ImageCommandKind.Move:
                    value = SelectedMoveMode.ToString();
                    break;
                default:
                    value = String.IsNullOrWhiteSpace(TypedValue) ? null : TypedValue;
                    break;
            }

            var comment = String.IsNullOrWhiteSpace(TypedComment) ? null : TypedComment;

            CommandAdded?.Invoke(this, new ImageRecordingControlEventArgs()
            {
                Mode = this.SelectedAction,
                TypedValue = value,
                TypedComment = comment,
                ClickHowMode = this.SelectedBehavior,
                FindMode = this.SelectedFindMode,
                MoveMode = this.SelectedMoveMode,
                Image = screenshotPath,
                ConfidenceLevel = this.ConfidenceLevel,
                ImageX = this.ImageX,
                ImageY = this.ImageY,
                ImageWidth = this.ImageWidth,
                ImageHeight = this.ImageHeight,
            });
        }

        public RelayCommand AddKeyCommand { get; private set; }
        /// <summary>
        /// Appends the selected key's Description, padded with single spaces, to TypedValue.
        /// </summary>
        public void AddKey()
        {
            if (!CanAdd())
                return;

            FieldInfo fi = typeof(KeyboardKeys).GetField(SelectedKeyboardKey.ToString());
            var descriptionAttrib = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(System.ComponentModel.DescriptionAttribute));

            this.TypedValue += String.Format(" {0} ", descriptionAttrib.Description);
        }

        public RelayCommand StopRecordCommand { get; private set; }
        private void StopRecord()
        {
            RecordingStopped?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The overlay window whose screen area is captured.
        /// </summary>
        public DesktopRecorderWindow Desktop
        {
            get { return _desktop; }
            set { this.Set(ref _desktop, value, false, "Desktop"); }
        }

        public ObservableCollection<ImageCommandKind> AllowedActions { get; private set; }

        public ImageCommandKind SelectedAction
        {
            get { return _selectedAction; }
            set
            {
                this.Set(ref _selectedAction, value, false, "SelectedAction");
                this.AddCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<ClickHowModes> ClickBehaviorModes { get; private set; }
        public ClickHowModes SelectedBehavior
        {
            get { return _behaviorMode; }
            set { this.Set(ref _behaviorMode, value, false, "SelectedBehavior"); }
        }

        public ObservableCollection<MoveModes> MoveModes { get; private set; }
        public MoveModes SelectedMoveMode
        {
            get { return _moveMode; }
            set { this.Set(ref _moveMode, value, false, "SelectedMoveMode"); }
        }

        public ObservableCollection<FindModes> FindImageModes { get; private set; }
        public FindModes SelectedFindMode
        {
            get { return _findMode; }
            set { this.Set(ref _findMode, value, false, "SelectedFindMode"); }
        }

        public ObservableCollection<KeyboardKeys> KeyboardKeysList { get; private set; }
        public KeyboardKeys SelectedKeyboardKey
        {
            get { return _selectedKeyboardKey; }
            set { this.Set(ref _selectedKeyboardKey, value, false, "SelectedKeyboardKey"); }
        }

        public float ConfidenceLevel
        {
            get { return _confidenceLevel; }
            set { this.Set(ref _confidenceLevel, value, false, "ConfidenceLevel"); }
        }

        public String TypedValue
        {
            get { return _typedValue; }
            set { this.Set(ref _typedValue, value, false, "TypedValue"); }
        }

        public String TypedComment
        {
            get { return _typedComment; }
            set { this.Set(ref _typedComment, value, false, "TypedComment"); }
        }

        public ObservableCollection<string> AllowedScrollActions { get; private set; }

        public string SelectedScrollAction
        {
            get { return _selectedScrollAction; }
            set { this.Set(ref _selectedScrollAction, value, false, "SelectedScrollAction"); }
        }

        // The frame's place and size, bound both ways to the frame in the view.
        public double ImageX
        {
            get { return _imageX; }
            set { this.Set(ref _imageX, value, false, "ImageX"); }
        }
        public double ImageY
        {
            get { return _imageY; }
            set { this.Set(ref _imageY, value, false, "ImageY"); }
        }
        public double ImageWidth
        {
            get { return _imageWidth; }
            set { this.Set(ref _imageWidth, value, false, "ImageWidth"); }
        }
        public double ImageHeight
        {
            get { return _imageHeight; }
            set { this.Set(ref _imageHeight, value, false, "ImageHeight"); }
        }

        #endregion
    }
}
