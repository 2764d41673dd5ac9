/*
 * A tab step with a mode, an index and an optional URL. Which of them reach the JSON depends on
 * the mode and on whether the URL is set.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("Mode = {Mode}, Index = {Index}, Url = {Url}")]
    public class TabCommand : RecordCommand
    {
        public int Index { get; set; }

        public string Url { get; set; }

        public TabCommandMode Mode { get; set; }
        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);

            // Index is written only in Switch mode, Url only when it is non-blank, and Mode
            // always, by name.
            if (Mode == TabCommandMode.Switch)
            {
                writer.WritePropertyName("Index");
                serializer.Serialize(writer, Index);
            }
            if (!String.IsNullOrWhiteSpace(Url))
            {
                writer.WritePropertyName("Url");
                serializer.Serialize(writer, Url);
            }
            writer.WritePropertyName("Mode");
            serializer.Serialize(writer, Mode.ToString());
        }
    }
}
