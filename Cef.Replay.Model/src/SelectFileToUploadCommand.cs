/*
 * A step naming a file to upload. File is written exactly as held, full path included, unlike the
 * image commands, which store only file names.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("File = {File}")]
    public class SelectFileToUploadCommand : RecordCommand
    {
        public string File { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            writer.WritePropertyName("File");
            serializer.Serialize(writer, File);
        }
    }
}
