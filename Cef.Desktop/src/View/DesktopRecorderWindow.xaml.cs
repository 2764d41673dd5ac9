/*
 * Runs the desktop recording session. The constructor links the view models of the two child
 * controls, so that the window closes when recording stops or when the confidence control asks to
 * close. On load, the recording control receives the main application window and this window. This
 * window is also stored in DesktopScreenShot.DesktopWindow until closing resets it to null.
 */
using Cef.Desktop.ViewModel;
using System;
using System.Windows;

namespace Cef.Desktop.View
{
    public partial class DesktopRecorderWindow : Window
    {
        public DesktopRecorderWindow()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(DesktopRecorderWindow_Loaded);
            this.Closed += new EventHandler(DesktopRecorderWindow_Closed);

            // These casts throw InvalidCastException if the XAML gives either control a
            // DataContext of another type.
            var recording = (ImageRecordingControlViewModel)this.desktopImageRecCtl.DataContext;
            var confidence = (ConfidenceLevelControlViewModel)this.confidenceLvlCtl.DataContext;
            // The reference image just captured is the one the check looks for on the screen.
            recording.CommandAdded += (s, a) => confidence.ImagePath = a.Image;
            recording.RecordingStopped += (s, a) => this.Close();
            confidence.CloseRequested += (s, a) => this.Close();
        }

        void DesktopRecorderWindow_Closed(object sender, EventArgs e)
        {
            DesktopScreenShot.DesktopWindow = null;
        }

        private void DesktopRecorderWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.desktopImageRecCtl.CommandWindow = Application.Current.MainWindow;
            this.desktopImageRecCtl.Desktop = this;

            DesktopScreenShot.DesktopWindow = this;
        }
    }
}
