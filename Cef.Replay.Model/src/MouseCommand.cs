/*
 * Stores one mouse event: its kind plus optional button, position and wheel values. SerializeJson
 * writes the base properties, then Mode, then only the optional values that are set.
 * SelectboxCommand extends this class and appends its Value after these fields.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    /// <summary>
    /// A raw mouse event. Each nullable field is written only when it has a value, so absent fields
    /// read back as null.
    /// </summary>
    [DebuggerDisplay("Mode = {Mode}")]
    public class MouseCommand : RecordCommand
    {
        public MouseCommandKind Mode { get; set; }

        public int? Button { get; set; }

        public int? X { get; set; }

        public int? Y { get; set; }

        public int? Delta { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            writer.WritePropertyName("Mode");
            // Mode is stored by member name, so renaming a MouseCommandKind member makes older
            // files fail to match it on load.
            serializer.Serialize(writer, Mode.ToString());
            // Only null is skipped. Button 0 still counts as a value and is written.
            if (Button.HasValue)
            {
                writer.WritePropertyName("Button");
                serializer.Serialize(writer, Button.Value);
            }
            if (X.HasValue)
            {
                writer.WritePropertyName("X");
                serializer.Serialize(writer, X.Value);
            }
            if (Y.HasValue)
            {
                writer.WritePropertyName("Y");
                serializer.Serialize(writer, Y.Value);
            }
            // For example, an event with only X and Y set produces no Button or Delta keys.
            if (Delta.HasValue)
            {
                writer.WritePropertyName("Delta");
                serializer.Serialize(writer, Delta.Value);
            }
        }
    }
}
