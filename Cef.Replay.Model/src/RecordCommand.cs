/*
 * Base of all commands. It derives the Type name from the class name and writes the Type and
 * Comment keys that open every command object, since each override calls it first.
 */
using Newtonsoft.Json;
using System;

namespace Cef.Replay.Model
{
    [JsonConverter(typeof(RecordCommandJsonConverter))]
    public abstract class RecordCommand : IRecordCommand
    {
        protected RecordCommand()
        {
            // "TypeTextCommand" gives "TypeText" and "ParameterCommand`1" gives "Parameter". Every
            // "Command" substring is removed, and the result is what the converter's Type switch
            // matches.
            Type = GetType().Name.Replace("Command", String.Empty).Replace("`1", String.Empty);
            Skipped = false;
        }

        [JsonProperty]
        public string Type { get; set; }

        [JsonProperty]
        public string Comment { get; set; }

        /// <summary>
        /// Runtime-only flag. It is never saved and starts false for each new command.
        /// </summary>
        [JsonIgnore]
        public bool Skipped { get; set; }

        protected virtual void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            writer.WritePropertyName("Type");
            serializer.Serialize(writer, Type);

            if (!String.IsNullOrEmpty(Comment))
            {
                writer.WritePropertyName("Comment");
                serializer.Serialize(writer, Comment);
            }
        }

        /// <summary>
        /// This explicit implementation lets the converter reach the protected override chain
        /// through the interface.
        /// </summary>
        void IRecordCommand.SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            this.SerializeJson(writer, serializer);
        }
    }
}
