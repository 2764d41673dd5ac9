/*
 * Checks image search on generated PNGs. FindMatches has to locate a seeded random pattern drawn
 * into a screenshot, at a strict similarity level and, optionally, down to a lower one.
 * FindRectangles and ExtractImages have to read the areas outlined by coloured frames and crop
 * them to files. Each test instance gets its own temporary folder from the constructor, and
 * Dispose deletes it. Pattern gives the same pixels for the same seed, so a copy drawn into a
 * screenshot and a second copy saved as the reference file are identical.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CefImaging;
using Xunit;

namespace Cef.Tests
{
    /// <summary>
    /// OpenCV's native library is served for linux-x64 only: elsewhere these tests are skipped.
    /// </summary>
    public sealed class NativeOpenCvFactAttribute : FactAttribute
    {
        /// <summary>
        /// Skip is set only when the OS reports Unix and the architecture is not x64; any other
        /// combination runs the test.
        /// </summary>
        public NativeOpenCvFactAttribute()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix && RuntimeInformation.OSArchitecture != Architecture.X64)
            {
                Skip = "OpenCvSharp's native library is served only for linux-x64; this machine is " + RuntimeInformation.OSArchitecture + ".";
            }
        }
    }

    public class ImageDetectionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test writes into a fresh,
        /// uniquely named folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "imaging-" + Guid.NewGuid().ToString("N"));

        public ImageDetectionTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A reference image with a pattern that matches nowhere else.
        /// </summary>
        private static Bitmap Pattern(int seed, int width, int height)
        {
            // A seeded Random gives the same sequence each time, so equal seeds give equal
            // bitmaps. Seed 2's noise differs from seed 1's, which is why the absent pattern
            // matches nothing.
            var random = new Random(seed);
            var bitmap = new Bitmap(width, height);
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
            return bitmap;
        }

        private string Save(Bitmap bitmap, string name)
        {
            var path = Path.Combine(_folder, name);
            bitmap.Save(path, ImageFormat.Png);
            // Save takes ownership: the bitmap is disposed after writing, so callers pass one they
            // no longer need.
            bitmap.Dispose();
            return path;
        }

        [NativeOpenCvFact]
        public void FindMatches_finds_the_reference_image_at_each_place_and_nothing_for_an_absent_one()
        {
            var screenshot = new Bitmap(400, 300);
            using (var graphics = Graphics.FromImage(screenshot))
            using (var reference = Pattern(1, 40, 30))
            {
                graphics.Clear(Color.White);
                graphics.DrawImageUnscaled(reference, 50, 60);
                graphics.DrawImageUnscaled(reference, 300, 200);
                // A plain coloured block gives the search a non-white area that must not match the
                // noise pattern.
                graphics.FillRectangle(Brushes.SteelBlue, 150, 20, 80, 80);
            }
            var screenshotPath = Save(screenshot, "screen.png");
            // Regenerated from seed 1 rather than reusing the disposed bitmap; it equals the drawn
            // copies pixel for pixel.
            var referencePath = Save(Pattern(1, 40, 30), "reference.png");
            var absentPath = Save(Pattern(2, 40, 30), "absent.png");

            // Results are sorted by X so the test does not depend on the order FindMatches returns
            // them in.
            var matches = ImageDetection.FindMatches(screenshotPath, referencePath, 0.9F).OrderBy(m => m.X).ToArray();

            Assert.Equal(2, matches.Length);
            Assert.Equal(new[] { 50, 60, 40, 30 }, new[] { matches[0].X, matches[0].Y, matches[0].Width, matches[0].Height });
            Assert.Equal(new[] { 300, 200 }, new[] { matches[1].X, matches[1].Y });
            Assert.All(matches, m => Assert.True(m.Similarity > 0.99F));
            Assert.Empty(ImageDetection.FindMatches(screenshotPath, absentPath, 0.9F));
        }

        [NativeOpenCvFact]
        public void FindMatches_returns_weaker_hits_down_to_the_lower_level()
        {
            var screenshot = new Bitmap(200, 100);
            using (var graphics = Graphics.FromImage(screenshot))
            using (var reference = Pattern(3, 40, 30))
            {
                graphics.Clear(Color.White);
                graphics.DrawImageUnscaled(reference, 20, 20);
                // A damaged copy: a third of it painted over.
                graphics.DrawImageUnscaled(reference, 120, 40);
                // The black strip covers columns 120 to 133 over the copy's full height: 14 of its
                // 40 columns, so about a third of the pattern no longer matches.
                graphics.FillRectangle(Brushes.Black, 120, 40, 14, 30);
            }
            var screenshotPath = Save(screenshot, "screen.png");
            var referencePath = Save(Pattern(3, 40, 30), "reference.png");

            var strict = ImageDetection.FindMatches(screenshotPath, referencePath, 0.95F).ToArray();
            // The extra 0.5 is the lower level. Hits between it and 0.95 are returned as well,
            // which brings in the damaged copy.
            var loose = ImageDetection.FindMatches(screenshotPath, referencePath, 0.95F, 0.5F).OrderBy(m => m.X).ToArray();

            Assert.Single(strict);
            Assert.Equal(2, loose.Length);
            Assert.Equal(120, loose[1].X);
            Assert.InRange(loose[1].Similarity, 0.5F, 0.95F);
        }

        /// <summary>
        /// A frame two pixels wide drawn around the area.
        /// </summary>
        private static void Frame(Graphics graphics, Color color, Rectangle area)
        {
            using (var brush = new SolidBrush(color))
            {
                // Filling the enlarged rectangle and then whitening the area leaves a two-pixel
                // coloured ring outside it. For area 12,32,100,50 the colour spans 10,30 to
                // 113,83, with the inside white again.
                graphics.FillRectangle(brush, area.X - 2, area.Y - 2, area.Width + 4, area.Height + 4);
            }
            graphics.FillRectangle(Brushes.White, area);
        }

        [NativeOpenCvFact]
        public void FindRectangles_reads_the_framed_areas_and_ExtractImages_crops_them()
        {
            var image = new Bitmap(300, 200);
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                // A dark grey bar along the top adds an area whose colour neither search asks for.
                graphics.FillRectangle(Brushes.DarkGray, 0, 0, 300, 20);
                Frame(graphics, Color.FromArgb(0, 255, 0), new Rectangle(12, 32, 100, 50));
                Frame(graphics, Color.FromArgb(255, 0, 255), new Rectangle(150, 40, 60, 30));
                Frame(graphics, Color.FromArgb(255, 0, 255), new Rectangle(20, 120, 40, 40));
            }
            var imagePath = Save(image, "reference.png");

            var greenRects = ImageDetection.FindRectangles(imagePath, new ImageDetectionColor { Green = 255 }, 5).ToArray();
            var pinkRects = ImageDetection.FindRectangles(imagePath, new ImageDetectionColor { Red = 255, Blue = 255 }).ToArray();

            // The rectangle reported is the white interior, equal to the area given to Frame, not
            // the outer edge of the frame.
            var area = Assert.Single(greenRects);
            Assert.Equal(new[] { 12, 32, 100, 50 }, new[] { area.X, area.Y, area.Width, area.Height });
            // The sequence fixes the order: the area at Y 40 comes before the one at Y 120,
            // although its X is larger.
            Assert.Equal(new[] { "150,40,60,30", "20,120,40,40" }, pinkRects.Select(r => r.X + "," + r.Y + "," + r.Width + "," + r.Height));

            var crops = ImageDetection.ExtractImages(imagePath, pinkRects).ToArray();
            try
            {
                Assert.Equal(2, crops.Length);
                for (int i = 0; i < crops.Length; i++)
                {
                    // A bitmap loaded from a path keeps the file open until it is disposed, so
                    // each one is disposed before the finally block deletes its file.
                    using (var crop = new Bitmap(crops[i]))
                    {
                        Assert.Equal(new Size(pinkRects[i].Width, pinkRects[i].Height), crop.Size);
                    }
                }
            }
            finally
            {
                // ExtractImages returns file paths, and the files are removed even when an
                // assertion fails.
                foreach (var crop in crops) File.Delete(crop);
            }
        }
    }
}
