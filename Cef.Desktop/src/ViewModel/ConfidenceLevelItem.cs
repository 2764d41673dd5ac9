/*
 * One result rectangle from a check, with its similarity score and whether it counts as match or
 * extract.
 */
using CefImaging;

namespace Cef.Desktop.ViewModel
{
    public sealed class ConfidenceLevelItem
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public float Similarity { get; set; }

        public ConfidenceLevelItemType Type { get; set; }
    }
}
