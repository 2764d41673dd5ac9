namespace CefImaging
{
    /// <summary>
    /// A place where a reference image was found in a screenshot, in screenshot pixels.
    /// </summary>
    public class ImageDetectionMatch
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float Similarity { get; set; }
    }

    /// <summary>
    /// A rectangle inside an image, in image pixels.
    /// </summary>
    public class ImageDetectionRect
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// The colour of the frames drawn in a reference image; pure green marks the primary area,
    /// pink the secondary ones.
    /// </summary>
    public class ImageDetectionColor
    {
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }

    public enum ConfidenceLevelItemType
    {
        Match,
        Extract,
    }

    public enum ImageExtractItemType
    {
        Primary,
        Secondary,
    }
}
