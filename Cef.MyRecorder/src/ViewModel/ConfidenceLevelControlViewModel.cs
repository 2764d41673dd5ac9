/*
 * Lets the user pick a template image and a confidence level, then checks how the template matches
 * a screenshot of the attached browser and lists the matches. StartCheck either matches the whole
 * image, or in extract mode cuts the green rectangles out of the image and matches each piece.
 * Results are scaled by the global zoom and near-duplicates are dropped. The temporary screenshot
 * and extracted files are deleted when the check ends, whether it succeeded or not. While an
 * ImageCommand is being edited, its image and level are loaded here, and ApplyEditedCommandChanges
 * writes them back before closing.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CefImaging;
using CefSharp.Wpf;
using Cef.MyRecorder.Service;
using Cef.Replay.Engine.Wpf;
using Cef.Replay.Model;
using GalaSoft.MvvmLight.Command;

namespace Cef.MyRecorder.ViewModel {
    public class ConfidenceLevelControlViewModel : ClosableViewModel {
        private ChromiumWebBrowser _browser;
        private string _imagePath;
        /// <summary>
        /// Default level, also restored when EditedCommand is set to null.
        /// </summary>
        private float _confidenceLevel = 0.5f;
        private bool _isChecking;
        private bool _isCheckingPerformed;
        private bool _isParametersVisible = true;
        private ImageCommand _editedCommand;
        private bool _hasEditedCommand;
        private bool _useExtractImageMode;

        /// <summary>
        /// The Browser, ImagePath and IsChecking setters call RaiseCanExecuteChanged on these
        /// commands, so the commands must exist before any of those properties is assigned.
        /// </summary>
        public ConfidenceLevelControlViewModel() {
            this.CheckResults = new ObservableCollection<ConfidenceLevelItem>();

            this.OpenSelectImageDialogCommand = new RelayCommand(OpenSelectImageDialog, this.CanOpenSelectImageDialog);
            this.StartCheckCommand = new RelayCommand(this.StartCheck, this.CanStartCheck);
            this.ApplyEditedCommandChangesCommand = new RelayCommand(this.ApplyEditedCommandChanges);
        }

        public bool CanOpenSelectImageDialog() {
            return this.IsChecking == false;
        }

        /// <summary>
        /// The guard repeats CanOpenSelectImageDialog for calls that bypass the command. If the
        /// dialog gives back an empty or whitespace path while an ImageCommand is being edited, the
        /// command's own image is kept. Without an edited command, ImagePath stays blank and
        /// StartCheck stays disabled. In every case the old results are cleared, because they
        /// belong to the previous image.
        /// </summary>
        public void OpenSelectImageDialog() {
            if (this.IsChecking) return;
            var initialDir = ServiceLocator.ApplicationConfigurationService.GetImageDirectory(true, false);
            this.ImagePath = ServiceLocator.WindowService.ShowOpenImageDialog(initialDir);

            if (this.EditedCommand != null && string.IsNullOrWhiteSpace(this.ImagePath)) {
                this.ImagePath = this.EditedCommand.Image;
            }

            this.CheckResults.Clear();
            this.IsCheckingPerformed = false;
        }

        /// <summary>
        /// A check needs an idle state, an attached browser and a non-blank image path. IsChecking,
        /// Browser and ImagePath each raise CanExecuteChanged, so the command follows these
        /// conditions.
        /// </summary>
        public bool CanStartCheck() {
            return this.IsChecking == false && this._browser != null && string.IsNullOrWhiteSpace(this.ImagePath) == false;
        }

        /// <summary>
        /// This runs as async void from the command, so every exception is caught and logged here
        /// rather than escaping. IsChecking stays true for the whole run, which disables both
        /// commands. IsCheckingPerformed becomes true only after the run, including after a logged
        /// failure; in that case CheckResults holds whatever was found before the error.
        /// </summary>
        public async void StartCheck() {
            if (!this.CanStartCheck()) return;
            this.IsCheckingPerformed = false;
            this.IsChecking = true;
            this.CheckResults.Clear();

            // Both start empty so the finally block works even when no screenshot or extraction
            // happened: an empty path or an empty array deletes nothing.
            var screenshotPath = string.Empty;
            var extractedImagePaths = new string[0];

            try {
                // Matches the whole selected image against a screenshot named by the current date
                // and time to the second. Example of the duplicate test with zoom 1.25: a kept
                // result at X 125 (match X 100) and a later match at X 103 give Round(125 -
                // 128.75) = -4, which is within 5. If Y is also within 5, the later match is
                // dropped.
                if (this.UseExtractImageMode == false) {
                    // take screenshot
                    screenshotPath = await this._browser.TakeScreenshotAsync(string.Format("detection_{0:yyyyMMdd}_{0:HHmmss}.png", DateTime.Now), fullscreen: false);
                    // find matches
                    var matches = ImageDetection.FindMatches(screenshotPath, this._imagePath, this.ConfidenceLevel).OrderByDescending(m => m.Similarity).ToList();
                    // left in result list the best results only
                    foreach (var match in matches) {
                        // Matches arrive best-first, so a match within about 5 px of one already
                        // kept is a weaker duplicate and is dropped. Kept results are zoomed, so
                        // the match is zoomed the same way before the distance is taken.
                        var nearest = this.CheckResults.FirstOrDefault(cr => Math.Abs(Math.Round(cr.X - match.X * Globals.gZOOM)) <= 5 && Math.Abs(Math.Round(cr.Y - match.Y * Globals.gZOOM)) <= 5);


                        // apply zoom level
                        float zoom = Globals.gZOOM;

                        // Match coordinates are in screenshot pixels. Scaling by the global zoom,
                        // for example 100 * 1.25 = 125, puts them into view coordinates.

                        if (nearest != null) { /* ignore */ }
                        else this.CheckResults.Add(new ConfidenceLevelItem { 
                            X = match.X * zoom, 
                            Y = match.Y * zoom, 
                            Width = match.Width * zoom, 
                            Height = match.Height * zoom, 
                            Similarity = match.Similarity, 
                            Type = ConfidenceLevelItemType.Match 
                        });
                    }
                } else {
                    // Extract mode looks in the selected image for rectangles of the color with
                    // Green set to 255. If none are found, no screenshot is taken and the check
                    // ends with no results.
                    var greenRects = ImageDetection.FindRectangles(this.ImagePath, new ImageDetectionColor {Green = 255}, 5).ToArray();
                    if (greenRects.Any()) {
                        // take screenshot
                        screenshotPath = await this._browser.TakeScreenshotAsync(string.Format("extraction_{0:yyyyMMdd}_{0:HHmmss}.png", DateTime.Now), fullscreen: false);
                        // Each rectangle becomes its own image file, and every one of them is
                        // matched against the same screenshot.
                        extractedImagePaths = ImageDetection.ExtractImages(this.ImagePath, greenRects).ToArray();
                        foreach (var extractedImagePath in extractedImagePaths) {
                            // find matches
                            var matches = ImageDetection.FindMatches(screenshotPath, extractedImagePath, this.ConfidenceLevel).OrderByDescending(m => m.Similarity).ToList();
                            // left in result list the best results only
                            foreach (var match in matches) {
                                // CheckResults is shared by all extracted pieces, so a match from
                                // a later piece that lies within 5 px of one kept from an earlier
                                // piece is dropped, even if its similarity is higher.
                                var nearest = this.CheckResults.FirstOrDefault(cr => Math.Abs(Math.Round(cr.X - match.X * Globals.gZOOM)) <= 5 && Math.Abs(Math.Round(cr.Y - match.Y * Globals.gZOOM)) <= 5);
                                // apply zoom level

                                float zoom = Globals.gZOOM;

                                if (nearest != null) { /* ignore */ }
                                else this.CheckResults.Add(new ConfidenceLevelItem { 
                                    X = match.X * zoom, 
                                    Y = match.Y * zoom, 
                                    Width = match.Width * zoom, 
                                    Height = match.Height * zoom, 
                                    Similarity = match.Similarity, 
                                    Type = ConfidenceLevelItemType.Match
                                });
                            }
                            // This delete is skipped if FindMatches throws; the finally below
                            // then removes the remaining extracted files.
                            File.Delete(extractedImagePath);
                        }
                    }
                }
            } catch (Exception ex) {
                // Errors from the screenshot, the detection or a file deletion end the check here;
                // they are logged and not passed to the caller.
                ServiceLocator.LoggingService.Error(ex);
            } finally {
                // The screenshot is only a working file and is removed after every run.
                if (string.IsNullOrWhiteSpace(screenshotPath) == false && File.Exists(screenshotPath)) {
                    File.Delete(screenshotPath);
                }
                // Catches extracted files left behind when a loop pass was cut short; files
                // already deleted in the loop are skipped by the Exists filter.
                foreach (var extractedImagePath in extractedImagePaths.Where(File.Exists)) File.Delete(extractedImagePath);
            }
            // These run after the finally, so the commands are enabled again only once cleanup is
            // done.
            this.IsChecking = false;
            this.IsCheckingPerformed = true;
        }

        /// <summary>
        /// Path and level are copied into the edited command only when there is a command and a
        /// non-blank path; otherwise nothing changes. The view closes in every case.
        /// </summary>
        public void ApplyEditedCommandChanges() {
            if (this.EditedCommand != null && string.IsNullOrWhiteSpace(this.ImagePath) == false) {
                this.EditedCommand.Image = this.ImagePath;
                this.EditedCommand.ConfidenceLevel = this.ConfidenceLevel;
            }
            this.Close();
        }

        /// <summary>
        /// Gets or sets the Browser instance
        /// </summary>
        public ChromiumWebBrowser Browser {
            get {
                return this._browser;
            }

            // A new or removed browser can enable or disable StartCheck, so both commands
            // re-evaluate.
            set {
                base.Set(ref this._browser, value, "Browser");
                this.OpenSelectImageDialogCommand.RaiseCanExecuteChanged();
                this.StartCheckCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the IsParametersVisible value
        /// </summary>
        public bool IsParametersVisible {
            get {
                return this._isParametersVisible;
            }

            set {
                base.Set(ref this._isParametersVisible, value, "IsParametersVisible");
            }
        }

        /// <summary>
        /// Gets or sets the ImagePath value
        /// </summary>
        public string ImagePath {
            get {
                return this._imagePath;
            }
            set {
                base.Set(ref this._imagePath, value, "ImagePath");

                this.OpenSelectImageDialogCommand.RaiseCanExecuteChanged();
                this.StartCheckCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the ConfidenceLevel value
        /// </summary>
        public float ConfidenceLevel {
            get {
                return _confidenceLevel;
            }
            set {
                base.Set(ref _confidenceLevel, value, "ConfidenceLevel");
            }
        }

        /// <summary>
        /// Gets whether a check is running.
        /// </summary>
        public bool IsChecking {
            get {
                return this._isChecking;
            }
            // Private so that only StartCheck toggles it; each change re-evaluates both commands.
            private set {
                base.Set(ref this._isChecking, value, "IsChecking");
                this.OpenSelectImageDialogCommand.RaiseCanExecuteChanged();
                this.StartCheckCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or Sets if the check is done
        /// </summary>
        public bool IsCheckingPerformed {
            get {
                return this._isCheckingPerformed;
            }
            private set {
                base.Set(ref this._isCheckingPerformed, value, "IsCheckingPerformed");
            }
        }

        /// <summary>
        /// Items are in view coordinates, already multiplied by the zoom. They appear in the order
        /// found, best similarity first within each template image.
        /// </summary>
        public ObservableCollection<ConfidenceLevelItem> CheckResults {
            get;
            private set;
        }

        public ImageCommand EditedCommand {
            get { return this._editedCommand; }
            // Loads the command's image and level, or resets to the defaults (empty path, 0.5)
            // when null. Extract mode is used only for commands whose Type is not "WpfImage", as a
            // macro loaded from file holds plain ImageCommands.
            set {
                // Assigning the same command again is ignored, so a path and level the user has
                // changed are not reloaded over.
                if (this._editedCommand == value) return;
                this._editedCommand = value;

                if (this._editedCommand != null) {
                    this.ImagePath = this._editedCommand.Image;
                    this.ConfidenceLevel = this._editedCommand.ConfidenceLevel;
                } else {
                    this.ImagePath = string.Empty;
                    this.ConfidenceLevel = 0.5f;
                }

                this.HasEditedCommand = value != null;
                // With no command, the whole-image mode is used.
                this.UseExtractImageMode = value != null && !value.Type.Equals("WpfImage", StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public bool HasEditedCommand {
            get { return this._hasEditedCommand; }
            private set {
                base.Set(ref this._hasEditedCommand, value, "HasEditedCommand");
            }
        }

        public bool UseExtractImageMode {
            get { return this._useExtractImageMode; }
            private set {
                base.Set(ref this._useExtractImageMode, value, "UseExtractImageMode");
            }
        }

        public RelayCommand OpenSelectImageDialogCommand { get; private set; }
        public RelayCommand StartCheckCommand { get; private set; }

        public RelayCommand ApplyEditedCommandChangesCommand { get; private set; }
    }
}
