/*
 * Backs a recording panel where the user marks a rectangle over the browser view, picks an action
 * and its mode, and adds the result as a recorded step. Choosing Add first crops a screenshot of
 * that rectangle into a hidden PNG file. It then raises CommandAdded with the action, modes, text,
 * comment, confidence and rectangle, and last replays the action in the browser at the rectangle's
 * centre. The rectangle setters also keep a fixed-size centre mark over the middle of the
 * rectangle. The Browser property must be set before any image is taken or action replayed; while
 * it is null both steps do nothing.
 */
using CefSharp;
using CefSharp.Wpf;
using Cef.Replay.Engine.Wpf;
using Cef.MyRecorder.Service;
using Cef.MyRecorder.View;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows;
using Cef.Replay.Model;

namespace Cef.MyRecorder.ViewModel
{
    public class ImageRecordingControlViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// The browser that is both photographed and driven; every capture and replay reads it
        /// through the Browser property.
        /// </summary>
        private ChromiumWebBrowser _activeBrowser;

        /// <summary>
        /// Current choices from the four option lists. Add copies all of them into the event
        /// whatever the action, while SimulateCommand reads only the one that matches
        /// SelectedAction.
        /// </summary>
        private ImageCommandKind _selectedAction;
        private ClickHowModes _behaviorMode;
        private MoveModes _moveMode;
        private FindModes _findMode;

        private KeyboardKeys _selectedKeyboardKey;

        /// <summary>
        /// Free text for type actions; AddKey appends key descriptions to it, and replay sends it
        /// as user input.
        /// </summary>
        private string _typedValue;

        private string _selectedScrollAction;

        private string _typedComment;

        /// <summary>
        /// Passed unchanged into each added step and starts at 0.5; nothing in this class reads it
        /// otherwise.
        /// </summary>
        private float _confidenceLevel = 0.5f;

        /// <summary>
        /// The marked rectangle in WPF units. The setters below also recompute CenterMarkX and
        /// CenterMarkY, so the mark follows every move or resize.
        /// </summary>
        private double _imageX;
        private double _imageY;
        private double _imageWidth;
        private double _imageHeight;

        /// <summary>
        /// Overlay marking the centre of the rectangle, 40 by 40 by default; its top-left corner is
        /// derived from the rectangle, not set by the user.
        /// </summary>
        private bool _showCenterMark = true;
        private double _centerMarkWidth = 40;
        private double _centerMarkHeight = 40;
        private double _centerMarkX;
        private double _centerMarkY;

        /// <summary>
        /// CommandAdded gets one snapshot for each Add; RecordingStopped is raised with empty
        /// arguments by StopRecordCommand.
        /// </summary>
        public event EventHandler<ImageRecordingControlEventArgs> CommandAdded;
        public event EventHandler<EventArgs> RecordingStopped;

        public ImageRecordingControlViewModel()
        {
            // The commands are created before any Selected property is set, because those setters
            // call RaiseCanExecuteChanged on them and would throw on a null command.
            AddCommand = new RelayCommand(Add, CanAdd);
            AddKeyCommand = new RelayCommand(AddKey, CanAddKey);
            StopRecordCommand = new RelayCommand(StopRecord);

            // The offered actions are every ImageCommandKind except the ones removed here.
            // SimulateCommand still has cases for some removed kinds, such as Type and
            // ClickRight.
            var allowedActions = Enum.GetValues(typeof(ImageCommandKind)).Cast<ImageCommandKind>().ToList();
            allowedActions.Remove(ImageCommandKind.None);
            allowedActions.Remove(ImageCommandKind.Type);
            allowedActions.Remove(ImageCommandKind.ClickRight);
            AllowedActions = new ObservableCollection<ImageCommandKind>(allowedActions);
            // FirstOrDefault would fall back to the enum's default value if Click were not in the
            // list.
            SelectedAction = AllowedActions.FirstOrDefault(action => action == ImageCommandKind.Click);


            var allowedBehaviors = Enum.GetValues(typeof(ClickHowModes)).Cast<ClickHowModes>().ToList();
            ClickBehaviorModes = new ObservableCollection<ClickHowModes>(allowedBehaviors);
            SelectedBehavior = ClickBehaviorModes.FirstOrDefault(mode => mode == ClickHowModes.Normal);


            var allowedMouseActions = Enum.GetValues(typeof(MoveModes)).Cast<MoveModes>().ToList();
            MoveModes = new ObservableCollection<MoveModes>(allowedMouseActions);
            SelectedMoveMode = MoveModes.FirstOrDefault(mode => mode == Cef.Replay.Model.MoveModes.Down);

            var allowedImageFindActions = Enum.GetValues(typeof(FindModes)).Cast<FindModes>().ToList();
            FindImageModes = new ObservableCollection<FindModes>(allowedImageFindActions);
            SelectedFindMode = FindImageModes.FirstOrDefault(mode => mode == FindModes.WaitForAppear);


            var allowedKeyboardKeys = Enum.GetValues(typeof(KeyboardKeys)).Cast<KeyboardKeys>().ToList();
            KeyboardKeysList = new ObservableCollection<KeyboardKeys>(allowedKeyboardKeys);
            // Starts on the first value that Enum.GetValues returns for KeyboardKeys.
            SelectedKeyboardKey = KeyboardKeysList[0];

            AllowedScrollActions = new ObservableCollection<string>(new[] { "Top", "UpPage", "UpHalf", "DownHalf", "DownPage", "Bottom" });
            // Index 3 selects "DownHalf".
            SelectedScrollAction = AllowedScrollActions[3];

            // Set last, while ImageX and ImageY are still 0, so the setters place the centre mark
            // at X 0 + 150 - 20 = 130 and Y 0 + 75 - 20 = 55.
            this.ImageWidth = 300;
            this.ImageHeight = 150;
        }

