/*
 * Holds text typed into the page. It is saved under "Text" after the base properties and loads
 * through the "TypeText" type name.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    /// <summary>
    /// A string typed into the page.
    /// </summary>
    [DebuggerDisplay("Text = {Text}")]
    public class TypeTextCommand : RecordCommand
    {
        public string Text { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            writer.WritePropertyName("Text");
            // Text is written unconditionally, so a null Text appears as JSON null instead of
            // being dropped.
            serializer.Serialize(writer, Text);
        }
    }
}
