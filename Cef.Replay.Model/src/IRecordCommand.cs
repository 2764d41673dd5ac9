/*
 * Contract every recorded step meets: a type name, an optional comment, a skip flag and a way to
 * write its own JSON fields.
 */
using Newtonsoft.Json;

namespace Cef.Replay.Model
{
    public interface IRecordCommand
    {
        string Type { get; }

        string Comment { get; set; }

        bool Skipped { get; set; }

        void SerializeJson(JsonWriter writer, JsonSerializer serializer);
    }
}
