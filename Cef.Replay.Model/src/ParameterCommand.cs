/*
 * A named value step, with a generic subclass that gives typed access to the same stored object.
 * Both classes report Type "Parameter", and reading JSON always creates the non-generic class,
 * whose Value is whatever Json.NET produces for an object-typed property.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    [DebuggerDisplay("Name = {Name}, Value = {Value}")]
    public class ParameterCommand : RecordCommand
    {
        public string Name { get; set; }

        public object Value { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            writer.WritePropertyName("Name");
            serializer.Serialize(writer, Name);
            writer.WritePropertyName("Value");
            serializer.Serialize(writer, Value);
        }
    }
    [DebuggerDisplay("Name = {Name}, Value = {Value}")]
    public class ParameterCommand<T> : ParameterCommand
    {
        public new T Value
        {
            // The cast throws when the stored object is not a T, including null when T is a value
            // type.
            get { return (T)base.Value; }
            set { base.Value = value; }
        }
    }
}
