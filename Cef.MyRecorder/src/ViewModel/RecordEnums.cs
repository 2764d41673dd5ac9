namespace Cef.MyRecorder.ViewModel
{
    /// <summary>
    /// How steps are recorded: from the user's mouse and keys in the page, or as image steps.
    /// </summary>
    public enum RecordRecordingMode
    {
        Mouse,
        Image,
    }

    /// <summary>
    /// What the main window is doing with the loaded record.
    /// </summary>
    public enum RecordEditMode
    {
        Record,
        Replay,
    }
}
