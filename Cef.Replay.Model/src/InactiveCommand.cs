/*
 * A step with no fields of its own. Its JSON is just Type and an optional Comment, and both
 * "Inactive" and "InActive" load into it.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("InActive")]
    public class InactiveCommand : RecordCommand
    {
        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
        }
    }
}
