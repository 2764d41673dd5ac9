/*
 * A single keystroke: a key code plus the Control, Shift and Alt flags. KeyCode is always written.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("KeyCode = {KeyCode}")]
    public class TypeCharCommand : RecordCommand
    {
        public int KeyCode { get; set; }

        public bool ControlKeyPressed { get; set; }

        public bool ShiftKeyPressed { get; set; }

        public bool AltKeyPressed { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);

            writer.WritePropertyName("KeyCode");
            serializer.Serialize(writer, KeyCode);

            // Each modifier flag is written only when true. A missing flag loads as false, so a
            // round trip keeps the same values.
            if (ControlKeyPressed)
            {
                writer.WritePropertyName("ControlKeyPressed");
                serializer.Serialize(writer, ControlKeyPressed);
            }

            if (ShiftKeyPressed)
            {
                writer.WritePropertyName("ShiftKeyPressed");
                serializer.Serialize(writer, ShiftKeyPressed);
            }

            if (AltKeyPressed)
            {
                writer.WritePropertyName("AltKeyPressed");
                serializer.Serialize(writer, AltKeyPressed);
            }
        }
    }
}
