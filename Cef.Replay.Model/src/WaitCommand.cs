/*
 * A pause step whose JSON is Type, an optional Comment and the integer Delay, which is always
 * written.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("Delay = {Delay}")]
    public class WaitCommand : RecordCommand
    {
        public int Delay { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            writer.WritePropertyName("Delay");
            serializer.Serialize(writer, Delay);
        }
    }
}
