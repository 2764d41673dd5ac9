/*
 * Captures window and browser dimensions for a "WindowSize" step. SerializeJson writes five
 * integers after the base properties, in a fixed order: window width, window height, window state,
 * browser width and browser height.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Cef.Replay.Model
{
    /// <summary>
    /// Window and browser sizes, all of which are always written. WindowState is stored as a raw
    /// integer.
    /// </summary>
    [DebuggerDisplay("Width = {WindowWidth}, Height = {WindowHeight}")]
    public class WindowSizeCommand : RecordCommand
    {
        public int WindowWidth { get; set; }

        public int WindowHeight { get; set; }

        /// <summary>
        /// The value is a plain int with no enum type, so any integer loads without being checked.
        /// </summary>
        public int WindowState { get; set; }

        /// <summary>
        /// Browser sizes are kept apart from window sizes, and nothing here checks that the browser
        /// fits inside the window.
        /// </summary>
        public int BrowserWidth { get; set; }

        public int BrowserHeight { get; set; }

        protected override void SerializeJson(JsonWriter writer, JsonSerializer serializer)
        {
            base.SerializeJson(writer, serializer);
            writer.WritePropertyName("WindowWidth");
            serializer.Serialize(writer, WindowWidth);
            writer.WritePropertyName("WindowHeight");
            serializer.Serialize(writer, WindowHeight);
            writer.WritePropertyName("WindowState");
            serializer.Serialize(writer, WindowState);
            writer.WritePropertyName("BrowserWidth");
            serializer.Serialize(writer, BrowserWidth);
            writer.WritePropertyName("BrowserHeight");
            serializer.Serialize(writer, BrowserHeight);
        }
    }
}
