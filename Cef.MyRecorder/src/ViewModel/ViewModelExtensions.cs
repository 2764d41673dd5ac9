/*
 * Turns recorded macros into view models. ToViewModel maps each command model to its matching
 * view-model class, and the InitializeFromRecord overloads fill a record view model from a Record,
 * rooting relative image file names under the configured image directory before appending each
 * command. FromCompressedFile unpacks a .see archive, copying its JSON into the save directory and
 * its images into a per-macro folder under the image directory, then loads the record through
 * FromFile. The single-instance InitializeFromRecord later looks for images in that same per-macro
 * folder.
 */
namespace Cef.MyRecorder.ViewModel
{
    using System.IO;
    using System.Linq;
    using Replay.Model;
    using Replay.Model.Extensions;
    using Service;
    using System;
    using System.Drawing;
    using System.Windows;
    using Cef.MyRecorder.ViewModel.RecordCommands;

    public static class ViewModelExtensions
    {
        #region Commands

        /// <summary>
        /// Checks run in order and the first match wins, because 'is' also matches subclasses.
        /// Mouse commands in Wheel mode get the wheel view model, and any unmatched command falls
        /// back to the generic RecordCommandViewModel.
        /// </summary>
        public static RecordCommandViewModel ToViewModel(this IRecordCommand command)
        {
            if (command is NavigateCommand)
            {
                return new NavigateCommandViewModel(command as NavigateCommand);
            }
            if (command is ParameterCommand)
            {
                return new ParameterCommandViewModel(command as ParameterCommand);
            }
            if (command is WindowSizeCommand)
            {
                return new WindowSizeCommandViewModel(command as WindowSizeCommand);
            }
            if (command is SelectboxCommand)
            {
                return new SelectboxCommandViewModel(command as SelectboxCommand);
            }
            if (command is MouseCommand)
            {
                if ((command as MouseCommand).Mode == MouseCommandKind.Wheel)
                {
                    return new MouseWheelCommandViewModel(command as MouseCommand);
                }
                return new MouseCommandViewModel(command as MouseCommand);
            }
            if (command is TypeCharCommand)
            {
                return new TypeCharCommandViewModel(command as TypeCharCommand);
            }
            if (command is TypeTextCommand)
            {
                return new TypeTextCommandViewModel(command as TypeTextCommand);
            }
            if (command is JavascriptCommand)
            {
                return new JavascriptCommandViewModel(command as JavascriptCommand);
            }
            if (command is ScreenshotCommand)
            {
                return new ScreenshotCommandViewModel(command as ScreenshotCommand);
            }
            if (command is DownloadCommand)
            {
                return new DownloadCommandViewModel(command as DownloadCommand);
            }
            if (command is SelectFileToUploadCommand)
            {
                return new SelectFileToUploadCommandViewModel(command as SelectFileToUploadCommand);
            }
            if (command is CopyTextCommand)
            {
                return new CopyTextCommandViewModel(command as CopyTextCommand);
            }
            if (command is PasteTextCommand)
            {
                return new PasteTextCommandViewModel(command as PasteTextCommand);
            }
            if (command is ImageCommand)
            {
                return new ImageCommandViewModel(command as ImageCommand);
            }
            if (command is LimitSearchAreaCommand)
            {
                return new LimitSearchAreaCommandViewModel(command as LimitSearchAreaCommand);
            }
            if (command is MouseMoveCommand)
            {
                return new MouseMoveCommandViewModel(command as MouseMoveCommand);
            }
            if (command is DragDropCommand)
            {
                return new DragDropCommandViewModel(command as DragDropCommand);
            }
            if (command is WaitCommand)
            {
                return new WaitCommandViewModel(command as WaitCommand);
            }
            if (command is TabCommand)
            {
                return new TabCommandViewModel(command as TabCommand);
            }
            return new RecordCommandViewModel(command);
        }

        #endregion

        #region Records

        /// <summary>
        /// Reads the JSON into a new Record and hands it to the multi-instance
        /// InitializeFromRecord; unlike FromFile, it leaves Name unset.
        /// </summary>
        public static void InitializeFromFile(this MultiInstanceRecordViewModel viewModel, string file)
        {
            var record = new Record();

            record.FromJsonFile(file);

            viewModel.InitializeFromRecord(record);
        }