        /// <summary>
        /// Take browser screenshot and try to crop image from coordenates (X, Y, W, H) 
        /// then save  file on disk
        /// </summary>
        /// <returns>Full path of save image</returns>
        private async Task<string> TakeImageAndCropAsync()
        {
            if (this.Browser == null)
                return null;

            // Reads the non-public static SystemParameters.DpiX by reflection to get the screen
            // DPI. The rectangle is in 96-per-inch WPF units, but the screenshot is in device
            // pixels.
            var typeofSystemParameters = typeof(System.Windows.SystemParameters);
            PropertyInfo dpiXProperty = typeofSystemParameters.GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);

            var dpiX = (int)dpiXProperty.GetValue(null, null);
            // zoom is 96 divided by the DPI. At 144 DPI zoom is 0.667, so an ImageX of 100 becomes
            // pixel 150 and a width of 300 becomes 450.
            float zoom = 96f / dpiX;

            // get image recorded coordinates
            var x = (int)Math.Max(ImageX / zoom, 0);
            // Negative X or Y is clamped to 0. Width and height are not clamped here; they are
            // trimmed to the screenshot's size once it is loaded.
            var y = (int)Math.Max(ImageY / zoom, 0);
            var w = (int)(ImageWidth / zoom);
            var h = (int)(ImageHeight / zoom);

            // prior condition must be true or will throw errors
            if (w == 0 || h == 0)
                return null;

