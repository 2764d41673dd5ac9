namespace Cef.Replay.Engine.Wpf
{
    /// <summary>
    /// Key strings under which replay settings are looked up; a value must match exactly, including
    /// the lower-case "b" in SidebarVisible.
    /// </summary>
    public static class WpfEngineParameters
    {
        public const string AutoAppendWaitCommandsParameterName = "AutoAppendWaitCommands";
        public const string NavigateWaitDelayParameterName = "NavigateWaitDelay";
        public const string AggregateTypeCharCommandsParameterName = "AggregateTypeCharCommands";
        public const string AggregateMouseCommandToSelectCommandParameterName = "AggregateMouseCommandToSelectCommand";
        public const string DownloadDirectoryParameterName = "DownloadDirectory";
        public const string ImageDirectoryParameterName = "ImageDirectory";
        public const string FindImageCommandTimeoutParameterName = "FindImageCommandTimeout";
        public const string SearchImageInWholePageParameterName = "SearchImageInWholePage";
        public const string DeleteAllCookiesParameterName = "DeleteAllCookies";
        /// <summary>
        /// Setting whose value chooses one of the WpfReplayEngineReplaySpeed members.
        /// </summary>
        public const string ReplaySpeedModeParameterName = "ReplaySpeedMode";
        public const string ReadCSVParameterName = "ReadCSV";
        public const string ExtractAddParameterName = "ExtractAdd";
        public const string ProxyParameterName = "Proxy";
        public const string UserAgentParameterName = "UserAgent";
        public const string ErrorIgnoreParameterName = "ErrorIgnore";
        public const string SideBarVisibleParameterName = "SidebarVisible";
    }

    /// <summary>
    /// Replay pacing; declared order gives Fast 0, Medium 1, Slow 2, so reordering changes stored
    /// numeric values.
    /// </summary>
    public enum WpfReplayEngineReplaySpeed
    {
        Fast,
        Medium,
        Slow,
    }
}

