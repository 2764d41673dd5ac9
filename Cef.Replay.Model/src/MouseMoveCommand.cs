/*
 * A step with an optional image and threshold plus a MoveMode. The image file name and threshold
 * are written only together and only when an image is set, and the mode is always written by name.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("Image = {Image}, Confidence = {ConfidenceLevel}, MouseMoveMode = {MoveMode}")]
    public class MouseMoveCommand : RecordCommand
    {
        public MouseMoveCommand() {
            // 0.5 is the same threshold the DefaultValue attribute declares.
            ConfidenceLevel = 0.5f;
        }

        [JsonProperty("MoveMode")]
        public MoveModes MoveMode { get; set; }

        [JsonProperty("Image")]
        public string Image { get; set; }

        [JsonProperty("ConfidenceLevel")]
        [DefaultValue(0.5f)]
        public float ConfidenceLevel { get; set; }

        /// <summary>
        /// Kept out of JSON, so it exists only in memory.
        /// </summary>
        [JsonIgnore]
        public string Screenshot { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);

            if (!String.IsNullOrWhiteSpace(Image))
            {
                writer.WritePropertyName("Image");
                serializer.Serialize(writer, Path.GetFileName(Image));
                writer.WritePropertyName("ConfidenceLevel");
                serializer.Serialize(writer, ConfidenceLevel);
            }

            writer.WritePropertyName("MoveMode");
            serializer.Serialize(writer, MoveMode.ToString());
        }
    }
}
