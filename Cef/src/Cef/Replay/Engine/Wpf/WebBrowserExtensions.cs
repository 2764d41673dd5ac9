/*
 * Captures screenshots of a CefSharp WPF browser, reads page elements at a point through injected
 * JavaScript, saves and restores window size, and sends synthetic mouse, wheel and keyboard input
 * to the browser host. The screenshot methods run on a worker task and hop onto the WPF dispatcher
 * for each read or change of the control and for their script calls. Every capture first gets its
 * file path from BuildScreenshotName. It then either copies a local image file, renders the
 * on-screen content, or enlarges the control and writes a later Paint buffer through
 * GenerateFullPageBitmap. Keyboard input is parsed by SimulateUserInput into plain text, sent as
 * character messages, and brace commands, sent as key presses through SimulateTypeChar.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

#region Header Information

//Any reference to CefSharp means these functions only works with CefSharp.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using CefSharp;
using CefSharp.Wpf;

using Cef.Replay.Model;


using Image = System.Windows.Controls.Image;

using System.Reflection;

#endregion


namespace Cef.Replay.Engine.Wpf
{
    /// <summary>
    /// Methods that take an IWpfWebBrowser cast it to ChromiumWebBrowser; where they check the
    /// cast, a failed cast gives null, an empty size or default values instead of touching the
    /// control.
    /// </summary>
    public static class WebBrowserExtensions
    {
        

        #region Manage Screenshots

        /// <summary>
        /// Turns a screenshot name into a full PNG path. Invalid file-name characters in the last
        /// segment become underscores, a bare name lands in the temp folder, a relative path is
        /// placed under the temp folder, and ".png" is added when missing. Example: "shots\page"
        /// becomes "&lt;temp&gt;\shots\page.png", and "home" becomes "&lt;temp&gt;\home.png".
        /// </summary>
        private static string BuildScreenshotName(string screenshotName)
        {
            string strFilename = Path.GetFileName(screenshotName);
            string strFolderPath = Path.GetDirectoryName(screenshotName);
            string path = System.IO.Path.GetTempPath();

            // Splitting on the invalid characters and joining with "_" puts one underscore where
            // each invalid character stood; the folder is then rejoined with a backslash.
            strFilename = string.Join("_", strFilename.Split(Path.GetInvalidFileNameChars()));
            screenshotName = strFolderPath + "\\" + strFilename;

            string tmpScreenshotName = screenshotName;
            // With no folder part, screenshotName now starts with a lone backslash, so the temp
            // path is used directly instead; GetTempPath ends in a separator, so plain
            // concatenation yields a valid path.
            if (strFolderPath == "")
                tmpScreenshotName = path + strFilename;

            if (!Path.IsPathRooted(tmpScreenshotName))
            {
                // Only reached when a relative folder part exists, because the temp-based name
                // from the branch above is already rooted.
                tmpScreenshotName = Path.Combine(System.IO.Path.GetTempPath(), screenshotName);
            }

            // The check looks for lower-case ".png" anywhere in the path, so a name that already
            // contains it is left as it is.
            if (tmpScreenshotName.IndexOf(".png") == -1)
            {
                tmpScreenshotName += ".png"; 
            }
            return tmpScreenshotName;
        }

        /// <summary>
        /// Reads the system DPI by reflection from the non-public static DpiX and Dpi properties of
        /// SystemParameters and returns them as (horizontal, vertical); both capture paths use it
        /// as the bitmap DPI.
        /// </summary>
        private static Tuple<int, int> GetSystemDpi()
        {
            PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            PropertyInfo dpiYProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);
            int dpiX = (int)dpiXProperty.GetValue(null, null);
            int dpiY = (int)dpiYProperty.GetValue(null, null);
            return new Tuple<int, int>(dpiX, dpiY);
        }

        /// <summary>
        /// Address is a dependency property of the control, so it is read on the application
        /// dispatcher; Invoke returns only after the delegate has run, so the captured value is set
        /// by the time it is returned.
        /// </summary>
        private static string GetAddress(this ChromiumWebBrowser chromium)
        {
            string address = string.Empty;
            Application.Current.Dispatcher.Invoke(delegate
            {
                address = chromium.Address;
            });
            return address;
        }

        /// <summary>
        /// Saves what the browser currently shows as a PNG and yields the file path, or null when
        /// the browser is not a live ChromiumWebBrowser. The work runs on a worker task, so the
        /// caller is not blocked, but the task itself waits until the page stops loading.
        /// </summary>
        public static Task<string> TakeVisiblePageScreenshotAsync(this IWpfWebBrowser browser, string screenshotName)
        {
            return Task<string>.Factory.StartNew(() =>
            {
                var chromium = browser as ChromiumWebBrowser;
                if (chromium == null || chromium.IsDisposed) return null;
                

                string outputFilePath = BuildScreenshotName(screenshotName);

                //sometimes the generated bitmat is not updated, so we need to delete it.
                if (File.Exists(outputFilePath))
                {
                    File.Delete(outputFilePath);
                }
                var address = GetAddress(chromium);

                if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase) && (address.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || address.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)))
                {
                    address = address.Replace("file:///", string.Empty);
                    address = address.Replace("%20", " ");
                    try
                    {
                        System.IO.File.Copy(address, outputFilePath);
                    }
                    catch (Exception ex)
                    {
                        // A failed copy is shown in a message box and the path is still returned,
                        // even though no file may exist there.
                        System.Windows.MessageBox.Show("Error #78: " + ex.ToString());
                    }
                }
                else
                {
                    Image content = null;
                    double actualWidth = 0;
                    double actualHeight = .0;
                    bool isLoading = true;
                    // Polls every 250 ms until IsLoading is false. The size is read on each pass,
                    // so the values kept are those from the pass that saw loading finished; a page
                    // that never stops loading keeps this loop running.
                    while (isLoading == true)
                    {
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            isLoading = chromium.IsLoading;
                            content = ((Image)chromium.Content);
                            actualHeight = content.RenderSize.Height;  
                            actualWidth = content.RenderSize.Width;
                            
                        });
                        Task.Delay(250).Wait();
                    }
                    if (content == null) return null;

                    #region get monitor resolution
                    Tuple<int, int> dpi = GetSystemDpi();
                    // Converts WPF units to device pixels. At 144 DPI the zoom is 96/144 ≈ 0.667,
                    // so an 800×600 unit view becomes 1200×900 pixels. The zoom is also stored in
                    // Globals.gZOOM.
                    float zoom = 96f / dpi.Item1;
                    Globals.gZOOM = zoom;
                    
                    double renderHeight = actualHeight / zoom;
                    double renderWidth = actualWidth / zoom;

                    #endregion

                    // When either size is zero, nothing is written, but the path is still
                    // returned.
                    if (renderHeight > 0 && renderWidth > 0)
                    {
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            // The bitmap is sized in device pixels and tagged with the system DPI,
                            // so its size in WPF units matches the content's render size again.
                            var rtb = new RenderTargetBitmap((int)renderWidth, (int)renderHeight,dpi.Item1,dpi.Item2, PixelFormats.Pbgra32);
                            var vb = new VisualBrush(content);
                            var dv = new DrawingVisual();
                            using (var ctx = dv.RenderOpen())
                            {
                                // The window background is painted first so transparent parts of
                                // the page come out in that color; both rectangles span the
                                // content's render size in WPF units.
                                ctx.DrawRectangle(SystemColors.WindowBrush, null, new Rect(new Point(0, 0), new Point(actualWidth, actualHeight)));
                                ctx.DrawRectangle(vb, null, new Rect(new System.Windows.Point(0, 0), new System.Windows.Point(actualWidth, actualHeight)));
                            }
                            rtb.Render(dv);

                            // File.Create truncates any file at the path. The stream stays open so
                            // the metadata step below can reread what was just written.
                            using (var fs = File.Create(outputFilePath))
                            {
                                var enc = new PngBitmapEncoder();
                                enc.Frames.Add(BitmapFrame.Create(rtb));
                                enc.Save(fs);

                                #region Set image DPI & Metadata
                                // Decodes the PNG from the same stream and opens an in-place
                                // metadata writer on its first frame. The TrySave result is not
                                // checked, so if the write does not succeed the image stays saved
                                // without the date.
                                PngBitmapDecoder decoder = new PngBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                                InPlaceBitmapMetadataWriter writer = decoder.Frames[0].CreateInPlaceBitmapMetadataWriter();
                                // The date is set first: TrySave writes what the writer holds.
                                writer.DateTaken = DateTime.Today.ToString("MM/dd/yyyy");
                                writer.TrySave();
                                #endregion
                            }
                        });
                    }
                }
                // The path is returned even when nothing was written, as with a zero size.
                return outputFilePath;

            });
        }

        /// <summary>
        /// Pixel layout of the Paint buffers is Bgra32, so BytesPerPixel is 32 / 8 = 4. Static
        /// initializers run in textual order, so PixelFormat is set before BytesPerPixel reads it.
        /// </summary>
        private static readonly PixelFormat PixelFormat = PixelFormats.Bgra32;
        private static int BytesPerPixel = PixelFormat.BitsPerPixel / 8;
        
        /// <summary>
        /// Writes a PNG from a CefSharp Paint buffer of Width×Height Bgra32 pixels and does nothing
        /// for null args. The stride is one row in bytes: a frame 1000 pixels wide has a 4000 byte
        /// stride.
        /// </summary>
        private static void GenerateFullPageBitmap(PaintEventArgs cefBitmapInfo, string outputFilePath)
        {
            if (cefBitmapInfo == null) return;
            Tuple<int, int> dpi = GetSystemDpi();

            var stride = cefBitmapInfo.Width * BytesPerPixel;
            var capture = System.Windows.Interop.Imaging.CreateBitmapSourceFromMemorySection(cefBitmapInfo.Buffer, cefBitmapInfo.Width, cefBitmapInfo.Height, PixelFormat, stride, 0);

            // FileMode.Create replaces any existing file at the path.
            using (var fs = new FileStream(outputFilePath, FileMode.Create))
            {
                var enc = new PngBitmapEncoder();
                
                int width = capture.PixelWidth;
                int height = capture.PixelHeight;
                // The pixels are copied into a managed array of stride × height bytes and rebuilt
                // with BitmapSource.Create, which lets the saved frame carry the system DPI.
                byte[] bytes = new byte[stride * height];
                capture.CopyPixels(bytes, stride, 0);
                BitmapSource bmp = BitmapSource.Create(width, height, dpi.Item1, dpi.Item2, PixelFormat, null, bytes, stride);
                
                enc.Frames.Add(BitmapFrame.Create(bmp));
                enc.Save(fs);

                #region Set image Metadata
                // Same in-place date write as in the visible capture; a TrySave that does not
                // succeed leaves the PNG without the date.
                PngBitmapDecoder decoder = new PngBitmapDecoder(fs, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                InPlaceBitmapMetadataWriter writer = decoder.Frames[0].CreateInPlaceBitmapMetadataWriter();
                // The date is set first: TrySave writes what the writer holds.
                writer.DateTaken = DateTime.Today.ToString("MM/dd/yyyy");
                writer.TrySave();
                #endregion
                
            }
        }

        /// <summary>
        /// The message box appears on the calling thread before the task starts and blocks it until
        /// dismissed. The task enlarges the control to the page's scroll size, takes the third
        /// Paint buffer after that, writes it through GenerateFullPageBitmap and restores the
        /// control size. It yields the path, or null for a browser that is not a live
        /// ChromiumWebBrowser.
        /// </summary>
        public static Task<string> TakeFullPageScreenshotAsync(this IWpfWebBrowser browser, string screenshotName)
        {
            MessageBox.Show("Full page screenshots are available in the SeeShell PRO Edition."+Environment.NewLine
                + "In the Community Edition please use the SCROLL command instead.");
            return Task<string>.Factory.StartNew(() =>
            {
                var chromium = browser as ChromiumWebBrowser;
                if (chromium == null || chromium.IsDisposed) return null; else
                {
                    string outputFilePath = BuildScreenshotName(screenshotName);
                    int visibleHeight = 0;

                    if (File.Exists(outputFilePath))
                    {
                        File.Delete(outputFilePath);
                    }
                    var address = GetAddress(chromium);

                    // Only a local PNG or JPG image is copied as it is; a local page is captured.
                    if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase) && (address.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || address.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)))
                    {
                        address = address.Replace("file:///", string.Empty);
                        address = address.Replace("%20", " ");
                        // Unlike the visible capture, an exception from this copy is not caught,
                        // so the returned task ends with it.
                        File.Copy(address, outputFilePath);
                    }
                    else
                    {
                        Image content = null;
                        int actualWidth = 0;
                        int actualHeight = 0;
                        int width = 0;
                        int height = 0;
                        bool isLoading = false;
                        bool isLoaded = false;
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            isLoading = chromium.IsLoading;
                            isLoaded = chromium.IsLoaded;
                            content = ((Image)chromium.Content);
                            actualWidth = (int)content.RenderSize.Width;
                            actualHeight = (int)content.RenderSize.Height;
                            // Page size is the larger of the scroll and offset sizes of body, or
                            // of documentElement when there is no body; each script is waited for
                            // on the dispatcher thread before the next one starts.
                            var widthResponse = chromium.EvaluateScriptAsync("(function() { var doc = (document.body || document.documentElement); return Math.max( doc.scrollWidth, doc.offsetWidth); })();");
                            widthResponse.Wait();
                            var heightResponse = chromium.EvaluateScriptAsync("(function() { var doc = (document.body || document.documentElement); return Math.max( doc.scrollHeight, doc.offsetHeight); })();");
                            heightResponse.Wait();
                            // Convert.ToInt32 turns a null result into 0. When either size is 0
                            // and the width call reported a message, the exception leaves
                            // Dispatcher.Invoke and the returned task ends with it.
                            width = Convert.ToInt32(widthResponse.Result.Result);
                            height = Convert.ToInt32(heightResponse.Result.Result);
                            if ((width == 0 || height == 0) && !string.IsNullOrWhiteSpace(widthResponse.Result.Message))
                            {
                                throw new InvalidOperationException(widthResponse.Result.Message);
                            }
                        });

                        var waitHandle = new System.Threading.AutoResetEvent(false);
                        Exception paintError = null;
                        // The handler acts on the third Paint event after subscription and ignores
                        // the first two; subscribing before the resize below ensures that paints
                        // caused by the resize are counted.
                        int renderCount = 3;
                        EventHandler<PaintEventArgs> renderingHandler = null;
                        renderingHandler = (sender, args) =>
                        {
                            renderCount--;
                            if (renderCount == 0)
                            {
                                // Unsubscribing inside the handler makes later paints do nothing;
                                // the bitmap is written on the thread that raised Paint.
                                chromium.Paint -= renderingHandler;
                                // A failure is handed to the waiting task, which always wakes up.
                                try
                                {
                                    GenerateFullPageBitmap(args, outputFilePath);
                                }
                                catch (Exception ex)
                                {
                                    paintError = ex;
                                }
                                waitHandle.Set();
                            }
                        };
                        chromium.Paint += renderingHandler;

                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            // The control is only ever enlarged, one axis at a time. Example: with
                            // a 1024×700 view and a 1024×2400 page, only Height is set, to 2400.
                            if (width > actualWidth) chromium.Width = width;
                            if (height > actualHeight) chromium.Height = height;
                        });

                        // Blocks until three Paint events have arrived, or for at most 5 s: a page
                        // that already fits is not resized and may not paint again. Then no file
                        // is written; the handle is left to a paint that may still be running.
                        if (waitHandle.WaitOne(5000)) waitHandle.Dispose();
                        else chromium.Paint -= renderingHandler;
                        // Keeps the height before the resize for the size check after the capture;
                        // for a copied local image it stays 0.
                        visibleHeight = actualHeight;

                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            // ClearValue drops the local Width and Height set above, so the
                            // control returns to its layout-driven size; this happens before any
                            // paint error is rethrown.
                            if (height > actualHeight) chromium.ClearValue(FrameworkElement.HeightProperty);
                            if (width > actualWidth) chromium.ClearValue(FrameworkElement.WidthProperty);
                        });
                        // Rethrowing inside the worker task makes the returned task end with the
                        // paint exception.
                        if (paintError != null) throw paintError;
                    }

                    if (File.Exists(outputFilePath))
                    {
                        // Compares the saved image's pixel height with the view height. With a 700
                        // view and a 2400 pixel image no message appears; an image 700 pixels high
                        // or less shows the upgrade message.
                        System.Drawing.Image screenshot = System.Drawing.Image.FromFile(outputFilePath);
                        if (!(visibleHeight < screenshot.Height))
                        {
                            MessageBox.Show("Error #231: Full page screenshots are not supported in the free version. Please upgrade to PRO Edition.");
                        }
                        // Dispose releases the file handle that FromFile keeps open on the PNG.
                        screenshot.Dispose();
                    }
                    else
                    {
                        MessageBox.Show(" Error #232: Full page screenshots are not supported in free version. Please upgrade to PRO Edition.");
                    }
                    // The path is returned whether or not a file was written.
                    return outputFilePath;
                }
            });
        }
        #endregion

        /// <summary>
        /// Picks the full-page capture when fullscreen is true, the visible capture otherwise,
        /// which is the default.
        /// </summary>
        public static Task<string> TakeScreenshotAsync(this IWpfWebBrowser browser, string screenshotName, bool fullscreen = false)
        {
            return fullscreen ? browser.TakeFullPageScreenshotAsync(screenshotName) : browser.TakeVisiblePageScreenshotAsync(screenshotName);
        }

        /// <summary>
        /// Runs a script body on the dispatcher and returns its result as text. It returns null for
        /// a browser that is not live and an empty string when the main frame cannot run
        /// JavaScript. Otherwise it returns the result's ToString(), "No return result" for a null
        /// result, "ERROR:" plus the script's message on failure, or "ERROR: " plus the exception
        /// message when evaluation throws.
        /// </summary>
        public static string RunJS(this IWpfWebBrowser browser, string jsQuery)
        {
            string result;
            var chromium = browser as ChromiumWebBrowser;
            if (chromium == null || chromium.IsDisposed) return null; else
            {
                result = string.Empty;
                try
                {
                    if (chromium.CanExecuteJavascriptInMainFrame)
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                // Wrapping the text in an immediately invoked function lets
                                // callers use return: "return document.title;" becomes
                                // "(function() { return document.title; })();".
                                jsQuery = "(function() { " + jsQuery + " })();";
                                var script = chromium.EvaluateScriptAsync(jsQuery);
                                script.Wait();
                                if (script.Result.Success)
                                {
                                    if (script.Result.Result != null)
                                    {
                                        result = script.Result.Result.ToString();
                                    }
                                    else
                                    {
                                        result = "No return result";
                                    }
                                }
                                else
                                {
                                    result = "ERROR:" + script.Result.Message.ToString();
                                    
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            result = "ERROR: " + ex.Message;
                        }
                    }
                }
                catch (Exception)
                {
                    // Only exceptions outside the inner try reach here, that is, from reading
                    // CanExecuteJavascriptInMainFrame, and they are reported as the page not being
                    // loaded.
                    result = "ERROR: Page not loaded yet => Can not execute Javascript." + Environment.NewLine + Environment.NewLine +
                    "Tip: Use a FIND (image) command before RUNJAVASCRIPT to make sure the page is loaded.";
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the text of the topmost element at viewport point (x, y) in CSS pixels. For LI
        /// it is the whole parent list's innerText, for SELECT the selected option's text, and
        /// otherwise innerText. Yields null when no element is at the point, an empty string when
        /// the script fails, and null for a browser that is not live.
        /// </summary>
        public static string GetElementTextAt(this IWpfWebBrowser browser, int x, int y)
        {
            var chromium = browser as ChromiumWebBrowser;
            if (chromium == null || chromium.IsDisposed) return null; else
            {
                var result = string.Empty;
                Application.Current.Dispatcher.Invoke(delegate
                {
                    string script = "(function() { var elt = document.elementFromPoint(" + x + "," + y + "); return elt? (elt.tagName =='LI'? elt.parentNode.innerText : (elt.tagName =='SELECT'? elt.options[elt.selectedIndex].text: elt.innerText)) : null; })();";
                    var response = chromium.EvaluateScriptAsync(script);
                    response.Wait();
                    if (response.Result.Success)
                    {
                        // The script yields a string or null, so the cast holds for a successful
                        // call.
                        result = (string)response.Result.Result;
                    }
                });
                return result;
            }
        }

        /// <summary>
        /// Returns the raw href attribute of the element at (x, y) as written in the markup, so
        /// relative links stay relative. Gives null when the element has no href; when nothing is
        /// at the point the script throws and the result stays empty.
        /// </summary>
        public static string GetElementUriAt(this IWpfWebBrowser browser, int x, int y)
        {
            var chromium = browser as ChromiumWebBrowser;
            if (chromium == null || chromium.IsDisposed) return null; else
            {
                var result = string.Empty;
                Application.Current.Dispatcher.Invoke(delegate
                {
                    string script = "(function() {return document.elementFromPoint(" + x + "," + y + ").getAttribute('href'); })();";
                    var response = chromium.EvaluateScriptAsync(script);
                    response.Wait();
                    if (response.Result.Success)
                    {
                        result = (string)response.Result.Result;
                    }
                });
                return result;
            }
        }

        /// <summary>
        /// Returns the element's outerHTML, or for LI the parent's innerHTML, that is, the list's
        /// inner markup without the list tag itself.
        /// </summary>
        public static string GetElementHtmlAt(this IWpfWebBrowser browser, int x, int y)
        {
            var chromium = browser as ChromiumWebBrowser;
            if (chromium == null || chromium.IsDisposed) return null; else
            {
                var result = string.Empty;
                Application.Current.Dispatcher.Invoke(delegate
                {
                    string script = "(function() { var elt = document.elementFromPoint(" + x + "," + y + "); return elt? (elt.tagName =='LI'? elt.parentNode.innerHTML : elt.outerHTML) : null; })();";
                    var response = chromium.EvaluateScriptAsync(script);
                    response.Wait();
                    if (response.Result.Success)
                    {
                        result = (string)response.Result.Result;
                    }
                });
                return result;
            }
        }
        /// <summary>
        /// Returns the control's laid-out size in WPF units, or 0×0 when it is not a
        /// ChromiumWebBrowser; disposal is not checked here.
        /// </summary>
        public static Size Size(this IWpfWebBrowser browser)
        {
            var result = new Size(0, 0);
            var chromium = browser as ChromiumWebBrowser;
            if (chromium != null)
            {
                result.Width = chromium.ActualWidth;
                result.Height = chromium.ActualHeight;
            }
            return result;
        }

        /// <summary>
        /// Records browser and window sizes as ints, with fractions truncated, and the WindowState
        /// as its enum number. Without a ChromiumWebBrowser it uses fixed defaults: window 1200×900
        /// Normal, browser 888×800. Without a host window, the window fields keep the values new
        /// WindowSizeCommand gave them.
        /// </summary>
        public static WindowSizeCommand CreateWindowSizeCommand(this IWpfWebBrowser browser)
        {
            var command = new WindowSizeCommand();
            var chromium = browser as ChromiumWebBrowser;
            if (chromium != null)
            {
                command.BrowserWidth = (int)chromium.ActualWidth;
                command.BrowserHeight = (int)chromium.ActualHeight;

                Window window = Window.GetWindow(chromium);
                if (window != null)
                {
                    command.WindowWidth = (int)window.ActualWidth;
                    command.WindowHeight = (int)window.ActualHeight;
                    command.WindowState = (int)window.WindowState;
                }
            }
            else
            {
                command.WindowWidth = 1200;
                command.WindowHeight = 900;
                command.WindowState = (int)WindowState.Normal;
                command.BrowserWidth = 888;
                command.BrowserHeight = 800;
            }
            return command;
        }

        /// <summary>
        /// Reapplies a recorded command to the hosting window. A maximized state only maximizes and
        /// leaves the restore size untouched; any other recorded state, minimized included, becomes
        /// Normal with the recorded window size. The browser sizes in the command are not used
        /// here.
        /// </summary>
        public static void UpdateFrom(this IWpfWebBrowser browser, WindowSizeCommand command)
        {
            if (command == null) return;
            var chromium = browser as ChromiumWebBrowser;
            Window window = Window.GetWindow(chromium);
            if (window != null)
            {
                if (command.WindowState == (int)WindowState.Maximized)
                {
                    window.WindowState = WindowState.Maximized;
                }
                else
                {
                    window.WindowState = WindowState.Normal;
                    window.Width = command.WindowWidth;
                    window.Height = command.WindowHeight;
                }
            }
        }

        #region Simulate User Events with CefSharp library

        /// <summary>
        /// Sends only the press, so it is meant to be paired with SimulateMouseUp; the coordinates
        /// are passed to the view as given.
        /// </summary>
        public static void SimulateMouseDown(this IBrowserHost host, int x, int y, MouseButtonType button)
        {
            if (host == null) return;
            host.SendMouseClickEvent(x, y, button, false, 1, CefEventFlags.None);
        }

        public static void SimulateMouseUp(this IBrowserHost host, int x, int y, MouseButtonType button)
        {
            if (host == null) return;
            host.SendMouseClickEvent(x, y, button, true, 1, CefEventFlags.None);
        }

        public static void SimulateMouseClick(this IBrowserHost host, int x, int y, MouseButtonType button)
        {
            if (host == null) return;
            host.SendMouseClickEvent(x, y, button, false, 1, CefEventFlags.None);
            host.SendMouseClickEvent(x, y, button, true, 1, CefEventFlags.None);
        }

        /// <summary>
        /// A double click is sent as one press and release pair carrying a click count of 2, not as
        /// two pairs.
        /// </summary>
        public static void SimulateMouseDoubleClick(this IBrowserHost host, int x, int y, MouseButtonType button)
        {
            if (host == null) return;
            host.SendMouseClickEvent(x, y, button, false, 2, CefEventFlags.None);
            host.SendMouseClickEvent(x, y, button, true, 2, CefEventFlags.None);
        }

        /// <summary>
        /// The Shift flag is set on both press and release; no Shift key event is sent.
        /// </summary>
        public static void SimulateMouseClickSHIFT(this IBrowserHost host, int x, int y, MouseButtonType button)
        {
            if (host == null) return;
            host.SendMouseClickEvent(x, y, button, false, 1, CefEventFlags.ShiftDown);
            host.SendMouseClickEvent(x, y, button, true, 1, CefEventFlags.ShiftDown);
        }

        /// <summary>
        /// The Control flag is set on both press and release; no Control key event is sent.
        /// </summary>
        public static void SimulateMouseClickCTRL(this IBrowserHost host, int x, int y, MouseButtonType button)
        {
            if (host == null) return;
            host.SendMouseClickEvent(x, y, button, false, 1, CefEventFlags.ControlDown);
            host.SendMouseClickEvent(x, y, button, true, 1, CefEventFlags.ControlDown);
        }

        /// <summary>
        /// Moves the pointer with mouseLeave false and no buttons or modifiers held.
        /// </summary>
        public static void SimulateMouseMove(this IBrowserHost host, int x, int y)
        {
            if (host == null) return;
            host.SendMouseMoveEvent(x, y, false, CefEventFlags.None);
        }

        /// <summary>
        /// Scrolls by one wheel event at the view's top-left corner, sized from the view height and
        /// the page height read on the dispatcher; direction is matched case-insensitively. Upward
        /// moves use positive deltas and downward moves negative ones. For a 600 view and a 2000
        /// page, UPHALF sends 300 and DOWNPAGE −600, and an unknown direction sends nothing.
        /// </summary>
        public static void SimulateMouseWheel(this IWpfWebBrowser browser, string direction)
        {
            var chromium = browser as ChromiumWebBrowser;
            if (chromium == null || chromium.IsDisposed) return;
            int visiblePageHeight = 0;
            int wholePageHeight = 0;
            if (chromium.CanExecuteJavascriptInMainFrame)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    var content = ((Image)chromium.Content);
                    visiblePageHeight = (int)content.RenderSize.Height;
                    var heightResponse = chromium.EvaluateScriptAsync("(function() { var doc = (document.body || document.documentElement); return Math.max( doc.scrollHeight, doc.offsetHeight); })();");
                    heightResponse.Wait();
                    // A null script result becomes 0, so TOP and BOTTOM then send a delta of 0.
                    wholePageHeight = Convert.ToInt32(heightResponse.Result.Result);
                });


                IBrowserHost host = chromium.GetBrowser().GetHost();

                switch (direction.ToUpperInvariant())
                {
                    case "TOP":
                        // TOP and BOTTOM go 10% beyond the page height, so that the delta exceeds
                        // the scrollable distance: a 2000 page sends 2200.
                        host.SimulateMouseWheel(0, 0, wholePageHeight + (int)(0.1 * wholePageHeight));
                        break;
                    case "UPPAGE":
                        host.SimulateMouseWheel(0, 0, visiblePageHeight);
                        break;
                    case "UPHALF":
                        host.SimulateMouseWheel(0, 0, visiblePageHeight / 2);
                        break;
                    case "DOWNHALF":
                        host.SimulateMouseWheel(0, 0, -(visiblePageHeight / 2));
                        break;
                    case "DOWNPAGE":
                        host.SimulateMouseWheel(0, 0, -visiblePageHeight);
                        break;
                    case "BOTTOM":
                        host.SimulateMouseWheel(0, 0, -(wholePageHeight + (int)(0.1 * wholePageHeight)));
                        break;
                }
            }
            else
            {
                MessageBox.Show("Can not execute SCROLL command. It only works once the page is fully loaded." + Environment.NewLine +
                    "Tip: Use the FIND (image) command to make sure are page is loaded.");
            }
        }

        /// <summary>
        /// Reads page heights on the dispatcher, then runs three scripts in order, waiting for
        /// each. They paint the body background red, set the value of the element with id
        /// "imageUrl" to "red", and reload the page, which discards both changes. None of the
        /// results is inspected, and these last calls are made on the calling thread.
        /// </summary>
        public static void EvalJS(this IWpfWebBrowser browser, string direction)
        {       
            var chromium = browser as ChromiumWebBrowser;
            if (chromium == null || chromium.IsDisposed) return;

            int visiblePageHeight = 0;
            int wholePageHeight = 0;

            Application.Current.Dispatcher.Invoke(delegate
            {
                var content = ((Image)chromium.Content);
                visiblePageHeight = (int)content.RenderSize.Height;
                var response2 = chromium.EvaluateScriptAsync("(function() { var doc = (document.body || document.documentElement); return Math.max( doc.scrollHeight, doc.offsetHeight); })();");
                response2.Wait();
                wholePageHeight = Convert.ToInt32(response2.Result.Result);
            });


            
            var response3 = chromium.EvaluateScriptAsync("(function() { document.body.style.backgroundColor = \"red\"; return 123; })();");
            response3.Wait();

            var response4 = chromium.EvaluateScriptAsync("(function() { document.getElementById(\"imageUrl\").value = \"red\"; return 1111; })();");
            response4.Wait();
            
              
            var response6 = chromium.EvaluateScriptAsync("(function() { location.reload(); return 2; })();");
            response6.Wait();
            
        }

        /// <summary>
        /// Sends a vertical wheel event of delta at (x, y), with no horizontal movement and no
        /// modifiers.
        /// </summary>
        public static void SimulateMouseWheel(this IBrowserHost host, int x, int y, int delta)
        {
            if (host == null) return;
            host.SendMouseWheelEvent(x, y, 0, delta, CefEventFlags.None);
        }

        #region Keyboard

        /// <summary>
        /// Key codes for the brace commands of SimulateUserInput; SimulateTypeChar sends each value
        /// as the key code of its messages.
        /// </summary>
        enum TypeChar { BKSP = 8, TAB = 9, ENTER = 13, LEFT = 37, UP = 38, RIGHT = 39, DOWN = 40, DEL = 46 };

        /// <summary>
        /// Windows message identifiers passed to SendKeyEvent: key down, key up and the character
        /// message.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_CHAR = 0x0102;
        
        /// <summary>
        /// Sends down, char and up messages for charCode. When IsChar holds, all three carry
        /// typedChar, lowered unless uppercase is set, and the char message is left out for
        /// backspace and tab. Otherwise down and up carry the raw code and only the char message
        /// carries typedChar.
        /// </summary>
        public static void SimulateTypeChar(this IBrowserHost host, int charCode, bool uppercase = false)
        {
            if (host == null) return;
            char typedChar = charCode.ToChar(uppercase);
            if (charCode.IsChar()) 
            {
                
                if (!uppercase) typedChar = typedChar.ToString().ToLower()[0];
                host.SendKeyEvent(WM_KEYDOWN, typedChar, 0); 
                if (charCode!= (int)TypeChar.BKSP && charCode != (int)TypeChar.TAB) host.SendKeyEvent(WM_CHAR, typedChar, 0); 
                host.SendKeyEvent(WM_KEYUP, typedChar, 0);
            }
            else
            {
                host.SendKeyEvent(WM_KEYDOWN, charCode, 0);
                host.SendKeyEvent(WM_CHAR, typedChar, 0);
                host.SendKeyEvent(WM_KEYUP, charCode, 0);
            }
        }
        /// <summary>
        /// Sends each character as a char message only, with no key down or up; with uppercase set,
        /// the text is upper-cased with invariant rules first.
        /// </summary>
        public static void SimulateTypeText(this IBrowserHost host, string text, bool uppercase = false)
        {
            if (host == null || string.IsNullOrEmpty(text)) return;
            if (uppercase) text = text.ToUpperInvariant();
            foreach (char c in text)
            {
                host.SendKeyEvent(WM_CHAR, c, 0);
            }
        }

        /// <summary>
        /// Types mixed text and brace commands. Plain characters are buffered and sent through
        /// SimulateTypeText; "{" flushes the buffer and starts a command, "}" ends it, and "$"
        /// flushes without being typed. Example: "ab{ENTER}c$d" types "ab", presses Enter, types
        /// "c", then types "d". Upper-casing applies to the whole text, commands included.
        /// </summary>
        public static void SimulateUserInput(this IBrowserHost host, string text, bool uppercase = false)
        {
            if (host == null || string.IsNullOrEmpty(text)) return;
            if (uppercase) text = text.ToUpperInvariant();

            System.Text.StringBuilder strB = new System.Text.StringBuilder();
            // The greedy pattern keeps only what follows the last underscore of each command item:
            // "KEY_TAB" becomes "TAB" and "A_B_DEL" becomes "DEL".
            string pattern = @"(\S*)_(\S*)";
            string replacement = "$2";
            
            foreach (char c in text)
            {
                if (c == '{') //Beginning of a keyboard command
                {
                    if (strB.Length > 0)
                    {
                        SimulateTypeText(host, strB.ToString());
                        strB.Clear();
                    }
                    strB.Append(c);
                    
                }
                else if (c == '}' && strB.Length > 1) //Ending of a keyboard command
                {
                    string sCommand = strB.ToString();
                    // The command is the buffer without its opening brace, with spaces removed,
                    // upper-cased and split at commas: "{ tab, Enter" gives "TAB" and "ENTER".
                    string[] commands = sCommand.Substring(1).Replace(" ", string.Empty).ToUpper().Split(',');
                    for (int i = 0; i < commands.Length; i++) { commands[i] = Regex.Replace(commands[i], pattern, replacement); }
                    // When at least one item is a known key, each known key is pressed in order
                    // and unknown items are dropped, so "{TAB,FOO}" presses Tab only. When no item
                    // is known, the raw buffer plus "}" is typed, keeping its original case and
                    // spaces.
                    if (commands.Any(cmd => cmd.Equals("BKSP") || cmd.Equals("TAB") || cmd.Equals("LEFT") || cmd.Equals("UP") || cmd.Equals("RIGHT") || cmd.Equals("DOWN") || cmd.Equals("DEL") || cmd.Equals("ENTER")))
                    {
                        foreach (string key in commands)
                        {
                            switch (key)
                            {
                                case "BKSP":
                                    host.SimulateTypeChar((int)TypeChar.BKSP, false);
                                    break;
                                case "TAB":
                                    host.SimulateTypeChar((int)TypeChar.TAB, false);
                                    break;
                                case "LEFT":
                                    host.SimulateTypeChar((int)TypeChar.LEFT, false);
                                    break;
                                case "UP":
                                    host.SimulateTypeChar((int)TypeChar.UP, false);
                                    break;
                                case "RIGHT":
                                    host.SimulateTypeChar((int)TypeChar.RIGHT, false);
                                    break;
                                case "DOWN":
                                    host.SimulateTypeChar((int)TypeChar.DOWN, false);
                                    break;
                                case "DEL":
                                    host.SimulateTypeChar((int)TypeChar.DEL, false);
                                    break;
                                case "ENTER":
                                    host.SimulateTypeChar((int)TypeChar.ENTER, false);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        //The command is not recognized as a keyboard command, so we just type it as it was a normal text.
                        host.SimulateTypeText(strB.ToString() + '}');
                    }
                    strB.Clear();
                }
                else
                {
                    // A "}" with only "{" or nothing buffered also lands here and is kept as a
                    // plain character, so "{}" is typed as text.
                    if (c != '$') strB.Append(c); else
                    {
                        if (strB.Length > 0)
                        {
                            host.SimulateTypeText(strB.ToString());
                            strB.Clear();
                        }
                    }
                }
            }
            // Text left after the last separator, or an unclosed command, is typed as plain text:
            // "a{TAB" types "a", then "{TAB".
            if (strB.Length > 0)
            {
                host.SimulateTypeText(strB.ToString());
                strB.Clear();
            }
        }

        #endregion

        #endregion
    }
}
