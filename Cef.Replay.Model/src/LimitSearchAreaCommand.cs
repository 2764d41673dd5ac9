/*
 * A step with an optional image and threshold plus a LimitSearchAreaMode. Its JSON holds the
 * image's file name and threshold only when an image is set, and always holds the mode.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("Image = {Image}, Confidence = {ConfidenceLevel}, LimitSearchAreaMode = {LimitSearchAreaMode}")]
    public class LimitSearchAreaCommand : RecordCommand
    {
        public LimitSearchAreaCommand()
        {
            // 0.5 is the same threshold the DefaultValue attribute declares.
            ConfidenceLevel = 0.5f;
        }

        [JsonProperty("LimitSearchAreaMode")]
        public LimitSearchAreaCommandMode LimitSearchAreaMode { get; set; }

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
                // Only the file name is stored, which matches the name under which
                // ToCompressedFile packs the image.
                serializer.Serialize(writer, Path.GetFileName(Image));
                writer.WritePropertyName("ConfidenceLevel");
                serializer.Serialize(writer, ConfidenceLevel);
            }

            writer.WritePropertyName("LimitSearchAreaMode");
            serializer.Serialize(writer, LimitSearchAreaMode.ToString());
        }
    }
}