            var imageDirectory = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true, false);

            // Builds a short file-name prefix from the page address by removing the scheme, the
            // dots and the slashes, then keeping at most the first 10 characters.
            var address = this.Browser.Address
                                        .Replace("http://", String.Empty)
                                        .Replace("https://", String.Empty)
                                        .Replace(".", String.Empty)
                                        .Replace("/", String.Empty);
            if (address.Length > 10)
                address = address.Substring(0,10);

            string dpiSuffix = "";
            // Adds a suffix such as _dpi_144 for any DPI other than 96, so the name records the
            // pixel scale of the crop.
            if (dpiX != 96)
                dpiSuffix = "_dpi_" + dpiX.ToString();

            // The timestamp runs to milliseconds, so captures in the same second still get
            // different names.
            var screenshotName = String.Format("{0}_{1:yyyyMMdd}_{1:HHmmssfff}", address, DateTime.Now);
            screenshotName += dpiSuffix + ".png";

            var screenshotPath = Path.Combine(imageDirectory, screenshotName);
            // When a file of that name already exists, no new screenshot or crop is made.
            if (File.Exists(screenshotPath))
                return screenshotPath;  //  return imagen with same name    

            try
            {
                // take browser a screen shot
                screenshotPath = await this.Browser.TakeScreenshotAsync(screenshotPath, false);

                // OnLoad caching reads all pixels during EndInit and releases the file. That lets
                // the same file be reopened with FileMode.Truncate below while its pixels are
                // still held in memory.
                var src = new System.Windows.Media.Imaging.BitmapImage();
                src.BeginInit();
                src.UriSource = new Uri(screenshotPath, UriKind.Absolute);
                src.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                src.EndInit();
                
                // Trims the crop to the screenshot: with an image 800 pixels wide, x 700 and w
                // 300, w becomes 100.
                if (x + w > src.Width)
                    w = (int)src.Width - x;
                if (y + h > src.Height)
                    h = (int)src.Height - y;

                var cropped = new System.Windows.Media.Imaging.CroppedBitmap(src, new Int32Rect(x, y, w, h));
                //   main browser imagen is destroy
                using (var fileStream = new FileStream(screenshotPath, System.IO.FileMode.Truncate))
                { 
                    // The encoder writes the cropped frame into the truncated file, so only the
                    // crop stays on disk under screenshotPath.
                    var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(cropped));
                    encoder.Save(fileStream);
                }
                
                var fileInfo = new FileInfo(screenshotPath);
                // The saved crop is marked hidden inside the image directory.
                fileInfo.Attributes |= FileAttributes.Hidden;
               
            }
            catch (Exception e)
            {
                // The error is logged and no path is returned, so the step is recorded with no
                // image rather than with an uncropped or missing file.
                ServiceLocator.LoggingService.Error(e);
                return null;
            }
            
            // The crop's path, or null when there is no browser or the scaled rectangle has zero
            // width or height.
            return screenshotPath;
        }

        
        /// <summary>
        /// Replays the chosen action in the browser at the centre of the rectangle. Unlike
        /// TakeImageAndCropAsync, it uses the rectangle values without DPI scaling.
        /// </summary>
        private void SimulateCommand()
        {
            if (this.Browser == null)  
                return;
            
            CefSharp.IBrowserHost browserHost = this.Browser.GetBrowser().GetHost();
            
            var x = (int)ImageX;
            var y = (int)ImageY;
            var w = (int)ImageWidth;
            var h = (int)ImageHeight;

            // Integer division: x 100 with w 301 gives cx 250.
            int cx = x + w / 2;                        
            int cy = y + h / 2;
            // A null TypedValue is typed as an empty string.
            var typedValue = TypedValue ?? String.Empty;

            switch (SelectedAction)
            {
                case ImageCommandKind.Click:
                    switch (SelectedBehavior)
                    {
                        case ClickHowModes.Ctrl_Click: 
                            browserHost.SimulateMouseClickCTRL(cx, cy, MouseButtonType.Left);
                            break;
                        case ClickHowModes.Double_Click:
                            browserHost.SimulateMouseDoubleClick(cx, cy, MouseButtonType.Left);
                            break;
                        case ClickHowModes.Normal:
                            browserHost.SimulateMouseClick(cx, cy, MouseButtonType.Left);
                            break;
                        case ClickHowModes.Right_Click:
                            browserHost.SimulateMouseClick(cx, cy, MouseButtonType.Right);
                            break;
                        case ClickHowModes.Shift_Click:
                            browserHost.SimulateMouseClickSHIFT(cx, cy, MouseButtonType.Left);
                            break;
                        // Any click mode not listed above sends nothing.
                        default:
                            break;
                    }
                   break;
                case ImageCommandKind.ClickRight:
                   browserHost.SimulateMouseClick(cx, cy, MouseButtonType.Right);
                    break;
                case ImageCommandKind.Type: 
                case ImageCommandKind.TypeAndImage:
                    // Type and TypeAndImage share this case. TypeAndImage first clicks the centre,
                    // then types.
                    if (SelectedAction == ImageCommandKind.TypeAndImage)
                    {
                        browserHost.SimulateMouseClick(cx, cy, MouseButtonType.Left);
                    }
                    browserHost.SimulateUserInput(typedValue, false);
                    break;
                case ImageCommandKind.Scroll:
                    if (!String.IsNullOrWhiteSpace(this.SelectedScrollAction))
                    {
                        // The scroll name, such as DownHalf, goes to the browser's
                        // SimulateMouseWheel rather than to browserHost.
                        Browser.SimulateMouseWheel(this.SelectedScrollAction);
                    }
                    break;
                case ImageCommandKind.Move:
                    // Move modes not listed here send nothing.
                    switch (SelectedMoveMode)
                    {
                        case Cef.Replay.Model.MoveModes.Down:
                            browserHost.SimulateMouseDown(cx, cy, MouseButtonType.Left);
                            break;
                        case Cef.Replay.Model.MoveModes.Over: 
                            browserHost.SimulateMouseMove(cx, cy);
                            break;
                        case Cef.Replay.Model.MoveModes.Up:
                            // This mode moves and then releases the left button, with no press of
                            // its own. Down is the mode that presses.
                            browserHost.SimulateMouseMove(cx, cy);
                            browserHost.SimulateMouseUp(cx, cy, MouseButtonType.Left);
                            break;
                    }
                    break;
            }
        }
        
        #region Commands

        /// <summary>
        /// Add is disabled only while SelectedAction is None, and the constructor leaves None out
        /// of AllowedActions.
        /// </summary>
        private bool CanAdd() { return SelectedAction != ImageCommandKind.None; }
        public RelayCommand AddCommand { get; private set; }
        /// <summary>
        /// Takes the image before raising the event and replaying, so the crop shows the page
        /// before the action changes it.
        /// </summary>
        public async void Add()
        {
            if (!CanAdd())
                return;
            
            // The step is still raised when screenshotPath is null, which happens with no browser,
            // a zero-sized rectangle or a failed capture.
            string screenshotPath = await TakeImageAndCropAsync();

            string value = "";
            // The step value depends on the action. Click, Scroll, Find and Move store the
            // mode name. Other actions store the typed text, and blank text becomes null.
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

            // A blank comment is stored as null.
            var comment = String.IsNullOrWhiteSpace(TypedComment) ? null : TypedComment;

            RaiseCommandAdded(new ImageRecordingControlEventArgs()
            {
                Mode = this.SelectedAction,
                TypedValue = value,
                TypedComment = comment,
                ClickHowMode = this.SelectedBehavior,
                FindMode = this.SelectedFindMode,
                MoveMode = this.SelectedMoveMode,
                Image = screenshotPath, //image path if exist
                ConfidenceLevel = this.ConfidenceLevel,
                ImageX = this.ImageX,
                ImageY = this.ImageY,
                ImageWidth = this.ImageWidth,
                ImageHeight = this.ImageHeight,
            });

            // Replay starts only after every CommandAdded handler has returned.
            SimulateCommand();
        }


        /// <summary>
        /// Always true, so AddKeyCommand is never disabled by its own check.
        /// </summary>
        private bool CanAddKey() { return true; }
        public RelayCommand AddKeyCommand { get; private set; }
        /// <summary>
        /// Appends the Description attribute text of the selected key to TypedValue, with a space
        /// on each side. With TypedValue "abc" and a description D, the result is "abc D ". A null
        /// TypedValue concatenates as empty.
        /// </summary>
        public async void AddKey()
        {
            // The gate is CanAdd (action not None), not CanAddKey.
            if (!CanAdd())
                return;
                        
            var typeOfKeyboardKeys = typeof(KeyboardKeys);
            // The attribute is read from the enum field named after the selected value.
            var name = Enum.GetName(typeOfKeyboardKeys, SelectedKeyboardKey);
            FieldInfo field = typeOfKeyboardKeys.GetField(name);
            System.ComponentModel.DescriptionAttribute descriptionAttrib = Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute;

            this.TypedValue += String.Format(" {0} ", descriptionAttrib.Description);          
        }

        public RelayCommand StopRecordCommand { get; private set; }
        private void StopRecord()
        {
            RaiseStopRecord();
        }
        #endregion

        #region Events

        private void RaiseCommandAdded(ImageRecordingControlEventArgs args)
        {
            // The delegate is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot leave it null.
            var handler = CommandAdded;
            if (handler != null) handler(this, args);
        }

        private void RaiseStopRecord()
        {
            var handler = RecordingStopped;
            if (handler != null) handler(this, EventArgs.Empty);
        }
                
        #endregion

        
        #region Public properties
        /// <summary>
        /// Setting this to null turns screenshot capture and replay into no-ops.
        /// </summary>
        public ChromiumWebBrowser Browser
        {
            get { return _activeBrowser; }
            set { this.Set<ChromiumWebBrowser>(ref _activeBrowser, value, false, "Browser"); }
        }

        public ObservableCollection<ImageCommandKind> AllowedActions
        { get; private set; }

        /// <summary>
        /// Cuando cambie la accion fuerza que se ejecute de nuevo el RaiseCanExecuteChanged para los comandos
        /// </summary>
        public ImageCommandKind SelectedAction
        {
            get {  return _selectedAction; }
            set
            {
                this.Set(ref _selectedAction, value, false, "SelectedAction");
                this.AddCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<ClickHowModes> ClickBehaviorModes
        { get; private set; }
        /// <summary>
        /// Cuando cambie el modo de click forza que se ejecute de nuevo el RaiseCanExecuteChanged para los comandos
        /// </summary>
        public ClickHowModes SelectedBehavior
        {
            get { return _behaviorMode; }
            set
            {
                this.Set(ref _behaviorMode, value, false , "SelectedBehavior");
                this.AddCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<MoveModes> MoveModes
        { get; private set; }
        /// <summary>
        /// Cuando cambie el modo de movimiento forza que se ejecute de nuevo el RaiseCanExecuteChanged para los comandos
        /// </summary>
        public MoveModes SelectedMoveMode
        {
            get { return _moveMode; }
            set
            {
                this.Set(ref _moveMode, value, false, "SelectedMoveMode");
                this.AddCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<FindModes> FindImageModes
        { get; private set; }
        /// <summary>
        /// Cuando cambie el modo de busqueda forza que se ejecute de nuevo el RaiseCanExecuteChanged para los comandos
        /// </summary>
        public FindModes SelectedFindMode
        {
            get { return _findMode; }
            set
            {
                this.Set(ref _findMode, value, false, "SelectedFindMode");
                this.AddCommand.RaiseCanExecuteChanged();
            }
        }
        
        public ObservableCollection<KeyboardKeys> KeyboardKeysList
        { get; private set; }
        public KeyboardKeys SelectedKeyboardKey
        {
            get { return _selectedKeyboardKey; }
            set
            {
                this.Set(ref _selectedKeyboardKey, value, false, "SelectedKeyboardKey");
                // Refreshes AddKeyCommand, unlike the other selection setters, which refresh
                // AddCommand.
                this.AddKeyCommand.RaiseCanExecuteChanged();
            }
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

        public ObservableCollection<string> AllowedScrollActions
        {
            get;
            private set;
        }

        public string SelectedScrollAction
        {
            get { return _selectedScrollAction; }
            set
            {
                this.Set(ref _selectedScrollAction, value, false, "SelectedScrollAction");
                AddCommand.RaiseCanExecuteChanged();
            }
        }


        // updates the image coordinates
        public double ImageX
        {
            get { return _imageX; }
            set {
                this.Set(ref _imageX, value, false, "ImageX");
                // Keeps the mark centred: ImageX 100, ImageWidth 300 and CenterMarkWidth 40 give
                // CenterMarkX 230.
                this.CenterMarkX = value + ImageWidth / 2 - CenterMarkWidth / 2;
            }
        }
        public double ImageY
        {
            get { return _imageY; }
            set
            {
                this.Set(ref _imageY, value, false, "ImageY"); 
                // Applies the same centring rule to the vertical axis, using ImageHeight and
                // CenterMarkHeight.
                this.CenterMarkY = value + ImageHeight / 2 - CenterMarkHeight / 2;
            }
        }
        public double ImageWidth
        {
            get { return _imageWidth; }
            set
            {
                this.Set(ref _imageWidth, value, false, "ImageWidth");
                // Combines the new width with the current ImageX: ImageX 100, width 200 and mark
                // width 40 give 180.
                this.CenterMarkX = ImageX +  value  / 2 - CenterMarkWidth / 2;
            }
        }
        public double ImageHeight
        {
            get { return _imageHeight; }
            set
            {
                this.Set(ref _imageHeight, value, false, "ImageHeight"); 
                // Combines the new height with the current ImageY, the same way as the width
                // setter.
                this.CenterMarkY = ImageY + value / 2 - CenterMarkHeight / 2;
            }
        }

        //  center mark 
        public bool ShowCenterMark
        {
            // Only shows or hides the overlay; capture and replay in this class do not read it.
            get { return _showCenterMark; }
            set { this.Set(ref _showCenterMark, value, false, "ShowCenterMark"); }
        }

        public double CenterMarkWidth
        {
            get { return _centerMarkWidth; }
            // Changing the mark size does not move the mark. CenterMarkX and CenterMarkY are
            // recomputed only by the four rectangle setters.
            set { this.Set(ref _centerMarkWidth, value, false, "CenterMarkWidth"); }
        }

        public double CenterMarkHeight
        {
            get { return _centerMarkHeight; }
            set { this.Set(ref _centerMarkHeight, value, false, "CenterMarkHeight"); }
        }

        public double CenterMarkX
        {
            get { return _centerMarkX; }
            // A value set here directly is overwritten the next time a rectangle property changes.
            set { this.Set(ref _centerMarkX, value, false, "CenterMarkX"); }
        }

        public double CenterMarkY
        {
            get { return _centerMarkY; }
            set { this.Set(ref _centerMarkY, value, false, "CenterMarkY"); }
        }

        #endregion
    }
}
