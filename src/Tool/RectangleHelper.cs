/*
 * Moves a rectangle so its centre sits on a point, and computes a rectangle's centre, both halving
 * sizes with integer division.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;

namespace Tool
{
    public static class RectangleHelper
    {
       public static void SetCenter(ref Rectangle rect,Point center)
        {
            // For example, width 5 centred on x 10 gives X = 8, and GetCenter then returns x 10
            // again.
            rect.X = center.X - rect.Width / 2;
            rect.Y = center.Y - rect.Height / 2;
        }
        public static Point GetCenter(Rectangle rect)
        {
            Int32 x = rect.X + rect.Width / 2;
            Int32 y = rect.Y + rect.Height / 2;
            return new Point(x, y);
        }

    }
}
