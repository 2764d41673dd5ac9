/*
 * Holds one image command recorded on the desktop: its kind, its click, move and find modes, the
 * image path, the confidence level, the typed text and comment, and the position and size of the
 * captured area.
 */
using Cef.Replay.Model;
using System;

namespace Cef.Desktop.View
{
    public class ImageRecordingControlEventArgs : EventArgs
    {
        public ImageCommandKind Mode { get; set; }
        public ClickHowModes ClickHowMode { get; set; }
        public MoveModes MoveMode { get; set; }
        public FindModes FindMode { get; set; }
        public string Image { get; set; }
        public float ConfidenceLevel { get; set; }
        public string TypedValue { get; set; }
        public string TypedComment { get; set; }
        public double ImageX { get; set; }
        public double ImageY { get; set; }
        public double ImageWidth { get; set; }
        public double ImageHeight { get; set; }
    }
}