namespace Cef.Replay.Engine.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Cef.Replay.Model;
    using CefImaging;
    using CefImaging.ExtractOCR;
    using CefSharp;
    using CefSharp.Wpf;
    using HtmlTableToCsvScrapper;
    using Newtonsoft.Json;

    /// <summary>
    /// Plays a record's commands in the embedded browser.
    /// </summary>
    public class WpfReplayEngine : ConsoleReplayEngine
    {
        // Pure green frames the primary area of a reference image, pink the secondary ones.
        private static readonly ImageDetectionColor GreenFrame = new ImageDetectionColor { Green = 255 };
        private static readonly ImageDetectionColor PinkFrame = new ImageDetectionColor { Red = 255, Blue = 255 };

        public WpfReplayEngine(IWpfWebBrowser browser, IRecord record) : base(record)
        {
            Browser = browser;
            // A new replay searches the whole view port until a LimitSearchArea command says otherwise.
            Globals.SearchArea = Rect.Empty;
        }

        public IWpfWebBrowser Browser { get; private set; }

        /// <summary>
        /// The area of the page a command acts on, for the window to outline.
        /// </summary>
        public event EventHandler<DrawElementEventArgs> DrawElement;

        /// <summary>
        /// A command failed: the replay stops after it, unless ErrorIgnore is set, when it goes on
        /// and the failure is only a warning.
        /// </summary>
        public event EventHandler<WpfReplayErrorEventArgs> CommandFailed;

        private IBrowserHost Host => Browser.GetBrowser().GetHost();

        private object Parameter(string name)
        {
            object value;
            Parameters.TryGetValue(name, out value);
            return value;
        }

        /// <summary>
        /// A parameter is on when it reads true or yes, in any letter case.
        /// </summary>
        private static bool IsYes(object value)
        {
            var text = Convert.ToString(value);
            return string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "yes", StringComparison.OrdinalIgnoreCase);
        }

        private void Draw(Rect rect, IRecordCommand command)
            => DrawElement?.Invoke(this, new DrawElementEventArgs(rect, command));

        /// <summary>
        /// Reports the failure; without ErrorIgnore it stops the replay, with it the replay goes on
        /// and the failure is a warning.
        /// </summary>
        private void Fail(IRecordCommand command, string message)
        {
            var ignore = IsYes(Parameter(WpfEngineParameters.ErrorIgnoreParameterName));
            CommandFailed?.Invoke(this, new WpfReplayErrorEventArgs(command, message, ignore));
            if (!ignore) Stop();
        }

        /// <summary>
        /// Any exception of a command is reported as its failure; left to the timer it would stop
        /// the replay without a word. The replay speed gives the pause after each command: Fast 0,
        /// Medium 1 s, Slow 2 s.
        /// </summary>
        protected override void PlayCommand(IRecordCommand command)
        {
            try
            {
                var speed = Parameter(WpfEngineParameters.ReplaySpeedModeParameterName);
                PlayInterval = speed == null ? 0 : 1000 * (int)(WpfReplayEngineReplaySpeed)Enum.Parse(typeof(WpfReplayEngineReplaySpeed), Convert.ToString(speed), true);
                base.PlayCommand(command);
                PlaySelectFileToUploadCommand(command as SelectFileToUploadCommand);
            }
            catch (Exception ex)
            {
                Fail(command, ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Every parameter is kept for the commands that read it (ErrorIgnore, ReplaySpeedMode,
        /// NavigateWaitDelay, FindImageCommandTimeout...). UserAgent is kept only: the browser
        /// takes its user agent when it starts.
        /// </summary>
        protected override void PlayParameterCommand(ParameterCommand parameterCommand)
        {
            if (parameterCommand == null)
                return;

            var value = parameterCommand.Value is string ? ParseVars((string)parameterCommand.Value) : parameterCommand.Value;
            Parameters[parameterCommand.Name] = value;
            switch (parameterCommand.Name)
            {
                case ReplayEngineGlobals.DownloadDirectoryParameterName:
                    // The download handler moves finished downloads there.
                    Globals.CurrentFolderDownload = Convert.ToString(value);
                    break;
                case ReplayEngineGlobals.ReadCSVParameterName:
                    Globals.ReadCsvLine(Convert.ToString(value));
                    break;
                case ReplayEngineGlobals.ExtractAddParameterName:
                    Globals.ExtractDataList.Add(Convert.ToString(value));
                    break;
                case ReplayEngineGlobals.DeleteAllCookiesParameterName:
                    if (IsYes(value)) CefSharp.Cef.GetGlobalCookieManager().DeleteCookies(string.Empty, string.Empty);
                    break;
                case ReplayEngineGlobals.ProxyParameterName:
                    // CEF sets a request context's preferences on its own UI thread only.
                    var host = Host;
                    var proxy = new Dictionary<string, object> { { "mode", "fixed_servers" }, { "server", Convert.ToString(value) } };
                    CefSharp.Cef.UIThreadTaskFactory.StartNew(() =>
                    {
                        string error;
                        host.RequestContext.SetPreference("proxy", proxy, out error);
                    }).Wait();
                    break;
            }
        }

        /// <summary>
        /// The download itself is started by the page; this command sends the file to the download
        /// directory, where the download handler moves it once finished.
        /// </summary>
        protected override void PlayDownloadCommand(DownloadCommand downloadCommand)
        {
            if (downloadCommand == null || downloadCommand.StoreFile == DownloadCommandStoreFileMode.No)
                return;

            var directory = Convert.ToString(Parameter(WpfEngineParameters.DownloadDirectoryParameterName));
            Globals.CurrentFolderDownload = string.IsNullOrWhiteSpace(directory) ? Globals.FolderDownload : directory;
        }

        protected override void PlayImageCommand(ImageCommand imageCommand)
        {
            if (imageCommand == null)
                return;

            switch (imageCommand.Mode)
            {
                case ImageCommandKind.None:
                    return;
                case ImageCommandKind.Scroll:
                    // The scroll acts on the page, wherever the image is.
                    Browser.SimulateMouseWheel(imageCommand.Value ?? string.Empty);
                    return;
                case ImageCommandKind.Type:
                    Host.SimulateUserInput(ParseVars(imageCommand.Value ?? string.Empty));
                    return;
                case ImageCommandKind.Find:
                    PlayFind(imageCommand);
                    return;
                case ImageCommandKind.Extract:
                    var extractCommand = imageCommand as WpfImageExtractCommand ?? new WpfImageExtractCommand(imageCommand);
                    ExecuteImageExtractCommand(extractCommand, Browser as ChromiumWebBrowser);
                    if (extractCommand.GreenRectangle.IsEmpty)
                        Fail(imageCommand, "Image not found on the page: " + imageCommand.Image);
                    else if (!extractCommand.PinkRectangles.Any())
                        Fail(imageCommand, "No pink area found in the image: " + imageCommand.Image);
                    else
                    {
                        Draw(extractCommand.GreenRectangle, imageCommand);
                        extractCommand.PinkRectangles.ForEach(pink => Draw(pink, imageCommand));
                    }
                    return;
            }

            // A relative step acts on the pink area placed beside the green one, the others on the
            // image found; old records say so by their type name ("ClickRelative", "ClickRelativeType").
            var relative = imageCommand.Mode == ImageCommandKind.ClickRelative || imageCommand.Mode == ImageCommandKind.RelativeTypeAndImage
                || imageCommand.Mode == ImageCommandKind.MoveRelative || imageCommand.Type.ToLower().Contains("relative");
            var area = relative ? FindPinkArea(imageCommand.Image, imageCommand.ConfidenceLevel, imageCommand) : FindImage(imageCommand.Image, imageCommand.ConfidenceLevel, imageCommand);
            if (area.IsEmpty)
                return;

            int x = (int)(area.X + area.Width / 2);
            int y = (int)(area.Y + area.Height / 2);
            MoveModes moveMode;
            if (imageCommand.Mode == ImageCommandKind.Move || imageCommand.Mode == ImageCommandKind.MoveRelative)
                // MoveMode is not saved; the recorder keeps the mode's name in Value.
                Move(x, y, Enum.TryParse(imageCommand.Value, out moveMode) ? moveMode : imageCommand.MoveMode);
            else if (imageCommand.Mode == ImageCommandKind.TypeAndImage || imageCommand.Mode == ImageCommandKind.RelativeTypeAndImage || imageCommand.Type.ToLower().Contains("type"))
            {
                Host.SimulateMouseClick(x, y, MouseButtonType.Left);
                Host.SimulateUserInput(ParseVars(imageCommand.Value ?? string.Empty));
            }
            else
                Click(x, y, imageCommand.Mode == ImageCommandKind.ClickRight ? ClickHowModes.Right_Click : imageCommand.ClickHowMode);
        }

        /// <summary>
        /// Looks for the image again until it has appeared (or disappeared) or the
        /// FindImageCommandTimeout (ms, 3000 by default) has passed.
        /// </summary>
        private void PlayFind(ImageCommand imageCommand)
        {
            var appear = imageCommand.FindImageMode == FindModes.WaitForAppear;
            var timeout = DateTime.Now.AddMilliseconds(Convert.ToInt32(Parameter(WpfEngineParameters.FindImageCommandTimeoutParameterName) ?? 3000));
            while (true)
            {
                var found = MatchImage(Browser, imageCommand.Image, imageCommand.ConfidenceLevel);
                if (found.IsEmpty != appear)
                {
                    if (appear) Draw(found, imageCommand);
                    return;
                }
                if (!IsPlaying)
                    return;
                if (DateTime.Now > timeout)
                    break;
                Task.Delay(500).Wait();
            }
            Fail(imageCommand, (appear ? "Image did not appear on the page: " : "Image did not disappear from the page: ") + imageCommand.Image);
        }

        /// <summary>
        /// The confined area is the pink frame placed beside the green one on the page, or the
        /// whole view port.
        /// </summary>
        protected override void PlayLimitSearchAreaCommand(LimitSearchAreaCommand limitSearchAreaCommand)
        {
            if (limitSearchAreaCommand == null)
                return;

            Globals.SearchArea = Rect.Empty;
            if (limitSearchAreaCommand.LimitSearchAreaMode == LimitSearchAreaCommandMode.PinkFrame)
                Globals.SearchArea = FindPinkArea(limitSearchAreaCommand.Image, limitSearchAreaCommand.ConfidenceLevel, limitSearchAreaCommand);
        }

        protected override void PlayMouseMoveCommand(MouseMoveCommand mouseMoveCommand)
        {
            if (mouseMoveCommand == null)
                return;

            var area = mouseMoveCommand.Type.ToLower().Contains("relative")
                ? FindPinkArea(mouseMoveCommand.Image, mouseMoveCommand.ConfidenceLevel, mouseMoveCommand)
                : FindImage(mouseMoveCommand.Image, mouseMoveCommand.ConfidenceLevel, mouseMoveCommand);
            if (!area.IsEmpty)
                Move((int)(area.X + area.Width / 2), (int)(area.Y + area.Height / 2), mouseMoveCommand.MoveMode);
        }

        /// <summary>
        /// Presses the left button on the first image, moves to the second and releases it there.
        /// </summary>
        protected override void PlayDragDropCommand(DragDropCommand dragDropCommand)
        {
            if (dragDropCommand == null)
                return;

            var from = FindImage(dragDropCommand.Image1, dragDropCommand.ConfidenceLevel1, dragDropCommand);
            var to = from.IsEmpty ? Rect.Empty : FindImage(dragDropCommand.Image2, dragDropCommand.ConfidenceLevel2, dragDropCommand);
            if (to.IsEmpty)
                return;

            var host = Host;
            host.SimulateMouseDown((int)(from.X + from.Width / 2), (int)(from.Y + from.Height / 2), MouseButtonType.Left);
            host.SimulateMouseMove((int)(to.X + to.Width / 2), (int)(to.Y + to.Height / 2));
            host.SimulateMouseUp((int)(to.X + to.Width / 2), (int)(to.Y + to.Height / 2), MouseButtonType.Left);
        }

        /// <summary>
        /// Clicks the select box, then sets the recorded value through script and tells the page.
        /// </summary>
        protected override void PlaySetSelectboxCommand(SelectboxCommand setSelectboxCommand)
        {
            if (setSelectboxCommand == null)
                return;

            int x = setSelectboxCommand.X ?? 0, y = setSelectboxCommand.Y ?? 0;
            Draw(new Rect(x, y, 0, 0), setSelectboxCommand);
            Host.SimulateMouseClick(x, y, (MouseButtonType)(setSelectboxCommand.Button ?? 0));
            Browser.RunJS(string.Format("var elt = document.elementFromPoint({0}, {1}) || document.activeElement; elt.value = {2}; elt.dispatchEvent(new Event('change', {{ bubbles: true }}));",
                x, y, JsonConvert.SerializeObject(setSelectboxCommand.Value)));
        }

        /// <summary>
        /// Button is the page's button number (0 left, 1 middle, 2 right).
        /// </summary>
        protected override void PlayMouseCommand(MouseCommand mouseCommand)
        {
            if (mouseCommand == null)
                return;

            int x = mouseCommand.X ?? 0, y = mouseCommand.Y ?? 0;
            var button = (MouseButtonType)(mouseCommand.Button ?? 0);
            var host = Host;
            Draw(new Rect(x, y, 0, 0), mouseCommand);
            switch (mouseCommand.Mode)
            {
                case MouseCommandKind.Move:
                    host.SimulateMouseMove(x, y);
                    break;
                case MouseCommandKind.Down:
                    host.SimulateMouseDown(x, y, button);
                    break;
                case MouseCommandKind.Up:
                    host.SimulateMouseUp(x, y, button);
                    break;
                case MouseCommandKind.Click:
                    host.SimulateMouseClick(x, y, button);
                    break;
                case MouseCommandKind.DoubleClick:
                    host.SimulateMouseDoubleClick(x, y, button);
                    break;
                case MouseCommandKind.Wheel:
                    host.SimulateMouseWheel(x, y, mouseCommand.Delta ?? 0);
                    break;
            }
        }

        protected override void PlayNavigateCommand(NavigateCommand navigateCommand)
        {
            if (navigateCommand == null)
                return;

            Navigate(ParseVars(navigateCommand.Url ?? string.Empty));
        }

        /// <summary>
        /// Replaces the macro variables on the UI thread, where ${!PASTE} can read the clipboard.
        /// </summary>
        private static string ParseVars(string text)
        {
            return Application.Current.Dispatcher.Invoke(() => Globals.ParseVars(text));
        }

        /// <summary>
        /// Loads the address, waits while the page loads, then the NavigateWaitDelay (ms, 1000 by
        /// default).
        /// </summary>
        private void Navigate(string url)
        {
            var chromium = (ChromiumWebBrowser)Browser;
            Application.Current.Dispatcher.Invoke(() => chromium.Address = url);
            do
            {
                Task.Delay(250).Wait();
            }
            while (IsPlaying && Application.Current.Dispatcher.Invoke(() => chromium.IsLoading));
            Task.Delay(Convert.ToInt32(Parameter(WpfEngineParameters.NavigateWaitDelayParameterName) ?? 1000)).Wait();
        }

        /// <summary>
        /// Saves the visible page, or the whole page for Full, into the download folder unless the
        /// file name has its own folder.
        /// </summary>
        protected override void PlayScreenshotCommand(ScreenshotCommand screenshotCommand)
        {
            if (screenshotCommand == null)
                return;

            var file = ParseVars(screenshotCommand.File ?? string.Format("screenshot_{0:yyyyMMdd}_{0:HHmmss}.png", DateTime.Now));
            var folder = !string.IsNullOrEmpty(Globals.CurrentFolderDownload) ? Globals.CurrentFolderDownload : Globals.FolderDownload;
            if (!Path.IsPathRooted(file) && !string.IsNullOrEmpty(folder))
                file = Path.Combine(folder, file);
            (screenshotCommand.Mode == ScreenshotCommandMode.Full ? Browser.TakeFullPageScreenshotAsync(file) : Browser.TakeVisiblePageScreenshotAsync(file)).Wait();
        }

        protected override void PlayWindowSizeCommand(WindowSizeCommand windowCommand)
        {
            if (windowCommand == null)
                return;

            Application.Current.Dispatcher.Invoke(() => Browser.UpdateFrom(windowCommand));
        }

        /// <summary>
        /// Shift types the shifted character; Ctrl and Alt are held down around the key, which then
        /// types no character.
        /// </summary>
        protected override void PlayTypeCharCommand(TypeCharCommand typeCommand)
        {
            if (typeCommand == null)
                return;

            var host = Host;
            // The modifiers go with the key: CEF would take them from the physical keyboard.
            if (typeCommand.ControlKeyPressed || typeCommand.AltKeyPressed)
            {
                var modifiers = (typeCommand.ControlKeyPressed ? CefEventFlags.ControlDown : CefEventFlags.None)
                    | (typeCommand.AltKeyPressed ? CefEventFlags.AltDown : CefEventFlags.None)
                    | (typeCommand.ShiftKeyPressed ? CefEventFlags.ShiftDown : CefEventFlags.None);
                host.SendKeyEvent(new KeyEvent { Type = KeyEventType.RawKeyDown, WindowsKeyCode = typeCommand.KeyCode, Modifiers = modifiers });
                host.SendKeyEvent(new KeyEvent { Type = KeyEventType.KeyUp, WindowsKeyCode = typeCommand.KeyCode, Modifiers = modifiers });
            }
            else host.SimulateTypeChar(typeCommand.KeyCode, typeCommand.ShiftKeyPressed);
        }

        protected override void PlayTypeTextCommand(TypeTextCommand typeCommand)
        {
            if (typeCommand == null)
                return;

            Host.SimulateUserInput(ParseVars(typeCommand.Text ?? string.Empty));
        }

        /// <summary>
        /// The script's result, or its error, goes into ${!JSRESULT}; an error fails the command.
        /// </summary>
        protected override void PlayJavascriptCommand(JavascriptCommand javascriptCommand)
        {
            if (javascriptCommand == null)
                return;

            Globals.gJSRESULT = Browser.RunJS(ParseVars(javascriptCommand.JS ?? string.Empty));
            if (Globals.gJSRESULT != null && Globals.gJSRESULT.StartsWith("ERROR"))
                Fail(javascriptCommand, Globals.gJSRESULT);
        }

        /// <summary>
        /// Puts the copied text on the clipboard, where ${!PASTE} reads it.
        /// </summary>
        protected override void PlayCopyTextCommand(CopyTextCommand command)
        {
            if (command == null || string.IsNullOrEmpty(command.Text))
                return;

            Application.Current.Dispatcher.Invoke(() => Clipboard.SetText(command.Text));
        }

        protected override void PlayPasteTextCommand(PasteTextCommand command)
        {
            if (command == null)
                return;

            Host.SimulateUserInput(ParseVars(command.Text ?? string.Empty));
        }

        /// <summary>
        /// The engine plays in one browser: Open loads the address there, CloseAllOther leaves that
        /// one browser as it is, and a switch to another tab cannot be played.
        /// </summary>
        protected override void PlayTabCommand(TabCommand command)
        {
            if (command == null)
                return;

            if (command.Mode == TabCommandMode.Open)
                Navigate(ParseVars(command.Url ?? string.Empty));
            else if (command.Mode == TabCommandMode.Switch)
                Fail(command, "Cannot switch to tab " + command.Index + ": the replay plays in one browser tab.");
        }

        /// <summary>
        /// The file the upload dialog handler gives the page; also ${!FILE.UPLOADED}.
        /// </summary>
        private void PlaySelectFileToUploadCommand(SelectFileToUploadCommand command)
        {
            if (command == null)
                return;

            Globals.FileUploaded = ParseVars(command.File ?? string.Empty);
        }

        private void Click(int x, int y, ClickHowModes clickHowMode)
        {
            var host = Host;
            switch (clickHowMode)
            {
                case ClickHowModes.Shift_Click:
                    host.SimulateMouseClickSHIFT(x, y, MouseButtonType.Left);
                    break;
                case ClickHowModes.Ctrl_Click:
                    host.SimulateMouseClickCTRL(x, y, MouseButtonType.Left);
                    break;
                case ClickHowModes.Right_Click:
                    host.SimulateMouseClick(x, y, MouseButtonType.Right);
                    break;
                case ClickHowModes.Double_Click:
                    host.SimulateMouseDoubleClick(x, y, MouseButtonType.Left);
                    break;
                default:
                    host.SimulateMouseClick(x, y, MouseButtonType.Left);
                    break;
            }
        }

        /// <summary>
        /// Over moves the mouse there, Down presses the left button there, Up moves there and
        /// releases it.
        /// </summary>
        private void Move(int x, int y, MoveModes moveMode)
        {
            var host = Host;
            if (moveMode == MoveModes.Down)
            {
                host.SimulateMouseDown(x, y, MouseButtonType.Left);
                return;
            }
            host.SimulateMouseMove(x, y);
            if (moveMode == MoveModes.Up)
                host.SimulateMouseUp(x, y, MouseButtonType.Left);
        }
        /// <summary>
        /// The image found on the page (outlined), or Rect.Empty after reporting the failure.
        /// </summary>
        private Rect FindImage(string image, float confidence, IRecordCommand command)
        {
            var found = MatchImage(Browser, image, confidence);
            if (found.IsEmpty)
                Fail(command, "Image not found on the page: " + image);
            else
                Draw(found, command);
            return found;
        }

        /// <summary>
        /// The first pink area of the image placed on the page beside its green one (both
        /// outlined), or Rect.Empty after reporting the failure.
        /// </summary>
        private Rect FindPinkArea(string image, float confidence, IRecordCommand command)
        {
            var areas = FindFramedAreas(Browser, image, confidence, 0);
            DeleteFile(areas.Screenshot);
            if (areas.Green.IsEmpty)
                Fail(command, "Image (green area) not found on the page: " + image);
            else if (!areas.Pinks.Any())
                Fail(command, "No pink area found in the image: " + image);
            else
            {
                Draw(areas.Green, command);
                Draw(areas.Pinks[0], command);
                return areas.Pinks[0];
            }
            return Rect.Empty;
        }

        /// <summary>
        /// Finds the command's image on the visible page and extracts the data of its framed
        /// areas into ExtractedData, GreenRectangle (Rect.Empty when not found) and PinkRectangles.
        /// The data is also added to Globals.ExtractDataList.
        /// </summary>
        public static void ExecuteImageExtractCommand(WpfImageExtractCommand command, ChromiumWebBrowser browser)
        {
            command.GreenRectangle = Rect.Empty;
            command.PinkRectangles.Clear();
            command.ExtractedData.Clear();

            var areas = FindFramedAreas(browser, command.Image, command.ConfidenceLevel, command.ExtractPosition);
            try
            {
                command.GreenRectangle = areas.Green;
                command.PinkRectangles.AddRange(areas.Pinks);
                foreach (var pink in areas.Pinks)
                {
                    var data = Extract(browser, command.ExtractType, pink, areas.Screenshot, command.ExtractOCRLanguage);
                    if (string.IsNullOrEmpty(data))
                        continue;
                    command.ExtractedData.Add(data);
                    Globals.ExtractDataList.Add(data);
                }
            }
            finally
            {
                DeleteFile(areas.Screenshot);
            }
        }

        /// <summary>
        /// The data of one area (view coordinates) of the page; the click types give none.
        /// </summary>
        private static string Extract(IWpfWebBrowser browser, ImageExtractType extractType, Rect area, string screenshot, string ocrLanguage)
        {
            int x = (int)(area.X + area.Width / 2);
            int y = (int)(area.Y + area.Height / 2);
            // The area in the screenshot's pixels.
            var zoom = Globals.gZOOM;
            var pixels = new[] { new ImageDetectionRect { X = (int)(area.X / zoom), Y = (int)(area.Y / zoom), Width = (int)(area.Width / zoom), Height = (int)(area.Height / zoom) } };
            switch (extractType)
            {
                case ImageExtractType.TEXT:
                    return browser.GetElementTextAt(x, y);
                case ImageExtractType.URL:
                    return browser.GetElementUriAt(x, y);
                case ImageExtractType.HTM:
                    return browser.GetElementHtmlAt(x, y);
                case ImageExtractType.TABLE:
                    var html = browser.RunJS(string.Format("var elt = document.elementFromPoint({0}, {1}); while (elt && elt.tagName != 'TABLE') elt = elt.parentElement; return elt ? elt.outerHTML : null;", x, y));
                    return html != null && html.StartsWith("<") ? string.Join("\n", HtmlTableToCsvConverter.Convert(html, ",")) : null;
                case ImageExtractType.IMAGE:
                    return ImageDetection.ExtractImages(screenshot, pixels).First();
                case ImageExtractType.OCR:
                    var image = ImageDetection.ExtractImages(screenshot, pixels).First();
                    try
                    {
                        return OcrReader.ReadText(image, ocrLanguage);
                    }
                    finally
                    {
                        DeleteFile(image);
                    }
                case ImageExtractType.CLICK:
                    browser.GetBrowser().GetHost().SimulateMouseClick(x, y, MouseButtonType.Left);
                    break;
                case ImageExtractType.CLICKSHIFT:
                    browser.GetBrowser().GetHost().SimulateMouseClickSHIFT(x, y, MouseButtonType.Left);
                    break;
                case ImageExtractType.CLICKCTRL:
                    browser.GetBrowser().GetHost().SimulateMouseClickCTRL(x, y, MouseButtonType.Left);
                    break;
            }
            return null;
        }

        /// <summary>
        /// The areas framed in the reference image, placed on the page: the green frame's inside is
        /// looked for on the page (the position-th best match) and each pink area keeps its offset
        /// from it. Green stays Rect.Empty when the image has no green frame or it is not found.
        /// The caller deletes the Screenshot.
        /// </summary>
        private static FramedAreas FindFramedAreas(IWpfWebBrowser browser, string image, float confidence, int position)
        {
            var areas = new FramedAreas();
            var green = ImageDetection.FindRectangles(image, GreenFrame, 5).FirstOrDefault();
            if (green == null)
                return areas;

            areas.Screenshot = TakeScreenshot(browser);
            var greenImage = ImageDetection.ExtractImages(image, new[] { green }).First();
            try
            {
                var found = Matches(areas.Screenshot, greenImage, confidence).Skip(position).Take(1).ToArray();
                if (!found.Any())
                    return areas;

                var zoom = Globals.gZOOM;
                areas.Green = found[0];
                areas.Pinks.AddRange(ImageDetection.FindRectangles(image, PinkFrame, 5)
                    .Select(pink => new Rect(found[0].X + (pink.X - green.X) * zoom, found[0].Y + (pink.Y - green.Y) * zoom, pink.Width * zoom, pink.Height * zoom)));
            }
            finally
            {
                DeleteFile(greenImage);
            }
            return areas;
        }

        /// <summary>
        /// The best match of the image on the visible page, or Rect.Empty.
        /// </summary>
        private static Rect MatchImage(IWpfWebBrowser browser, string image, float confidence)
        {
            var screenshot = TakeScreenshot(browser);
            try
            {
                return Matches(screenshot, image, confidence).DefaultIfEmpty(Rect.Empty).First();
            }
            finally
            {
                DeleteFile(screenshot);
            }
        }

        /// <summary>
        /// The matches, best first, scaled from screenshot pixels to the page's view coordinates by
        /// the zoom the screenshot set, and kept within Globals.SearchArea when one is set.
        /// </summary>
        private static IEnumerable<Rect> Matches(string screenshot, string image, float confidence)
        {
            var zoom = Globals.gZOOM;
            var searchArea = Globals.SearchArea;
            return ImageDetection.FindMatches(screenshot, image, confidence)
                .OrderByDescending(m => m.Similarity)
                .Select(m => new Rect(m.X * zoom, m.Y * zoom, m.Width * zoom, m.Height * zoom))
                .Where(r => !(searchArea.Width > 0 && searchArea.Height > 0) || searchArea.Contains(r))
                .ToArray();
        }

        private static string TakeScreenshot(IWpfWebBrowser browser)
            => browser.TakeVisiblePageScreenshotAsync(string.Format("replay_{0:N}.png", Guid.NewGuid())).Result;

        private static void DeleteFile(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                File.Delete(path);
        }

        private sealed class FramedAreas
        {
            public string Screenshot;
            public Rect Green = Rect.Empty;
            public List<Rect> Pinks = new List<Rect>();
        }
    }

    public class WpfReplayErrorEventArgs : EventArgs
    {
        public WpfReplayErrorEventArgs(IRecordCommand command, string message, bool isWarning)
        {
            Command = command;
            Message = message;
            IsWarning = isWarning;
        }

        public IRecordCommand Command { get; private set; }
        public string Message { get; private set; }
        public bool IsWarning { get; private set; }
    }
}
