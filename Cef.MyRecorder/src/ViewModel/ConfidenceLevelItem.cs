/*
 * One match found by the confidence check: its rectangle in zoomed view coordinates, its
 * similarity and its result type.
 */
using CefImaging;

namespace Cef.MyRecorder.ViewModel {
    public sealed class ConfidenceLevelItem {
        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public float Similarity { get; set; }
               
        public ConfidenceLevelItemType Type { get; set; }
    }
}
