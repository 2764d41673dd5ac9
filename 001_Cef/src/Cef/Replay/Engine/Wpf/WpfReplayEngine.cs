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
