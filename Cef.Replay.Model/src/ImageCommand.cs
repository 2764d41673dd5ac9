/*
 * A step tied to an image and a confidence threshold, whose other fields matter according to its
 * Mode. Loading fills properties through the JsonProperty keys. SerializeJson writes the same keys
 * by hand but includes only the fields relevant to the current Mode.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("Mode = {Mode}, Image = {Image}")]
    public class ImageCommand : RecordCommand
    {
        /// <summary>
        /// These start values equal the DefaultValue attributes: threshold 0.5, position 0, OCR
        /// language "EN" and extract-image mode off.
        /// </summary>
        public ImageCommand()
        {
            ConfidenceLevel = 0.5f;
            ExtractPosition = 0;
            ExtractOCRLanguage = "EN";
            UseExtractImageMode = false;
        }

        [JsonProperty("Mode")]
        public ImageCommandKind Mode { get; set; }

        [JsonProperty("Image")]
        public string Image { get; set; }

        [JsonProperty("ConfidenceLevel")]
        [DefaultValue(0.5f)]
        public float ConfidenceLevel { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        /// <summary>
        /// Here and below, the JSON keys "Extract", "Position", "OCRLanguage" and "FindMode" differ
        /// from the property names. SerializeJson writes the same keys, so a rename must change
        /// both places together.
        /// </summary>
        [JsonProperty("Extract")]
        [DefaultValue(typeof(ImageExtractType), "Text")]
        public ImageExtractType ExtractType { get; set; }

        [JsonProperty("Position")]
        [DefaultValue(typeof(int), "0")]
        public int ExtractPosition { get; set; }

        [JsonProperty("OCRLanguage")]
        [DefaultValue(typeof(string), "EN")]
        public string ExtractOCRLanguage { get; set; }

        [JsonProperty("ClickHowMode")]
        [DefaultValue(typeof(ClickHowModes), "Normal")]
        public ClickHowModes ClickHowMode { get; set; }

        [JsonProperty("MoveMode")]
        [DefaultValue(typeof(MoveModes), "Down")]
        public MoveModes MoveMode { get; set; }

        [JsonProperty("FindMode")]
        [DefaultValue(typeof(FindModes), "WaitForAppear")]
        public FindModes FindImageMode { get; set; }

        [DefaultValue(typeof(bool), "false")]
        public bool UseExtractImageMode { get; set; }

        /// <summary>
        /// Kept out of JSON, so it exists only in memory and is null after loading.
        /// </summary>
        [JsonIgnore]
        public string Screenshot { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);

            writer.WritePropertyName("Mode");
            // Enums are written as member names, which Json.NET parses back into the enum when
            // loading.
            serializer.Serialize(writer, Mode.ToString());

            if (!String.IsNullOrWhiteSpace(Image))
            {
                writer.WritePropertyName("Image");
                // Only the file name is stored, which matches the flat layout ToCompressedFile
                // uses for bundled images.
                serializer.Serialize(writer, Path.GetFileName(Image));
                writer.WritePropertyName("ConfidenceLevel");
                serializer.Serialize(writer, ConfidenceLevel);
            }

            // Click adds ClickHowMode and Find adds FindMode. Other modes write neither of these.
            if (Mode == ImageCommandKind.Click)
            {
                writer.WritePropertyName("ClickHowMode");
                serializer.Serialize(writer, ClickHowMode.ToString());
            }

            if (Mode == ImageCommandKind.Find)
            {
                writer.WritePropertyName("FindMode");
                serializer.Serialize(writer, FindImageMode.ToString());
            }

            // Extract mode writes the extraction type, position and language and never writes
            // Value. Every other mode writes Value only when it is non-empty.
            if (Mode == ImageCommandKind.Extract)
            {
                writer.WritePropertyName("Extract");
                serializer.Serialize(writer, ExtractType.ToString());
                writer.WritePropertyName("Position");
                serializer.Serialize(writer, ExtractPosition);
                writer.WritePropertyName("OCRLanguage");
                serializer.Serialize(writer, ExtractOCRLanguage);
            }
            else if (!String.IsNullOrEmpty(Value))
            {
                writer.WritePropertyName("Value");
                serializer.Serialize(writer, Value);
            }
        }
    }
}
