/*
 * Holds a recorded download step with a URL, a target file and a keep-or-discard mode. Its JSON
 * form is the base Type and Comment, then Url and the StoreFile mode.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("File = {File}, StoreFile = {StoreFile}")]
    public class DownloadCommand : RecordCommand
    {
        public string Url { get; set; }

        public string File { get; set; }

        [DefaultValue(DownloadCommandStoreFileMode.Yes)]
        public DownloadCommandStoreFileMode StoreFile { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            writer.WritePropertyName("Url");
            serializer.Serialize(writer, Url);
            writer.WritePropertyName("StoreFile");
            // The mode is written as its enum member name, so Yes becomes "Yes" and not its
            // numeric value 1.
            serializer.Serialize(writer, StoreFile.ToString());
        }
    }
}
