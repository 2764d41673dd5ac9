/*
 * Runs a named-pipe command server that lets outside clients drive the recording window. Each
 * listener runs on its own background thread and waits for one client; once a client connects, it
 * starts another listener under a fresh GUID name, so a further client can connect while the first
 * is served. A session reads lines of the form command|parameter, with multi-part parameters
 * separated by the character with code 1. Handlers reply on the same pipe with command|parameter,
 * sometimes followed by a numeric result code and a message. Window and view-model work is
 * marshalled to the WPF dispatcher, while the pipe thread blocks on replays, image checks and
 * fixed delays. Variables set by any client are kept in one shared dictionary and substituted into
 * later replays.
 */
using Cef.Replay.Engine.Wpf;
using CefImaging;
using Cef.Replay.Model;
using Cef.MyRecorder.Service;
using Cef.MyRecorder.View;
using Cef.MyRecorder.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Cef.MyRecorder
{
    /// <summary>
    /// A named pipe based service that will handle the communication between the Recorder and the bridges, its scripting API clients (RecorderPipeClient, also used by the COM helpers)
    /// </summary>
    internal sealed class RecorderPipeServer : IDisposable
    {
        #region Fields

        /// <summary>
        /// Number of pipe sessions that currently have a connected client; changed only through the
        /// ConnectedBridgeCount setter, which also updates the window's connection flag.
        /// </summary>
        private int _connectedBridgeCount;
        /// <summary>
        /// Guards the increment and decrement of the count, since several pipe threads can connect
        /// or disconnect at the same time.
        /// </summary>
        private readonly object _connectedBridgeCountLock = new object();

        #endregion

        #region Constructor and Destructor
        /// <summary>
        /// A blank or missing name is replaced by a random GUID, so the first listener always has a
        /// usable pipe name.
        /// </summary>
        public RecorderPipeServer(string pipeName = null)
        {
            if (string.IsNullOrWhiteSpace(pipeName))
            {
                pipeName = Guid.NewGuid().ToString();
            }

            // The dictionary is created before the listener starts, because the listener thread
            // can receive setVariable and play commands that read and write it.
            Variables = new Dictionary<string, string>();

            // Returns at once; the listener waits for a client on a background thread.
            StartListener(pipeName);
        }

        /// <summary>
        /// The finalizer passes false, so it only marks the instance disposed and does not touch
        /// the WPF window.
        /// </summary>
        ~RecorderPipeServer()
        {
            Dispose(false);
        }
        #endregion

        #region Methods Private
        /// <summary>
        /// Registers the pipe name in the shared temp list first, then starts a background thread
        /// so the listener never keeps the process alive on its own.
        /// </summary>
        void StartListener(string pipeName)
        {
            ServiceLocator.LoggingService.Info(string.Format("\tAPI Instance ID: {0}", pipeName));
            // Entries have the form "processId,pipeName"; RemovePipeReference removes the same
            // line when the listener thread ends.
            AddPipeReference(pipeName);
            var t = new Thread(PipeThread); t.IsBackground = true; t.Start(pipeName);
        }

        /// <summary>
        /// Appends one line to a list file in the temp folder that several processes and listeners
        /// may share.
        /// </summary>
        static void AddPipeReference(string pipeName)
        {
            if (string.IsNullOrWhiteSpace(pipeName)) return;
            // Retries every 100 ms until the append succeeds, so a file briefly locked by another
            // writer only delays registration. If the write keeps failing, the calling thread
            // never returns.
            while (true)
            {
                try
                {
                    string processId = Process.GetCurrentProcess().Id.ToString();
                    // GetTempPath ends with a directory separator, so plain concatenation yields a
                    // file directly in the temp folder.
                    string pipeListPath = Path.GetTempPath() + "pipenamesb";
                    File.AppendAllLines(pipeListPath, new string[] {  processId +","+pipeName  });
                    break;
                }
                catch (Exception)
                {
                }
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Mirrors AddPipeReference. It rewrites the shared list without this process's line for
        /// the pipe, and retries every 100 ms while the file cannot be read or written.
        /// </summary>
        static void RemovePipeReference(string pipeName)
        {
            if (string.IsNullOrWhiteSpace(pipeName)) return;
            while (true)
            {
                try
                {
                    string processId = Process.GetCurrentProcess().Id.ToString();

                    string pipeListPath = Path.GetTempPath() + "pipenamesb";
                    // When the list file is already gone, there is nothing to remove and the loop
                    // ends.
                    if (File.Exists(pipeListPath))
                    {
                        List<string> pipenamesbLines = File.ReadAllLines(pipeListPath).ToList<string>();
                        // List.Remove drops only the first matching line, so a duplicate entry for
                        // the same process and pipe would stay in the file.
                        if (pipenamesbLines.Contains(processId + "," + pipeName))
                        {
                            pipenamesbLines.Remove(processId + "," + pipeName);
                        }
                        // The file is deleted once its last entry is removed, rather than being
                        // left empty.
                        if (pipenamesbLines.Any())
                        {
                            File.WriteAllLines(pipeListPath, pipenamesbLines);
                        }
                        else
                        {
                            File.Delete(pipeListPath);
                        }
                    }
                    break;
                }
                catch (Exception)
                {
                }
                Thread.Sleep(100);

            }
        }
        #region Helper methods

        /// <summary>
        /// Must run on the UI thread. It returns the cached window, or else adopts the
        /// application's main window, or else creates and shows a new recording window.
        /// </summary>
        SingleInstanceRecordWindow GetWindow()
        {
            if (RunningWindow == null)
            {
                // When a main window exists but is not a SingleInstanceRecordWindow, the "as" cast
                // yields null and the method returns null.
                if (Application.Current.MainWindow != null)
                {
                    RunningWindow = Application.Current.MainWindow as SingleInstanceRecordWindow;
                }
                else
                {
                    RunningWindow = new SingleInstanceRecordWindow();
                    RunningWindow.Show();
                }
            }

            return RunningWindow;
        }

        /// <summary>
        /// Must run on the UI thread. It clears the cache so a later GetWindow creates or adopts a
        /// window again.
        /// </summary>
        void CloseWindow()
        {
            if (RunningWindow != null)
            {
                RunningWindow.Close();
                RunningWindow = null;
            }
        }
        #endregion

        #region Command implementations

        /// <summary>
        /// Open the recording window and browser
        /// </summary>
        private void Open()
        {
            // Windows may only be created and shown on the dispatcher thread. Invoke blocks the
            // pipe thread until the window exists, so the reply is sent afterwards.
            Application.Current.Dispatcher.Invoke(() =>
            {
                GetWindow();
            });
        }

        /// <summary>
        /// Close the recording window and browser
        /// </summary>
        private void Close()
        {
            // Closes the window and then shuts the application down, all on the UI thread.
            // PipeThread still writes its reply and ends the session after this returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                CloseWindow();

                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Show the text in the recording window
        /// </summary>
        /// <param name="text">The text to show</param>
        private void Echo(string text)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var window = GetWindow();
                // The text goes to the view model bound to the window; it is the same property
                // that Play temporarily overwrites with its edition notice.
                SingleInstanceRecordViewModel vm = window.DataContext as SingleInstanceRecordViewModel;
                vm.ComBridgeInformationText = text;
            });
        }

        /// <summary>
        /// Keys are stored in lower case, so setting "Name" and then "NAME" overwrites one entry.
        /// Play matches ${name} placeholders without regard to case.
        /// </summary>
        private void SetVariable(string key, string value)
        {
            // Blank keys are ignored silently; the setVariable reply is still sent.
            if (string.IsNullOrWhiteSpace(key)) return;
            if (Variables.ContainsKey(key.ToLower()))
            {
                Variables[key.ToLower()] = value;
            }
            else
            {
                Variables.Add(key.ToLower(), value);
            }
        }

        /// <summary>
        /// Play the recording in the recording window, this will show the replay
        /// </summary>
        /// <param name="commandParameter">The JSON text of the recording</param>
        private void Play(string commandParameter)
        {
            // Parameter layout: file name, optional start command index, optional flag to continue
            // from that index. Missing parts default to an index of 0 and false.
            string[] parameter = commandParameter.Split((char)1);
            var fileName = parameter.Length >= 1 ? parameter[0] : string.Empty;
            // Int32.Parse and Boolean.Parse throw on text that is not a number or "True"/"False".
            // PipeThread reports that as -800.
            var commandIndex = parameter.Length >= 2 ? Int32.Parse(parameter[1]) : 0;
            var continueFromCommandIndex = parameter.Length >= 3 ? Boolean.Parse(parameter[2]) : false;
            Globals.isStartedFromAPI = true;

            SingleInstanceRecordWindow window = null;
            SingleInstanceRecordViewModel vm = null;

            // The last eight characters of the name are dropped before the .see extension is
            // ensured. A name shorter than eight characters makes Substring throw, which
            // PipeThread reports as -800.
            fileName = fileName.Substring(0, fileName.Length - 8);
            if (!fileName.EndsWith(".see")) fileName += ".see";
            
            //get window to access possible variables and shortcuts
            Application.Current.Dispatcher.Invoke(() =>
            {
                window = GetWindow();
                vm = window.DataContext as SingleInstanceRecordViewModel;
            });
            // Both branches yield commandIndex, so the view model simply receives the requested
            // start index.
            vm.CurrentCommandIndex = (commandIndex == 0) ? 0 : commandIndex;
            vm.ReplayRecordFromCurrentCommandIndex = continueFromCommandIndex;

            //render message string if editor is calling
            bool editorcall = false;
            // Names containing "editor_" skip the usage counter and both edition notices below.
            if (fileName.Contains("editor_")) editorcall = true;

            // The usage counter is written only when the read-only key under HKCU, or its
            // Wow6432Node variant, already exists. Otherwise nothing is counted.
            if (!editorcall)
            {
                //increase or create api registry value to count use of api
                RegistryKey regkey = Registry.CurrentUser.OpenSubKey(@"Software\SeeShell");
                if (regkey == null) regkey = Registry.CurrentUser.OpenSubKey(@"Software\Wow6432Node\SeeShell");
                string s = "";
                int i = 0;
                if (regkey != null)
                {
                    try
                    {
                        // A missing "api" value makes GetValue return null and ToString throw. The
                        // empty catch then leaves i at 0, so the first write stores "1".
                        s = regkey.GetValue("api").ToString();
                        if (s != "")
                        {
                            bool v = Int32.TryParse(s, out i);
                        }
                    }
                    catch { }
                    regkey.Close();
                    // Worked example: a stored "999" becomes 1000, and a stored "1000" becomes
                    // 1001 and is clamped back to 1000, so the counter stops at 1000.
                    i++;
                    if (i > 1000) i = 1000;
                    // The key is reopened writable, or created if only the Wow6432Node copy
                    // existed, because the key read above was opened read-only.
                    regkey = Registry.CurrentUser.OpenSubKey(@"Software\SeeShell", true);
                    if (regkey == null) regkey = Registry.CurrentUser.CreateSubKey(@"Software\SeeShell", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    regkey.SetValue("api", i.ToString());
                    regkey.Close();
                }
            }

            string msg = "";
            string msgx = "";
            string storeprevious = "";
            // For the Community edition after more than two days since install, the window text is
            // replaced while a blocking message box is shown. The previous text is restored once
            // OK is clicked.
            if (!editorcall && Globals.gEdition == Globals.Edition.Community && Globals.DaysSinceInstall > 2)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    window = GetWindow();
                    vm = window.DataContext as SingleInstanceRecordViewModel;
                    storeprevious = vm.ComBridgeInformationText;
                    vm.ComBridgeInformationText = "Scripting API is a PRO Edition feature. To continue,  click OK on the MessageBox.";
                });
                msgx = "SeeShell *Community Edition* Limitation";
                msg = "The Scripting API is a feature of the SeeShell *PRO Edition*.\r\n\r\n";
                msg += "But you can click \"OK\" and the macro continues run.\r\n\r\n";
                msg += "This dialog does not appear in the PRO Edition and the macros run completed unattended. You can purchase the PRO Edition from our website at https://www.vendor.example/SeeShell/compare.";
                // Shown from the pipe thread with DefaultDesktopOnly rather than on the
                // dispatcher. This thread, and so the client's reply, waits until the user clicks
                // OK.
                MessageBoxResult mr = MessageBox.Show(msg, msgx, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);

                Application.Current.Dispatcher.Invoke(() =>
                {
                    window = GetWindow();
                    vm = window.DataContext as SingleInstanceRecordViewModel;
                    vm.ComBridgeInformationText = storeprevious;
                });
            }

            // For an expired trial (more than 29 days), the same blocking notice is shown, but the
            // window text is left changed afterwards.
            if (!editorcall && Globals.gEdition == Globals.Edition.Pro_Full_Trial &&
                Globals.DaysSinceInstall > 29)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    window = GetWindow();
                    vm = window.DataContext as SingleInstanceRecordViewModel;
                    vm.ComBridgeInformationText = "SeeShell PRO *Trial* expired. API limited. To continue,  click OK on the MessageBox.";
                });
                msgx = "SeeShell Community Edition (Limited Scripting API Support)";
                msg = "The editor uses the Scripting API to communicate with the SeeShell engine to start macros and image searches.\r\n\r\n";
                msg += "You can click \"OK\" and the macro continues run.\r\n\r\n";
                msg += "To disable this reminder dialog, please upgrade to the SeeShell PRO Editions. You can purchase SeeShell PRO at our website https://www.vendor.example/compare.";
                MessageBoxResult mr = MessageBox.Show(msg, msgx, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);

            }

            // Load record from file
            var recordToLoad = default(Record);
            // Relative file names are resolved against the configured save directory; rooted paths
            // are used as given.
            string saveDirectory = ServiceLocator.ApplicationConfigurationService.GetSaveDirectory(true);
            if (System.IO.Path.IsPathRooted(fileName) == false)
                fileName = Path.Combine(saveDirectory, fileName);
            // Loads the record from the compressed file. If the record names a file that exists,
            // that file is deleted right after loading.
            recordToLoad = ViewModel.ViewModelExtensions.FromCompressedFile(fileName);

            if (recordToLoad != null && File.Exists(recordToLoad.Filepath))
            {
                File.Delete(recordToLoad.Filepath);
            }

            //change variables in navigate commands if "api setvariable x y" has been used
            foreach (var variable in Variables)
            {
                // Each stored variable replaces ${key} placeholders in navigate URLs, parameter
                // values, typed text, and the values of Find and Extract image commands.
                foreach (var navigateCommand in recordToLoad.Commands.OfType<NavigateCommand>())
                {
                    if (string.IsNullOrWhiteSpace(navigateCommand.Url)) continue;
                    // The key is passed through Regex.Escape so special characters match
                    // literally. The match evaluator inserts the value verbatim, so "$" in a value
                    // is not read as a substitution pattern. Example: with name=abc, "q=${NAME}"
                    // becomes "q=abc".
                    navigateCommand.Url = Regex.Replace(navigateCommand.Url, "\\${" + Regex.Escape(variable.Key) + "}", m => variable.Value,
                        RegexOptions.IgnoreCase);
                }
                foreach (var parameterCommand in recordToLoad.Commands.OfType<ParameterCommand>())
                {
                    // Parameter values are converted to text for matching, and the replaced result
                    // is stored back as a string.
                    if (string.IsNullOrWhiteSpace(parameterCommand.Value.ToString())) continue;
                    parameterCommand.Value = Regex.Replace(parameterCommand.Value.ToString(), "\\${" + Regex.Escape(variable.Key) + "}", m => variable.Value,
                        RegexOptions.IgnoreCase);
                }
                foreach (var typeTextCommand in recordToLoad.Commands.OfType<TypeTextCommand>())
                {
                    if (string.IsNullOrWhiteSpace(typeTextCommand.Text)) continue;
                    typeTextCommand.Text = Regex.Replace(typeTextCommand.Text, "\\${" + Regex.Escape(variable.Key) + "}", m => variable.Value, RegexOptions.IgnoreCase);
                }
                // Only Find and Extract image commands are changed; other image command modes keep
                // their values.
                foreach (var imageCommand in recordToLoad.Commands.OfType<ImageCommand>().Where(ic => ic.Mode == ImageCommandKind.Find || ic.Mode == ImageCommandKind.Extract))
                {
                    if (string.IsNullOrWhiteSpace(imageCommand.Value)) continue;
                    imageCommand.Value = Regex.Replace(imageCommand.Value, "\\${" + Regex.Escape(variable.Key) + "}", m => variable.Value, RegexOptions.IgnoreCase);
                }

            }

            // A start index of 0 is a full replay, during which the pipe thread waits for
            // completion. Any other index starts the replay and returns at once without waiting.
            if (commandIndex == 0)
            {
                //wait up to 3 minutes for replay to be finished; the handler is attached before the
                //replay starts, so the stop of a short replay is not missed
                var replayStoppedSignal = new ManualResetEvent(false);
                // The handler only sets the wait handle; it is attached on the UI thread in the
                // same Invoke that starts the replay.
                EventHandler replayStopped = (s, a) =>
                {
                    replayStoppedSignal.Set();
                };
                // A paused replay is stopped first. Edit mode is then set to Replay before
                // InitializeFromRecord, with the second argument passed as true.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //check to stop an already running replay
                    if (vm.IsPaused) { vm.StopRecordOrReplay(); }
                    vm.ReplayStopped += replayStopped;
                    // Start replay
                    vm.EditMode = RecordEditMode.Replay;
                    vm.InitializeFromRecord(recordToLoad, true);
                });

                // The return value is ignored. After 180000 ms the method returns even if the
                // replay is still running, and the caller then reads the view model's replay state
                // as it stands.
                replayStoppedSignal.WaitOne(180000);
                //ReplayStopped is raised on the UI thread: once the handler is removed there, the
                //wait handle is no longer used
                Application.Current.Dispatcher.Invoke(() => vm.ReplayStopped -= replayStopped);
                // Disposed only after the handler has been removed on the UI thread, so Set can no
                // longer reach the released handle.
                replayStoppedSignal.Dispose();
            }
            else
            {
                // Same start sequence as the full replay, but no stop handler is attached and
                // nothing is awaited.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //check to stop an already running replay
                    if (vm.IsPaused) { vm.StopRecordOrReplay(); }
                    // Start replay
                    vm.EditMode = RecordEditMode.Replay;
                    vm.InitializeFromRecord(recordToLoad, true);
                });
            }
        }



        /// <summary>
        /// Checks whether an image is found on the current browser view. It writes exactly one
        /// reply line: the match count, or an error code of -202, -203, -102, -201 or -800.
        /// </summary>
        private void SearchImage(string command, string commandParameter, StreamWriter writer)
        {
            SingleInstanceRecordWindow window = null;
            SingleInstanceRecordViewModel vm = null;

            Application.Current.Dispatcher.Invoke(() =>
            {
                window = GetWindow();
                vm = window.DataContext as SingleInstanceRecordViewModel;
                // The confidence panel is reset to show parameters before any check, so an early
                // error reply leaves it in that state.
                vm.ShowConfidenceLevelControl = false;
                vm.ConfidenceLevelControl.IsParametersVisible = true;
            });

            string[] parameter = commandParameter.Split((char)1);
            var imageFilePath = parameter.Length >= 1 ? parameter[0] : string.Empty;
            // The confidence level defaults to 0.5 when only the path is given. float.Parse uses
            // the current culture and throws on unparsable text, outside the try block below.
            var confidenceLevel = parameter.Length > 1 ? float.Parse(parameter[1]) : 0.5f;

            // Attempt to get the image directory
            var imageDirectory = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true, false);

            // If the imagePath is set and the path is not rooted append it to the directory
            if (!string.IsNullOrWhiteSpace(imageFilePath) && Path.IsPathRooted(imageFilePath) == false)
            {
                // Relative image paths are resolved against the configured image directory; blank
                // and rooted paths are left as they are.
                imageFilePath = Path.Combine(imageDirectory, imageFilePath);
            }

            // No recording or replays can be active
            if (vm.IsRecording)
            {
                // An active recording or replay is reported before the file check, so a busy
                // window answers -202 or -203 even for a missing image.
                writer.WriteLine(command + '|' + commandParameter + '|' + -202 + '|' + "A recording is active");
            }
            else if (vm.IsReplaying)
            {
                writer.WriteLine(command + '|' + commandParameter + '|' + -203 + '|' + "A replay is active");
            }
            // Check if image exists
            else if (File.Exists(imageFilePath) == false)
            {
                writer.WriteLine(command + '|' + commandParameter + '|' + -102 + '|' + "Image file not found");
            }
            else
            {
                try
                {
                    // The check is started on the UI thread. Its progress is then polled from the
                    // pipe thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        vm.ConfidenceLevelControl.IsParametersVisible = false;
                        vm.ShowConfidenceLevelControl = true;
                        vm.ConfidenceLevelControl.ImagePath = imageFilePath;
                        vm.ConfidenceLevelControl.ConfidenceLevel = confidenceLevel;

                        vm.ConfidenceLevelControl.StartCheck();
                    });

                    // Polls every 250 ms with no upper limit, so the reply waits as long as the
                    // check runs.
                    while (vm.ConfidenceLevelControl.IsChecking)
                    {
                        Task.Delay(250).Wait();
                    }
                    // A fixed three-second pause follows the check, during which the result stays
                    // visible in the window before it is read and cleared.
                    Task.Delay(3000).Wait();
                    if (vm.ConfidenceLevelControl.CheckResults.Any())
                    {
                        // Success replies carry the number of matches as the third field and no
                        // message.
                        writer.WriteLine(command + '|' + commandParameter + '|' + vm.ConfidenceLevelControl.CheckResults.Count);
                    }
                    else
                    {
                        //-201: Unable to find a match for image
                        writer.WriteLine(command + '|' + commandParameter + '|' + -201 + '|' + "Unable to find a match for image ");
                    }

                    // Results are cleared and the panel hidden after the reply, so the next check
                    // starts empty.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        vm.ConfidenceLevelControl.CheckResults.Clear();
                        vm.ConfidenceLevelControl.IsParametersVisible = false;
                        vm.ShowConfidenceLevelControl = false;

                    });
                }
                catch (Exception ex)
                {
                    //-800: Internal error (exception)
                    writer.WriteLine(command + '|' + commandParameter + '|' + -800 + '|' + ex.Message);
                }
            }
        }



        /// <summary>
        /// Runs an image extract command once against the selected browser tab. It shows the found
        /// areas for three seconds, then replies with the extracted data or an error code.
        /// </summary>
        private void ExtractImage(string command, string commandParameter, StreamWriter writer)
        {
            SingleInstanceRecordWindow window = null;
            SingleInstanceRecordViewModel vm = null;

            Application.Current.Dispatcher.Invoke(() =>
            {
                window = GetWindow();
                vm = window.DataContext as SingleInstanceRecordViewModel;
                // The extract overlay is hidden first, so areas from an earlier call are not
                // counted.
                vm.ShowImageExtractControl = false;
            });

            if (vm.IsRecording)
            {
                writer.WriteLine(command + '|' + commandParameter + '|' + -202 + '|' + "A recording is active");
            }
            else if (vm.IsReplaying)
            {
                writer.WriteLine(command + '|' + commandParameter + '|' + -203 + '|' + "A replay is active");
            }
            else
            {
                try
                {
                    //We can use the command already in replay only (no play)
                    //We must set the image extract command with all values
                    string[] parameter = commandParameter.Split((char)1); //{0x1}
                    // Parameter layout: image path, confidence (default 0.5), extract position
                    // offset (default 0), extract type name (default TEXT), OCR language (default
                    // empty). Unlike SearchImage, the path is used as given and is not combined
                    // with the image directory.
                    var imageFilePath = parameter.Length >= 1 ? parameter[0] : string.Empty;
                    var confidenceLevel = parameter.Length >= 2 ? float.Parse(parameter[1]) : 0.5f;
                    var offset = parameter.Length >= 3 ? Int32.Parse(parameter[2]) : 0;
                    // Enum.Parse needs an exact ImageExtractType member name. Any other text
                    // throws and is answered with -800 by the catch below.
                    var imageExtractType = parameter.Length >= 4 ? (ImageExtractType)Enum.Parse(typeof(ImageExtractType), parameter[3]) : ImageExtractType.TEXT;
                    var imageExtractLanguage = parameter.Length >= 5 ? parameter[4] : string.Empty;

                    //Check Image File
                    if (File.Exists(imageFilePath) == false)
                    {
                        writer.WriteLine(command + '|' + commandParameter + '|' + -102 + '|' + "Image file not found");
                    }
                    else
                    {
                        // The OCR language is passed in upper case.
                        WpfImageExtractCommand extractCommand = new WpfImageExtractCommand()
                        {
                            Image = imageFilePath,
                            ConfidenceLevel = confidenceLevel,
                            ExtractType = imageExtractType,
                            ExtractPosition = offset,
                            ExtractOCRLanguage = imageExtractLanguage.ToUpper()
                        };

                        //Run command
                        Cef.Replay.Engine.Wpf.WpfReplayEngine.ExecuteImageExtractCommand(extractCommand, vm.SelectedBrowserTab.Browser);

                        //Show rectangles in GUI
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Displays the green and pink areas of the command just run. The areas
                            // counted after the delay below are the primary ones.
                            vm.ShowImageExtractControl = true;
                            vm.CheckAndDisplayImageExtractAreas(extractCommand);
                        });

                        // Three-second pause so the areas stay visible before they are counted and
                        // cleared.
                        Task.Delay(3000).Wait();
                        int countOfFoundAreas = 0;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // Counts only primary areas. That count is the last field of a
                            // successful reply.
                            countOfFoundAreas = vm.ImageExtractControl.Areas.Where(a => a.Type == ImageExtractItemType.Primary).Count();
                            vm.ImageExtractControl.ClearAreas();
                            vm.ShowImageExtractControl = false;
                        });


                        //Complete Extraction (everything extracted from Secondary)
                        if (extractCommand.ExtractedData.Any())
                        {
                            // Items are joined with "[DATA]" and line feeds become "{LF}" so the
                            // reply stays on one pipe line. Example: ["a", "b\nc"] gives
                            // "a[DATA]b{LF}c".
                            string callbackData = extractCommand.ExtractedData.Aggregate((a, b) => a + "[DATA]" + b).Replace("\n", "{LF}");
                            //1 + for at least 1 element
                            writer.WriteLine(command + '|' + commandParameter + '|' + 1 + '|' + callbackData + '|' + 1 + '|' + countOfFoundAreas);
                        }
                        else //Error with a found Extract area
                        {
                            // With no data extracted, the rectangles decide the error code: no
                            // green area gives -104, green but no pink gives -105, and both
                            // present gives -103.
                            var greenRectangle = extractCommand.GreenRectangle;
                            var pinkRectangles = extractCommand.PinkRectangles;
                            //Check Green Frame (Primary)
                            if (greenRectangle == System.Windows.Rect.Empty)
                            {
                                writer.WriteLine(command + '|' + commandParameter + '|' + -104 + '|' + "No green area found");
                            }
                            //Check Pink Frame (Secondary)
                            else if (!pinkRectangles.Any())
                            {
                                //no pink area available
                                writer.WriteLine(command + '|' + commandParameter + '|' + -105 + '|' + "No pink areas found");
                            }
                            //Empty response for extraction
                            else
                            {
                                writer.WriteLine(command + '|' + commandParameter + '|' + -103 + '|' + "No data extracted");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including parsing errors and failures of the replay engine,
                    // is reported as -800 with its message.
                    writer.WriteLine(command + '|' + commandParameter + '|' + -800 + '|' + ex.Message);
                }
            }
        }


        /// <summary>
        /// Replies with extracted data. With the index at 0, the reply is built from
        /// Globals.ExtractDataList and the parameter is not read.
        /// </summary>
        private void GetExtractImageData(string command, string commandParameter, StreamWriter writer)
        {
            SingleInstanceRecordWindow window = null;
            SingleInstanceRecordViewModel vm = null;

            Application.Current.Dispatcher.Invoke(() =>
            {
                window = GetWindow();
                vm = window.DataContext as SingleInstanceRecordViewModel;
            });

            //Index or 0
            int index = 0;

            // Collects the extract commands among the recorded commands, in recorded order; only
            // the indexed branches below read this array.
            WpfImageExtractCommand[] arrImageExtractCommand = vm.RecordedCommands.OfType<ImageCommandViewModel>().Where<ImageCommandViewModel>(rc => rc.Command is WpfImageExtractCommand).Select<ImageCommandViewModel, WpfImageExtractCommand>(rc => rc.Command as WpfImageExtractCommand).ToArray();

            //No command or index
            if (index == 0)
            {
                if (Globals.ExtractDataList.Any())
                {
                    string callbackData = "";
                    // Every item is followed by "[DATA]", including the last, unlike the join in
                    // ExtractImage.
                    foreach (string ed in Globals.ExtractDataList)
                    {
                        callbackData += ed + "[DATA]";
                    }
                    // CRLF is first reduced to LF, so each line break becomes a single
                    // "[NEWLINE]". Example: ["x", "y\r\nz"] gives "x[DATA]y[NEWLINE]z[DATA]".
                    callbackData = callbackData.Replace("\r\n", "\n");
                    callbackData = callbackData.Replace("\n", "[NEWLINE]"); //instead of {LF}
                    writer.WriteLine(command + '|' + commandParameter + '|' + 1 + '|' + callbackData);
                }
                else
                {
                    // An empty list is reported as -103, the same code ExtractImage uses for no
                    // data.
                    writer.WriteLine(command + '|' + commandParameter + '|' + -103 + '|' + "No data extracted");
                }
               


            }
            //With Index
            else if (index < arrImageExtractCommand.Length)
            {
                //1,2,3 => 0,1,2
                WpfImageExtractCommand extractCommand = arrImageExtractCommand[index - 1];
                // Same joining as in ExtractImage: items are separated by "[DATA]" and line feeds
                // are written as "{LF}".
                string callbackData = extractCommand.ExtractedData.Aggregate((a, b) => a + "[DATA]" + b).Replace("\n", "{LF}");

                // Blank joined data is answered with code -103, but the data field then carries
                // the blank text itself.
                writer.WriteLine(command + '|' + commandParameter + '|' + (!string.IsNullOrWhiteSpace(callbackData) ? 1 : -103) + '|' + (callbackData ?? "No data extracted"));
            }
            //Index out of range
            else
            {
                // Uses code -104, which ExtractImage uses for a missing green area.
                writer.WriteLine(command + '|' + commandParameter + '|' + -104 + '|' + "Index out of range");
            }
        }

        #endregion

        /// <summary>
        /// Serves one client for the life of one pipe instance. It counts the connection, spawns
        /// the next listener, then reads commands until a blank line, end of stream, "close" or an
        /// exception. Cleanup always runs in finally.
        /// </summary>
        private void PipeThread(object parameter)
        {
            string listenerPipeName = (string)parameter;
            bool connected = false;
            try
            {
                // Allows up to 8 server instances under this name. Each listener uses a new GUID,
                // so in practice each name has one.
                using (var stream = new NamedPipeServerStream(listenerPipeName, PipeDirection.InOut, 8))
                {
                    // Wait for incoming connection
                    stream.WaitForConnection();
                    // Set only after a client connects, so the finally block does not decrement
                    // for a listener that failed before connecting.
                    connected = true;
                    // Goes through the property setter, which also refreshes the window's
                    // connection flag on the UI thread while the lock is held.
                    lock (_connectedBridgeCountLock) ConnectedBridgeCount++;

                    //when 1st PipeThread wakes up spawn a new listener
                    var pipeName = Guid.NewGuid().ToString();
                    // Starts the next listener only after this one has a client, under a new
                    // random name. The client learns it through the shared temp list.
                    StartListener(pipeName);


                    using (var writer = new StreamWriter(stream))
                    {
                        // AutoFlush sends each reply line at once, since the client waits for it
                        // before sending the next command.
                        writer.AutoFlush = true;
                        using (var reader = new StreamReader(stream))
                        {
                            // Exactly one line is read per iteration, and unknown commands get no
                            // reply.
                            while (true)
                            {
                                Thread.Sleep(10);
                                // ReadLine returns null when the client closes the pipe. That is
                                // treated like a blank line and ends the session.
                                var line = reader.ReadLine();

                                // Exit when empty string is sent
                                if (string.IsNullOrWhiteSpace(line))
                                {
                                    break;
                                }

                                // A line without "|" gives -1 here. Substring then throws, and the
                                // outer catch logs it and ends the session.
                                var commandDelimiterPos = line.IndexOf('|');

                                // Extract command and parameter from line
                                string command = line.Substring(0, commandDelimiterPos);
                                // Takes the rest of the line after the first "|". Example:
                                // "echo|a|b" gives command "echo" and parameter "a|b".
                                string commandParameter = line.Substring(commandDelimiterPos + 1, line.Length - command.Length - 1);

                                // Command names are matched without regard to case. Every reply
                                // starts with the command text and parameter exactly as received.
                                if (command.Equals("open", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Open();

                                    writer.WriteLine(command + '|' + commandParameter);
                                }
                                else if (command.Equals("close", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Close();

                                    writer.WriteLine(command + '|' + commandParameter);

                                    // The session ends after "close" even though the application
                                    // is already shutting down.
                                    break;
                                }
                                else if (command.Equals("echo", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Echo(commandParameter);

                                    writer.WriteLine(command + '|' + commandParameter);
                                }
                                else if (command.Equals("setVariable", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The parameter is key and value separated by the character
                                    // with code 1.
                                    string[] variableParts = commandParameter.Split((char)1);
                                    // A parameter without that separator makes index 1 throw. The
                                    // outer catch logs it and the session ends without a reply.
                                    SetVariable(variableParts[0], variableParts[1]);

                                    writer.WriteLine(command + '|' + commandParameter);
                                }
                                else if (command.Equals("play", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    SingleInstanceRecordWindow window = null;
                                    SingleInstanceRecordViewModel vm = null;

                                    // Same panel reset as SearchImage, then the busy state is read
                                    // from the pipe thread before any replay starts.
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        window = GetWindow();
                                        vm = window.DataContext as SingleInstanceRecordViewModel;
                                        vm.ShowConfidenceLevelControl = false;
                                        vm.ConfidenceLevelControl.IsParametersVisible = true;
                                    });

                                    // If recording return -202
                                    if (vm.IsRecording)
                                    {
                                        writer.WriteLine(command + '|' + commandParameter + '|' + -202 + '|' + "A recording is active");
                                    }
                                    // If replaying return -203
                                    else if (vm.IsReplaying)
                                    {
                                        writer.WriteLine(command + '|' + commandParameter + '|' + -203 + '|' + "A replay is active");
                                    }
                                    else if (string.IsNullOrWhiteSpace(commandParameter))
                                    {
                                        // Only a blank parameter is answered -200; a missing file
                                        // surfaces later as an exception from loading.
                                        writer.WriteLine(command + '|' + commandParameter + '|' + -200 + '|' + "Script file not found");
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Blocks until a full replay ends or three minutes
                                            // pass, unless a start index was given, in which case
                                            // it returns at once.
                                            Play(commandParameter);
                                            // Check if a replay error occurred
                                            if (vm.IsReplayOnError)
                                            {
                                                //-201: Unable to find a match for image
                                                writer.WriteLine(command + '|' + commandParameter + '|' + -201 + '|' + vm.ReplayErrorMessage);
                                            }
                                            else if (vm.ExitForced)
                                            {
                                                writer.WriteLine(command + '|' + commandParameter + '|' + -221 + '|' + "App closed by user");
                                            }
                                            else if (!vm.IsReplaying && vm.RecordedCommands.IndexOf(vm.SelectedRecordedCommand) != vm.RecordedCommands.Count - 1)
                                            {
                                                // A replay that stopped before its last recorded
                                                // command is treated as stopped by the user.
                                                // Example: with 10 commands and command 4 selected,
                                                // the reply is -220.
                                                writer.WriteLine(command + '|' + commandParameter + '|' + -220 + '|' + "User pressed stop");
                                            }
                                            else
                                            {
                                                // Otherwise return 1 - complete success
                                                writer.WriteLine(command + '|' + commandParameter + '|' + 1 + '|' + "OK");
                                            }
                                        }
                                        catch (JsonReaderException jsonEx)
                                        {
                                            //-101: JSON exception
                                            writer.WriteLine(command + '|' + commandParameter + '|' + -101 + '|' + jsonEx.Message);
                                        }
                                        catch (InvalidOperationException invalidOpEx)
                                        {
                                            //-101: also sent for invalid operations, e.g. when a popup window was opened and closed while reading its URL
                                            writer.WriteLine(command + '|' + commandParameter + '|' + -101 + '|' + invalidOpEx.Message);
                                        }
                                        catch (Exception ex)
                                        {
                                            //-800: Internal error (exception)
                                            writer.WriteLine(command + '|' + commandParameter + '|' + -800 + '|' + ex.Message);
                                        }
                                    }
                                }
                                else if (command.Equals("searchImage", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    SearchImage(command, commandParameter, writer);
                                }
                                else if (command.Equals("extractImage", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    ExtractImage(command, commandParameter, writer);
                                }
                                else if (command.Equals("getExtractImageData", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    GetExtractImageData(command, commandParameter, writer);

                                }
                            }
                        }
                    }

                }
            }
            catch (ObjectDisposedException ode)
            {
                // ObjectDisposedException is logged separately, then the session ends the same way
                // as with any other exception.
                ServiceLocator.LoggingService.Error(ode);
            }
            catch (Exception ex)
            {
                ServiceLocator.LoggingService.Error(ex);
            }
            finally
            {
                // Decrements only if this thread counted a client. Then this pipe's entry is
                // removed from the shared temp list, whatever ended the session.
                if (connected) lock (_connectedBridgeCountLock) ConnectedBridgeCount--;
                RemovePipeReference(listenerPipeName);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Cached recording window. It is read and written only on the UI thread, by GetWindow,
        /// CloseWindow and Dispose.
        /// </summary>
        public SingleInstanceRecordWindow RunningWindow { get; private set; }

        /// <summary>
        /// Shared by all pipe threads: setVariable writes it, and Play reads it, with no lock
        /// around either.
        /// </summary>
        public Dictionary<string, string> Variables { get; private set; }

        /// <summary>
        /// Setting the count also updates the window's connection flag and the global flag, so both
        /// are true while at least one client is connected.
        /// </summary>
        public int ConnectedBridgeCount
        {
            get { return _connectedBridgeCount; }
            private set
            {
                // The field changes before the UI update, so the count is correct even when the
                // dispatcher call fails.
                _connectedBridgeCount = value;
                try
                {
                    // GetWindow can create and show a window here if none exists yet.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var window = GetWindow();
                        if (window != null)
                        {
                            var vm = window.DataContext as SingleInstanceRecordViewModel;
                            if (vm != null)
                            {
                                // Example: going from 1 to 0 clients turns the flag off, and any
                                // count above zero keeps it on.
                                vm.ComBridgeConnected = _connectedBridgeCount > 0;
                                Globals.gComBridgeConnected = vm.ComBridgeConnected;
                            }
                        }
                    });
                }
                catch (Exception)
                {
                    //prevent UI not ready errors
                }
            }
        }


        /// <summary>
        /// Gets a boolean that indicates whether this instance has been disposed or not.
        /// </summary>
        public bool IsDisposed { get; private set; }
        #endregion

        #region Methods Public
        /// <summary>
        /// Disposes this instance and ensures that the <see cref="M:Dispose"/> method
        /// is called.
        /// </summary>
        public void Dispose()
        {
            // Suppresses the finalizer, since the window has already been closed here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this instance and ensures that we don not call the <see cref="M:Dispose"/>
        /// method again.
        /// </summary>
        /// <param name="disposing">True when called from the Dispose method of this instance;
        /// false when disposed through destructor / finalizer.</param>
        private void Dispose(bool disposing)
        {
            // Only an explicit Dispose closes the window, and only once. Listener threads and the
            // pipe list file are not touched.
            if (disposing && !IsDisposed)
            {
                if (RunningWindow != null)
                {
                    RunningWindow.Close();
                    RunningWindow = null;
                }
            }
            // Set on both paths, so a later Dispose call does nothing.
            IsDisposed = true;
        }
        #endregion
    }
}
