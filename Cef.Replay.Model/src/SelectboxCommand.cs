/*
 * A MouseCommand variant that carries a selected Value, written after whatever MouseCommand itself
 * writes.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("Value = {Value}")]
    public class SelectboxCommand : MouseCommand
    {
        public string Value { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            writer.WritePropertyName("Value");
            serializer.Serialize(writer, Value);
        }
    }
}
