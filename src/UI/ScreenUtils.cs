/*
 * Helpers that place rectangles against the connected screens. FitOnScreen finds the smallest
 * shift that puts a rectangle fully inside one screen's working area. IsOnScreen and MostOverlap
 * measure how much of a rectangle intersects screen bounds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Quarelix.Core.UI {

    public static class ScreenUtils {

        /// <summary>
        /// Returns an offset to add to (x, y), not a new location; it is (0, 0) when the rectangle
        /// already fits or when no candidate fits.
        /// </summary>
        public static Point FitOnScreen(int x, int y, int w, int h) {

            List<Point> anchorDeltas = new List<Point>();

            // ensure we try 0,0
            anchorDeltas.Add(new Point(0, 0));

            // for each screen, generate 8 locations/deltas
            foreach(Screen screen in Screen.AllScreens) {
                Rectangle r = screen.WorkingArea;
                // Each candidate shift lines one edge, or one corner, of the rectangle up with the
                // matching edge of this working area.
                int dy_T = r.Y - y;
                int dy_B = (r.Y + r.Height) - (y + h);
                int dx_L = r.X - x;
                int dx_R = (r.X + r.Width) - (x + w);
                anchorDeltas.Add(new Point(dx_L, 0));
                anchorDeltas.Add(new Point(dx_R, 0));
                anchorDeltas.Add(new Point(0, dy_T));
                anchorDeltas.Add(new Point(0, dy_B));
                //
                anchorDeltas.Add(new Point(dx_L, dy_T));
                anchorDeltas.Add(new Point(dx_L, dy_B));
                //
                anchorDeltas.Add(new Point(dx_R, dy_T));
                anchorDeltas.Add(new Point(dx_R, dy_B));
            }

            // Closeness is the Manhattan size of the shift; the strict less-than below keeps the
            // first candidate on a tie, and (0, 0) comes first.
            int minTotalCloseness = Int32.MaxValue;
            int best_numExactFits = 0;
            Point bestAnchorDelta = anchorDeltas[0];

            // try all the potential neoi
            foreach (Point delta in anchorDeltas) {

                int X = x + delta.X;
                int Y = y + delta.Y;
                int r_x1 = X, r_y1 = Y;
                int r_x2 = X + w, r_y2 = r_y1;
                int r_x3 = r_x2, r_y3 = Y + h;
                int r_x4 = r_x1, r_y4 = r_y3;

                // fit check
                bool fit1 = false, fit2 = false, fit3 = false, fit4 = false;
                bool fits = false;

                // The corner flags fit1 to fit4 build up across screens, but the rectangle only
                // counts as fitting if all four corners fall inside the same screen.
                foreach (Screen screen in Screen.AllScreens) {

                    Rectangle r = screen.WorkingArea;

                    bool Ulocation_OK = false,
                    Urectangle_OK = false,
                    Brectangle_OK = false;

                    // The bounds are inclusive, so a corner lying exactly on the right or bottom
                    // edge still counts as inside.
                    if (r_x1 >= r.X && r_x1 <= (r.X + r.Width) && r_y1 >= r.Y && r_y1 <= (r.Y + r.Height)) {
                        Ulocation_OK = fit1 = true;
                    }
                    if (r_x2 >= r.X && r_x2 <= (r.X + r.Width) && r_y2 >= r.Y && r_y2 <= (r.Y + r.Height)) {
                        Urectangle_OK = fit2 = true;
                    }
                    if (r_x3 >= r.X && r_x3 <= (r.X + r.Width) && r_y3 >= r.Y && r_y3 <= (r.Y + r.Height)) {
                        Brectangle_OK = fit3 = true;
                    }
                    if (r_x4 >= r.X && r_x4 <= (r.X + r.Width) && r_y4 >= r.Y && r_y4 <= (r.Y + r.Height)) {
                        fit4 = true;
                    }

                    if (Ulocation_OK && Urectangle_OK && Brectangle_OK && fit4) {
                        fits = true;
                        break;
                    }
                }

                int numExactFits = 0;
                if (fit1) numExactFits++;
                if (fit2) numExactFits++;
                if (fit3) numExactFits++;
                if (fit4) numExactFits++;

                // Example: working area 0,0,1920,1040 and a 300 by 200 rectangle at (1800, 100)
                // sticking 180 past the right edge gives dx_R = -180; the shift (-180, 0) fits
                // with closeness 180.
                int closeness = Math.Abs(delta.X) + Math.Abs(delta.Y);
                if (fits && closeness < minTotalCloseness) {
                    best_numExactFits = numExactFits;
                    bestAnchorDelta = delta;
                    minTotalCloseness = closeness;
                }
            }
            return bestAnchorDelta;
        }

        /// <summary>
        /// Compares the summed area of intersection with each screen's full bounds, not its working
        /// area, against the threshold, which is a fraction of the rectangle's own area.
        /// </summary>
        public static bool IsOnScreen(Rectangle r, double threshold = .6) {

            int overlapArea = 0;

            foreach (Screen screen in Screen.AllScreens) {
                Rectangle bounds = screen.Bounds;
                Rectangle r2 = Rectangle.Intersect(bounds, r);
                int area = r2.Width * r2.Height;
                overlapArea += area;
            }

            // A rectangle with zero area makes this 0.0 / 0, which is NaN, so the comparison fails
            // and the result is false.
            double ratio = (1.0 * overlapArea) / (r.Width * r.Height);

            return ratio >= threshold;
        }

        /// <summary>
        /// Picks the screen whose bounds share the largest area with the rectangle; a tie keeps the
        /// earlier screen, and no overlap at all returns the primary screen.
        /// </summary>
        public static Screen MostOverlap(Rectangle r) {
            Screen retval = Screen.PrimaryScreen;
            int maxOverlapArea = 0;

            foreach (Screen screen in Screen.AllScreens) {
                Rectangle bounds = screen.Bounds;
                Rectangle r2 = Rectangle.Intersect(bounds, r);
                int area = r2.Width * r2.Height;

                if (area > maxOverlapArea) {
                    maxOverlapArea = area;
                    retval = screen;
                }
            }

            return retval;
        }
    }
}
