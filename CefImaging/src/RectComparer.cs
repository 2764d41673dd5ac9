/*
 * Treats two OpenCV rectangles as equal when X and Y differ by at most the threshold and width and
 * height by at most twice it. A constant hash makes hashed collections decide every match through
 * Equals.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;

namespace CefImaging
{
    internal sealed class RectComparer : IEqualityComparer<Rect>
    {
        private int threshold;

        public RectComparer(int threshold = 3)
        {
            this.threshold = threshold;
        }

        public bool Equals(Rect rect1, Rect rect2)
        {
            if (rect1.X == rect2.X && rect1.Y == rect2.Y && rect1.Width == rect2.Width && rect1.Height == rect2.Height)
                return true;
            if (Math.Abs(rect1.X - rect2.X) > threshold)
                return false;
            if (Math.Abs(rect1.Y - rect2.Y) > threshold)
                return false;
            // With threshold 3, widths 20 and 26 still match, but 20 and 27 do not.
            if (Math.Abs(rect1.Width - rect2.Width) > threshold * 2)
                return false;
            if (Math.Abs(rect1.Height - rect2.Height) > threshold * 2)
                return false;
            return true;
        }

        public int GetHashCode(Rect obj)
        {
            return 13;
        }
    }
}
