/*
 * Holds a recording as an ordered list of commands plus a creation date, and the converter that
 * turns each command into and out of a JSON object. Reading looks at the "Type" key to choose a
 * concrete command class, then lets Json.NET fill its properties. Writing hands the body of the
 * object to the command's own SerializeJson.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cef.Replay.Model
{
    public sealed class RecordCommandJsonConverter : JsonConverter
    {
        /// <summary>
        /// Several names map to one class: "Image", "WpfImage", "ClickRelative" and
        /// "ClickRelativeType" all give ImageCommand, and "Inactive" and "InActive" both give
        /// InactiveCommand. The match is case-sensitive and objectType is not consulted. A missing
        /// or unmatched Type returns null.
        /// </summary>
        public RecordCommand Create(Type objectType, Newtonsoft.Json.Linq.JObject jObject)
        {
            var typeToken = jObject["Type"];

            if (typeToken != null)
            {
                switch (typeToken.ToString())
                {
                    case "Parameter":
                        return new ParameterCommand();
                    case "CopyText":
                        return new CopyTextCommand();
                    case "PasteText":
                        return new PasteTextCommand();
                    case "Download":
                        return new DownloadCommand();
                    case "SelectFileToUpload":
                        return new SelectFileToUploadCommand();
                    case "Mouse":
                        return new MouseCommand();
                    case "Image":
                    case "WpfImage":
                    case "WpfImageExtract":
                        return new ImageCommand();
                    case "ClickRelative":
                        return new ImageCommand();
                    case "ClickRelativeType":
                        return new ImageCommand();
                    case "Move":
                        return new MouseMoveCommand();
                    case "MoveRelative":
                    case "MouseMove":
                    case "WpfMouseMove":
                        return new MouseMoveCommand();
                    case "LimitSearchArea":
                    case "WpfLimitSearchArea":
                        return new LimitSearchAreaCommand();
                    case "Navigate":
                        return new NavigateCommand();
                    case "Screenshot":
                        return new ScreenshotCommand();
                    case "WindowSize":
                        return new WindowSizeCommand();
                    case "Selectbox":
                        return new SelectboxCommand();
                    case "TypeChar":
                        return new TypeCharCommand();
                    case "TypeText":
                        return new TypeTextCommand();
                    case "Javascript":
                        return new JavascriptCommand();
                    case "DragDrop":
                    case "WpfDragDrop":
                        return new DragDropCommand();
                    case "Wait":
                        return new WaitCommand();
                    case "Inactive":
                    case "InActive":
                        return new InactiveCommand();
                    case "Tab":
                        return new TabCommand();
                }
            }

            return null;
        }

        /// <summary>
        /// Covers RecordCommand and every subclass. The attribute on RecordCommand routes each list
        /// item here.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(RecordCommand).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = Newtonsoft.Json.Linq.JObject.Load(reader);

            var target = Create(objectType, jObject);
            // An unrecognized type stops the whole load and reports the offending Type value with
            // the reader's line and position.
            if (target == null) throw new InvalidOperationException(string.Format("Unknown Command type '{0}' at line {1}, position {2}", jObject["Type"], ((JsonTextReader)reader).LineNumber, ((JsonTextReader)reader).LinePosition));

            // Population uses a fresh reader over the already loaded object and also copies
            // "Type", so a "WpfImage" entry stays "WpfImage" when it is saved again.
            serializer.Populate(jObject.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            IRecordCommand command = value as IRecordCommand;
            writer.WriteStartObject();
            // The command writes its own property names and values, and this method only opens and
            // closes the object around them.
            command.SerializeJson(writer, serializer);
            writer.WriteEndObject();
        }
    }

    public sealed class Record : IRecord
    {
        public Record()
        {
            // Starts empty so FromJsonFile can append to it straight after construction.
            Commands = new List<RecordCommand>(0);
        }

        /// <summary>
        /// Name and Filepath are kept out of the JSON, so only CreationDate and Commands are saved.
        /// </summary>
        [JsonIgnore]
        public string Name { get; set; }

        [JsonIgnore]
        public string Filepath { get; set; }

        [JsonProperty]
        public DateTime CreationDate { get; set; }

        [JsonProperty]
        public List<RecordCommand> Commands { get; set; }
        /// <summary>
        /// The interface getter casts lazily on each enumeration. The setter copies the items into
        /// a new list and requires every item to be a RecordCommand, or the cast throws.
        /// </summary>
        IEnumerable<IRecordCommand> IRecord.Commands { get { return this.Commands.Cast<IRecordCommand>().AsEnumerable(); } set { Commands = value.Cast<RecordCommand>().ToList(); } }
    }
}
