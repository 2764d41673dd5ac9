using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenCvSharp;

namespace CefImaging
{
    /// <summary>
    /// Finds a reference image in a screenshot, and the coloured frames drawn inside a reference
    /// image, with OpenCV.
    /// </summary>
    public static class ImageDetection
    {
        /// <summary>
        /// Every place where the template matches the screenshot at least at the confidence level
        /// (0..1), or down to lowerConfidence when that is lower. Near-duplicate hits collapse to
        /// the best one.
        /// </summary>
        public static IEnumerable<ImageDetectionMatch> FindMatches(string screenshotPath, string templatePath, float confidence, float lowerConfidence = 1F)
        {
            var threshold = Math.Min(confidence, lowerConfidence);
            var found = new List<KeyValuePair<Rect, float>>();
            using (var screenshot = Cv2.ImRead(screenshotPath, ImreadModes.Color))
            using (var template = Cv2.ImRead(templatePath, ImreadModes.Color))
            using (var result = new Mat())
            {
                if (screenshot.Empty() || template.Empty() || template.Width > screenshot.Width || template.Height > screenshot.Height)
                {
                    return new ImageDetectionMatch[0];
                }
                Cv2.MatchTemplate(screenshot, template, result, TemplateMatchModes.CCoeffNormed);
                while (true)
                {
                    Cv2.MinMaxLoc(result, out _, out double maxValue, out _, out Point maxLocation);
                    if (double.IsNaN(maxValue) || maxValue < threshold)
                    {
                        break;
                    }
                    found.Add(new KeyValuePair<Rect, float>(new Rect(maxLocation.X, maxLocation.Y, template.Width, template.Height), (float)maxValue));
                    // Blank the neighbourhood of this hit so the next best is another place.
                    result.Rectangle(new Rect(maxLocation.X - template.Width / 2, maxLocation.Y - template.Height / 2, template.Width, template.Height), Scalar.All(-1), -1);
                }
            }
            var comparer = new RectComparer();
            return found.GroupBy(f => f.Key, comparer)
                .Select(g => g.First())
                .Select(f => new ImageDetectionMatch { X = f.Key.X, Y = f.Key.Y, Width = f.Key.Width, Height = f.Key.Height, Similarity = f.Value })
                .ToArray();
        }

        /// <summary>
        /// The rectangles drawn in the colour (each channel within the tolerance) inside the image:
        /// the area inside a frame, or the whole of a filled rectangle.
        /// </summary>
        public static IEnumerable<ImageDetectionRect> FindRectangles(string imagePath, ImageDetectionColor color, int tolerance = 0)
        {
            var rects = new List<ImageDetectionRect>();
            using (var image = Cv2.ImRead(imagePath, ImreadModes.Color))
            using (var mask = new Mat())
            {
                var lower = new Scalar(color.Blue - tolerance, color.Green - tolerance, color.Red - tolerance);
                var upper = new Scalar(color.Blue + tolerance, color.Green + tolerance, color.Red + tolerance);
                Cv2.InRange(image, lower, upper, mask);
                Cv2.FindContours(mask, out Point[][] contours, out HierarchyIndex[] hierarchy, RetrievalModes.CComp, ContourApproximationModes.ApproxSimple);
                for (int i = 0; i < contours.Length; i++)
                {
                    if (hierarchy[i].Parent >= 0)
                    {
                        continue;
                    }
                    var outer = Cv2.BoundingRect(contours[i]);
                    if (outer.Width < 3 || outer.Height < 3)
                    {
                        continue;
                    }
                    // A frame has a hole: its inside is the area (the hole's contour runs on the
                    // frame's inner pixels); a filled rectangle is its own area.
                    var area = outer;
                    if (hierarchy[i].Child >= 0)
                    {
                        var hole = Cv2.BoundingRect(contours[hierarchy[i].Child]);
                        area = new Rect(hole.X + 1, hole.Y + 1, hole.Width - 2, hole.Height - 2);
                    }
                    rects.Add(new ImageDetectionRect { X = area.X, Y = area.Y, Width = area.Width, Height = area.Height });
                }
            }
            return rects.OrderBy(r => r.Y).ThenBy(r => r.X).ToArray();
        }

        /// <summary>
        /// Crops each rectangle of the image to a temporary PNG file; the caller deletes them.
        /// </summary>
        public static IEnumerable<string> ExtractImages(string imagePath, ImageDetectionRect[] rects)
        {
            var paths = new List<string>();
            using (var image = Cv2.ImRead(imagePath, ImreadModes.Color))
            {
                foreach (var rect in rects)
                {
                    var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                    using (var crop = new Mat(image, new Rect(rect.X, rect.Y, rect.Width, rect.Height)))
                    {
                        crop.SaveImage(path);
                    }
                    paths.Add(path);
                }
            }
            return paths.ToArray();
        }
    }
}
