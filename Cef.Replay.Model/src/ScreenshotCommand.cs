/*
 * A screenshot step with an optional file and a ScreenshotCommandMode, written as Type, Comment,
 * the file name and the mode name.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("File = {File}, Mode = {Mode}")]
    public class ScreenshotCommand : RecordCommand
    {
        public string File { get; set; }

        public ScreenshotCommandMode Mode { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            // Only the file name is kept, and only when one is set. Mode is always written by
            // name.
            if (!String.IsNullOrWhiteSpace(File))
            {
                writer.WritePropertyName("File");
                serializer.Serialize(writer, Path.GetFileName(File));
            }
            writer.WritePropertyName("Mode");
            serializer.Serialize(writer, Mode.ToString());
        }
    }
}
