/*
 * A dialog view model that checks whether a chosen image is found on the current screen at a
 * chosen confidence level, and can write that image path and level back to an ImageCommand being
 * edited. Setting EditedCommand loads its path and level and picks the mode. StartCheck captures
 * the full screen to a temporary PNG, runs ImageDetection against it, scales the hits to
 * device-independent units, drops near-duplicates and fills CheckResults. IsChecking and ImagePath
 * drive whether both relay commands can execute, so their setters raise CanExecuteChanged.
 * ApplyEditedCommandChanges writes back and closes, while CloseLocal only closes.
 */
using Cef.Desktop.Service;
using Cef.Replay.Model;
using CefImaging;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Cef.Desktop.ViewModel
{
    public class ConfidenceLevelControlViewModel : ClosableViewModel
    {
        private string _imagePath;

        /// <summary>
        /// Default threshold; the EditedCommand setter also restores 0.5 when the edited command is
        /// cleared.
        /// </summary>
        private float _confidenceLevel = 0.5f;

        private bool _isChecking;

        private bool _isCheckingPerformed;

        /// <summary>
        /// Null means a standalone check with nothing to write back; see ApplyEditedCommandChanges.
        /// </summary>
        private ImageCommand _editedCommand;

        private bool _hasEditedCommand;

        /// <summary>
        /// True for an edited command whose Type is not "WpfImage" (case-insensitive); StartCheck
        /// then reads green-marked regions out of the image instead of using the whole image as the
        /// template.
        /// </summary>
        private bool _useExtractImageMode;

        private bool _isVisible;

        private bool _isParametersVisible = true;

        public ConfidenceLevelControlViewModel()
        {
            CheckResults = new ObservableCollection<ConfidenceLevelItem>();
            OpenSelectImageDialogCommand = new RelayCommand(OpenSelectImageDialog, CanOpenSelectImageDialog);
            StartCheckCommand = new RelayCommand(StartCheck, CanStartCheck);
            CloseLocalCommand = new RelayCommand(CloseLocal);
            ApplyEditedCommandChangesCommand = new RelayCommand(ApplyEditedCommandChanges);
            // StartCheck clears this around each screen capture and sets it back afterwards.
            IsVisible = true;
        }

        public bool IsParametersVisible
        {
            get
            {
                return _isParametersVisible;
            }
            set
            {
                Set(ref _isParametersVisible, value);
            }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            // Both commands are re-queried because CanStartCheck needs a non-blank path; this
            // happens even when the value is unchanged.
            set
            {
                Set(ref _imagePath, value);

                OpenSelectImageDialogCommand.RaiseCanExecuteChanged();
                StartCheckCommand.RaiseCanExecuteChanged();
            }
        }

        public float ConfidenceLevel
        {
            get
            {
                return _confidenceLevel;
            }
            set
            {
                Set(ref _confidenceLevel, value);
            }
        }

        public bool IsChecking
        {
            get
            {
                return _isChecking;
            }
            // Both commands are disabled while a check runs.
            private set
            {
                Set(ref _isChecking, value);

                OpenSelectImageDialogCommand.RaiseCanExecuteChanged();
                StartCheckCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsCheckingPerformed
        {
            get
            {
                return _isCheckingPerformed;
            }
            private set
            {
                Set(ref _isCheckingPerformed, value);
            }
        }

        public ObservableCollection<ConfidenceLevelItem> CheckResults { get; private set; }

        public ImageCommand EditedCommand
        {
            get
            {
                return _editedCommand;
            }
            set
            {
                // Reference check: assigning the same instance again does not reload its path and
                // level.
                if (_editedCommand == value)
                {
                    return;
                }

                _editedCommand = value;
                if (_editedCommand != null)
                {
                    ImagePath = _editedCommand.Image;
                    ConfidenceLevel = _editedCommand.ConfidenceLevel;
                }
                else
                {
                    // Clearing the command resets path, level and results, but IsCheckingPerformed
                    // keeps its last value.
                    ImagePath = string.Empty;
                    ConfidenceLevel = 0.5f;
                    CheckResults.Clear();
                }
                HasEditedCommand = value != null;
                UseExtractImageMode = value != null && !value.Type.Equals("WpfImage", StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public bool HasEditedCommand
        {
            get
            {
                return _hasEditedCommand;
            }
            private set
            {
                Set(ref _hasEditedCommand, value);
            }
        }

        public bool UseExtractImageMode
        {
            get
            {
                return _useExtractImageMode;
            }
            private set
            {
                Set(ref _useExtractImageMode, value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                Set(ref _isVisible, value);
            }
        }

        public bool CanOpenSelectImageDialog()
        {
            return IsChecking == false;
        }

        public void OpenSelectImageDialog()
        {
            if (IsChecking)
            {
                return;
            }

            var directory = DesktopServiceLocator.ApplicationConfigurationService.GetImageDirectory(true);
            // The dialog result replaces the path; on cancel it is blank.
            ImagePath = DesktopServiceLocator.WindowService.ShowOpenImageDialog(directory);

            // Only while editing is a cancelled dialog undone. Without an edited command, a cancel
            // leaves ImagePath blank, which disables StartCheck.
            if(EditedCommand != null && string.IsNullOrWhiteSpace(ImagePath))
            {//点击取消之后，保留上一次的图片地址
                ImagePath = EditedCommand.Image;
            }

            // Old results belong to the previous image, so they are dropped even when the dialog
            // was cancelled.
            CheckResults.Clear();
            IsCheckingPerformed = false;
        }

        public RelayCommand OpenSelectImageDialogCommand { get; private set; }

        public bool CanStartCheck()
        {
            return IsChecking == false && string.IsNullOrWhiteSpace(ImagePath) == false;
        }

        public void StartCheck()
        {
            if (CanStartCheck() == false)
            {
                return;
            }

            // Clearing the flags and results first means a failed run shows an empty result list.
            IsCheckingPerformed = false;
            IsChecking = true;
            CheckResults.Clear();

            string screenshotFile = string.Empty;
            var images = new string[0];
            // WPF's non-public static SystemParameters.DpiX is read by reflection. For example, at
            // 144 dpi the ratio is 96/144 ≈ 0.667, so a hit at pixel X=300 is stored as 200; at 96
            // dpi the ratio is 1.
            var dpiX = (int)typeof(SystemParameters).GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .GetValue(null, null);
            var devicePixelRatio = 96.0F / dpiX;
            try
            {
                if (UseExtractImageMode == false)
                {  
                    // The name has a timestamp with one-second resolution; the file is deleted in
                    // the finally block.
                    screenshotFile = DesktopScreenShot.BuildScreenshotName(string.Format("detection_{0:yyyyMMdd}_{0:HHmmss}.png", DateTime.Now));
                    IsVisible = false;
                    DesktopScreenShot.SaveFullScreenShotToPng(screenshotFile);
                    IsVisible = true;

                    // Matches below ConfidenceLevel are filtered by FindMatches. Sorting makes the
                    // strongest hit at a spot win the duplicate check below.
                    var matches = ImageDetection.FindMatches(screenshotFile, ImagePath, ConfidenceLevel).OrderByDescending(m => m.Similarity).ToList();
                    foreach (var match in matches)
                    {
                        // A match within 5 units of an existing (scaled) result is skipped. Because
                        // matches are sorted by descending similarity, the best one at each spot
                        // is kept.
                        if (CheckResults.FirstOrDefault(cr => Math.Abs(Math.Round(cr.X - match.X * devicePixelRatio)) <= 5 && Math.Abs(Math.Round(cr.Y - match.Y * devicePixelRatio)) <= 5) == null) 
                        {
                            CheckResults.Add(new ConfidenceLevelItem 
                            {
                                X = match.X * devicePixelRatio,
                                Y = match.Y * devicePixelRatio,
                                Width = match.Width * devicePixelRatio,
                                Height = match.Height * devicePixelRatio,
                                Similarity = match.Similarity,
                                Type = ConfidenceLevelItemType.Match
                            });
                        }
                    } 
                }
                else
                {
                    // Pure green (R0, G255, B0) rectangles are searched for in the selected image.
                    // If none are found, no capture is taken and the results stay empty, yet
                    // IsCheckingPerformed still ends up true.
                    var extractRects = ImageDetection.FindRectangles(ImagePath, new ImageDetectionColor { Red = 0, Green = 255, Blue = 0 }).ToArray();
                    if(extractRects.Any())
                    {
                        screenshotFile = DesktopScreenShot.BuildScreenshotName(string.Format("extraction_{0:yyyyMMdd}_{0:HHmmss}.png", DateTime.Now));
                        IsVisible = false;
                        DesktopScreenShot.SaveFullScreenShotToPng(screenshotFile);
                        IsVisible = true;

                        // ExtractImages returns file paths, one per rectangle. They are deleted in
                        // the loop, or by the finally block if the loop throws.
                        images = ImageDetection.ExtractImages(ImagePath, extractRects).ToArray();
                        foreach(var image in images)
                        {
                            // Here FindMatches gets one more argument, 0.5F, besides the
                            // confidence level.
                            var matches = ImageDetection.FindMatches(screenshotFile, image, ConfidenceLevel, 0.5F)
                                .OrderByDescending(m => m.Similarity).ToArray();
                            for(int i = 0; i < matches.Length; i++)
                            {
                                var match = matches[i];
                                // The duplicate check runs against all results so far. A hit from
                                // a later extracted image within 5 units of an earlier result is
                                // dropped.
                                if(CheckResults.FirstOrDefault(cr => Math.Abs(Math.Round(cr.X - match.X * devicePixelRatio)) <= 5 && Math.Abs(Math.Round(cr.Y - match.Y * devicePixelRatio)) <= 5) == null)
                                {
                                    // Hits at or above ConfidenceLevel are marked Match, and any
                                    // lower ones Extract.
                                    CheckResults.Add(new ConfidenceLevelItem 
                                    {
                                        X = match.X * devicePixelRatio,
                                        Y = match.Y * devicePixelRatio,
                                        Width = match.Width * devicePixelRatio,
                                        Height = match.Height * devicePixelRatio,
                                        Similarity = match.Similarity,
                                        Type = match.Similarity >= ConfidenceLevel ? ConfidenceLevelItemType.Match : ConfidenceLevelItemType.Extract
                                    });
                                }
                            }
                            // Each extracted image is deleted only after its matches are read. If
                            // an exception is thrown, the finally below deletes the remaining
                            // extracted files.
                            File.Delete(image);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the flags after the finally block
                // are still reset.
                DesktopServiceLocator.LoggingService.Error(ex);
            } 
            finally
            {
                // A failed capture must not leave the view hidden.
                IsVisible = true;
                // screenshotFile is still empty when extraction mode found no rectangles.
                if (string.IsNullOrWhiteSpace(screenshotFile) == false && File.Exists(screenshotFile))
                {
                    File.Delete(screenshotFile);
                }
                // Paths already deleted in the loop are skipped by the File.Exists filter.
                foreach (var image in images.Where(File.Exists)) File.Delete(image);
            }

            // Reached after both success and logged failure, so the commands are re-enabled.
            IsChecking = false;
            IsCheckingPerformed = true;
        }

        public RelayCommand StartCheckCommand { get; private set; }

        public void ApplyEditedCommandChanges()
        {
            // Nothing is written back without an edited command or with a blank path, but the
            // dialog closes in every case.
            if(EditedCommand != null && string.IsNullOrWhiteSpace(ImagePath) == false)
            {
                EditedCommand.Image = ImagePath;
                EditedCommand.ConfidenceLevel = ConfidenceLevel;
            }
            Close();
        }

        public RelayCommand ApplyEditedCommandChangesCommand { get; private set; }

        public void CloseLocal()
        {
            // Closes without copying anything to EditedCommand.
            Close();
        }

        public RelayCommand CloseLocalCommand { get; private set; }


    }
}
