/*
 * One marked area for extraction: its position, size, optional text and type, held as plain
 * settable values.
 */
using CefImaging;

namespace Cef.MyRecorder.ViewModel {
    public sealed class ImageExtractItem {
        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public string Text { get; set; }

        public ImageExtractItemType Type { get; set; }
    }
}
