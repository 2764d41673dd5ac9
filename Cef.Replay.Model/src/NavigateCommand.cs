/*
 * Records a navigation step that holds its target URL. The URL is written under "Url" after the
 * base properties and loads from the "Navigate" type name.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    /// <summary>
    /// Loads the given URL.
    /// </summary>
    [DebuggerDisplay("Url = {Url}")]
    public class NavigateCommand : RecordCommand
    {
        public string Url { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            writer.WritePropertyName("Url");
            // Url is written even when it is null or empty.
            serializer.Serialize(writer, Url);
        }
    }
}
