/*
 * Describes a drag from one image to another, each image with its own match threshold, and writes
 * only the parts that are set.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("Image1 = {Image1}, Image2 = {Image2}")]
    public class DragDropCommand : RecordCommand
    {
        /// <summary>
        /// Both thresholds start at 0.5, the same value the DefaultValue attributes declare.
        /// </summary>
        public DragDropCommand() {
            ConfidenceLevel1 = 0.5f;
            ConfidenceLevel2 = 0.5f;
        }

        [JsonProperty("Image1")]
        public string Image1 { get; set; }

        [JsonProperty("ConfidenceLevel1")]
        [DefaultValue(0.5f)]
        public float ConfidenceLevel1 { get; set; }

        [JsonProperty("Image2")]
        public string Image2 { get; set; }

        [JsonProperty("ConfidenceLevel2")]
        [DefaultValue(0.5f)]
        public float ConfidenceLevel2 { get; set; }

        /// <summary>
        /// Kept out of JSON, so it lives only in memory and is null after a command is loaded.
        /// </summary>
        [JsonIgnore]
        public string Screenshot { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);

            // Each image is written only when set, and its threshold only with it. The path is cut
            // to its file name, so "C:\caps\a.png" is stored as "a.png", the name under which
            // ToCompressedFile packs the image.
            if (!String.IsNullOrWhiteSpace(Image1))
            {
                writer.WritePropertyName("Image1");
                serializer.Serialize(writer, Path.GetFileName(Image1));
                writer.WritePropertyName("ConfidenceLevel1");
                serializer.Serialize(writer, ConfidenceLevel1);
            }

            if (!String.IsNullOrWhiteSpace(Image2))
            {
                writer.WritePropertyName("Image2");
                serializer.Serialize(writer, Path.GetFileName(Image2));
                writer.WritePropertyName("ConfidenceLevel2");
                serializer.Serialize(writer, ConfidenceLevel2);
            }
        }
    }
}
