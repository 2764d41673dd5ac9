/*
 * Carries script source for a "Javascript" step and saves it under the "JS" key, after the base
 * command's properties.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    /// <summary>
    /// Script source to run in the page.
    /// </summary>
    [DebuggerDisplay("Js = {JS}")]
    public class JavascriptCommand : RecordCommand
    {
        public string JS { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            writer.WritePropertyName("JS");
            // A null script is still written, as an explicit JSON null.
            serializer.Serialize(writer, JS);
        }
    }
}