        public static void InitializeFromRecord(this MultiInstanceRecordViewModel viewModel, Record record)
        {
            // A null record or view model makes this a silent no-op.
            if (record == null || viewModel == null)
                return;

            viewModel.Filepath = record.Filepath;
            viewModel.CreationDate = record.CreationDate;
            // A single MouseCommand anywhere marks the whole record as mouse mode, and otherwise
            // it is image mode; the mode decides which Append method receives each command.
            viewModel.RecordingMode = record.Commands.Any(r => r is MouseCommand) ? RecordRecordingMode.Mouse : RecordRecordingMode.Image;
            viewModel.ReplayableRecord = record;

            if (record.Commands.Any())
            {
                // The address is taken only from a NavigateCommand in first position.
                var navCommand = record.Commands.First() as NavigateCommand;
                if (navCommand != null)
                    viewModel.Address = navCommand.Url;


                // 2015-10-29: Get image directory and create sub-folder
                var imageDir = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true);

                // Iterates over a copy of the list. Relative image names are rewritten in place on
                // the record's own commands, so 'a.png' becomes imageDir\a.png, where imageDir
                // already includes this run's GUID subfolder. Rooted or blank names are left as
                // they are.
                foreach (var command in record.Commands.ToList())
                {
                    // 2015-10-29: concatenate image directory with image name
                    if (command is ImageCommand)
                    {
                        var imgCommand = command as ImageCommand;

                        if (!string.IsNullOrWhiteSpace(imgCommand.Image) && !Path.IsPathRooted(imgCommand.Image))
                        {
                            imgCommand.Image = Path.Combine(imageDir, imgCommand.Image);
                        }
                    }

                    var vCommand = command.ToViewModel();

                    if (viewModel.RecordingMode == RecordRecordingMode.Mouse)
                        viewModel.AppendMouseRecordingCommands(vCommand);
                    else
                        viewModel.AppendImageRecordingCommands(vCommand);
                }
            }
        }

