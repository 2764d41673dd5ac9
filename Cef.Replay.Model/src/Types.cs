/*
 * Enums used by the commands. The Description texts are for display only, because JSON stores
 * member names through ToString, such as "Shift_Click" and not "Shift-Click".
 */
using System.ComponentModel;

namespace Cef.Replay.Model
{
    public enum DownloadCommandStoreFileMode
    {
        /// <summary>
        /// No has the value 0, so it is what an unset StoreFile field holds.
        /// </summary>
        Yes = 0x01,
        No = 0x00
    }

    public enum ClickHowModes
    {
        [Description("Normal")]
        Normal,
        [Description("Shift-Click")]
        Shift_Click,
        [Description("Ctrl-Click")]
        Ctrl_Click,
        [Description("Right-Click")]
        Right_Click,
        [Description("Double-Click")]
        Double_Click
    }

    public enum FindModes
    {
        [Description("Wait for image to appear (default)")]
        WaitForAppear,
        [Description("Wait for image to disappear")]
        WaitForDisappear
    }
  
}
