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
    using Cef.Replay.Model;
    using CefSharp.Wpf;

    /// <summary>
    /// Plays a record's commands in the embedded browser.
    /// </summary>
    public class WpfReplayEngine : ConsoleReplayEngine
    {
        public WpfReplayEngine(IWpfWebBrowser browser, IRecord record) : base(record)
        {
            Browser = browser;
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

        /// <summary>
        /// Finds the command's image on the visible page and extracts the data of its framed
        /// areas into ExtractedData, GreenRectangle (Rect.Empty when not found) and PinkRectangles.
        /// </summary>
        public static void ExecuteImageExtractCommand(WpfImageExtractCommand command, ChromiumWebBrowser browser)
        {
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