        public static void InitializeFromRecord(this SingleInstanceRecordViewModel viewModel, Record record, bool autostart = false)
        {
            if (record == null || viewModel == null)
                return;

            // InactiveCommand works as "do not click"
            record.Commands.RemoveAll(item => item is InactiveCommand);

            viewModel.Filepath = record.Filepath;
            viewModel.CreationDate = record.CreationDate;
            viewModel.RecordingMode = record.Commands.Any(r => r is MouseCommand) ? RecordRecordingMode.Mouse : RecordRecordingMode.Image;
            viewModel.ReplayableRecord = record;
            viewModel._autostart = autostart;
            // Clearing first lets the same view model be re-initialized without stacking old
            // commands on top of new ones.
            viewModel.RecordedCommands.Clear();

            if (record.Commands.Any())
            {
                var navCommand = record.Commands[0] as NavigateCommand;
                // The address is updated only when the replay position is at the start, so a view
                // model in mid-replay keeps its current address.
                if (viewModel.CurrentCommandIndex == 0)
                {
                    if (navCommand != null)
                        viewModel.Address = navCommand.Url;
                }

                // 2015-10-29: Get image directory and create sub-folder
                var imageDir = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true);
                // and append macro name to it
                var imageDirWithMacroName = Path.Combine(imageDir, record.Name);

                // Unlike the multi-instance version, relative names are rooted under
                // imageDir\record.Name, the folder where FromCompressedFile copies a macro's
                // images. A DragDropCommand's two images are each rooted independently.
                foreach (var command in record.Commands.ToList())
                {
                    // 2015-10-29: concatenate image directory with image name
                    if (command is ImageCommand)
                    {
                        var imgCommand = command as ImageCommand;

                        if (!string.IsNullOrWhiteSpace(imgCommand.Image) && !Path.IsPathRooted(imgCommand.Image))
                        {
                            imgCommand.Image = Path.Combine(imageDirWithMacroName, imgCommand.Image);
                        }
                    }

                    // ADDED 20170403 - fix the path for the command objects also
                    else if (command is LimitSearchAreaCommand)
                    {
                        var imgCommand = command as LimitSearchAreaCommand;

                        if (!string.IsNullOrWhiteSpace(imgCommand.Image) && !Path.IsPathRooted(imgCommand.Image))
                        {
                            imgCommand.Image = Path.Combine(imageDirWithMacroName, imgCommand.Image);
                        }
                    }
                    
                    else if (command is MouseMoveCommand)
                    {
                        var imgCommand = command as MouseMoveCommand;

                        if (!string.IsNullOrWhiteSpace(imgCommand.Image) && !Path.IsPathRooted(imgCommand.Image))
                        {
                            imgCommand.Image = Path.Combine(imageDirWithMacroName, imgCommand.Image);
                        }
                    }

                    // for the new drag-n-drop command
                    else if (command is DragDropCommand)
                    {
                        var imgCommand = command as DragDropCommand;

                        if (!string.IsNullOrWhiteSpace(imgCommand.Image1) && !Path.IsPathRooted(imgCommand.Image1))
                        {
                            imgCommand.Image1 = Path.Combine(imageDirWithMacroName, imgCommand.Image1);
                        }
                        if (!string.IsNullOrWhiteSpace(imgCommand.Image2) && !Path.IsPathRooted(imgCommand.Image2))
                        {
                            imgCommand.Image2 = Path.Combine(imageDirWithMacroName, imgCommand.Image2);
                        }
                    }

                    // for the new "file PDF/Excel download command"
                    else if (command is DownloadCommand)
                    {
                        var downloadCommand = command as DownloadCommand;

                        // File becomes the last segment of the URL. For an absolute URL LocalPath
                        // drops the query, so one ending '/files/report.pdf?id=1' gives
                        // 'report.pdf'. A non-absolute value is split on '/', and a null Url gives
                        // an empty string.
                        downloadCommand.File = Uri.TryCreate(downloadCommand.Url, UriKind.Absolute, out Uri uri) ? Path.GetFileName(uri.LocalPath) : (downloadCommand.Url ?? string.Empty).Split('/').Last();
                    }

                    var vCommand = command.ToViewModel();

                    if (viewModel.RecordingMode == RecordRecordingMode.Mouse)
                        viewModel.AppendMouseRecordingCommands(vCommand);
                    else
                        viewModel.AppendImageRecordingCommands(vCommand);
                }

                // With autostart and no leading NavigateCommand, replay starts at once, with
                // Globals.hasNavigate cleared during the StartReplaying call and then set back to
                // true. Otherwise replay starts only when CurrentCommandIndex is not 0.
                if (navCommand == null && autostart == true)
                {
                    Globals.hasNavigate = false;
                    viewModel.StartReplaying();
                    Globals.hasNavigate = true;
                }
                else if (viewModel.CurrentCommandIndex != 0)
                {
                    viewModel.StartReplaying();
                }
            }
        }


        #endregion

        #region Files

        /// <summary>
        /// Name comes from the file name without its extension, so a path ending 'Login.json' gives
        /// 'Login'.
        /// </summary>
        public static Record FromFile(this string path)
        {
            var record = new Record();

            record.FromJsonFile(path);
            record.Name = Path.GetFileNameWithoutExtension(path);

            return record;
        }

        public static Record FromCompressedFile(this string path)
        {
            // A blank path returns null instead of a Record.
            if (string.IsNullOrWhiteSpace(path))
                return null;

            string macroname = Path.GetFileNameWithoutExtension(path);

            // Published to Globals before any extraction, so it is set even if a later step
            // throws.
            Globals.gCurrentMacro = macroname;

            var jsonPath = ServiceLocator.ApplicationConfigurationService.GetSaveDirectory(true);
            var imagePath = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true);

            var extension = Path.GetExtension(path);

            // Only the exact lower-case '.see' extension is unpacked; any other path is loaded
            // directly as JSON by FromFile below.
            if (extension == ".see")
            {
                // A new GUID per call keeps each open's extract folder and copied JSON name
                // distinct from earlier opens of the same macro.
                string newName = $"{macroname}_{Guid.NewGuid()}";  // new name (20200805)

                var extractPath = Path.Combine(Path.GetDirectoryName(path), newName);

                // eg "D001_54caa899-9200-468e-a4be-66b59497c0e2.see"

                // this prevents a restart if extracting to the same directory two times (and in same execution)
                if (Directory.Exists(extractPath)) Directory.Delete(extractPath, true);

                System.IO.Compression.ZipFile.ExtractToDirectory(path, extractPath);

                DirectoryInfo directory = new DirectoryInfo(extractPath);
                directory.Attributes |= FileAttributes.Hidden;

                // Every top-level JSON file is copied to the same target name, so with several
                // JSON files the last one copied is the one loaded; path is redirected to that
                // copy.
                foreach (string file in Directory.GetFiles(extractPath, "*.json", SearchOption.TopDirectoryOnly))
                {
                    string toFile = Path.Combine(jsonPath, $"{newName}.json");

                    if (File.Exists(toFile))
                        File.Delete(toFile);

                    File.Copy(file, toFile, true);
                    path = toFile;  // bugfix 20210310, now we can edit the json after opening the see file
                }

                // Hides whichever file path names at this point.
                if (File.Exists(path))
                {
                    FileInfo file = new FileInfo(path);
                    file.Attributes |= FileAttributes.Hidden;
                }

                // 2015-10-29: Copy image directory and create sub-folder
                var imagesDirWithMacroName = Path.Combine(imagePath, macroname);

                // imagePath already contains this run's GUID subfolder, so the per-macro image
                // folder is also specific to this process.
                if (!Directory.Exists(imagesDirWithMacroName))
                {
                    Directory.CreateDirectory(imagesDirWithMacroName);
                }

                // Only top-level files ending exactly in '.png' or '.jpg' (case-sensitive) are
                // copied, overwriting any same-named images.
                foreach (string file in Directory.GetFiles(extractPath, "*.*", SearchOption.TopDirectoryOnly).Where(f => f.EndsWith(".png") || f.EndsWith(".jpg")))
                {
                    var fileName = Path.GetFileName(file);
                    var toFile = Path.Combine(imagesDirWithMacroName, fileName);
                    File.Copy(file, toFile, true);
                }

                // Delete the extracted folder
                if (Directory.Exists(extractPath))
                {
                    Directory.Delete(extractPath, true);
                }
            }

            // Name is reset to the archive's base name because FromFile would otherwise take the
            // GUID-suffixed JSON name, and InitializeFromRecord relies on this name to find the
            // images.
            var record = path.FromFile();
            record.Name = macroname;

            return record;
        }

        #endregion

        #region RECT

        public static Rectangle ToRectangle(this Rect rect)
        {
            // The casts truncate toward zero, so an X of 10.7 becomes 10 and a Width of 99.9
            // becomes 99.
            return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        #endregion
    }
}
