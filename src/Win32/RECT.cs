using System.Drawing;
using System.Runtime.InteropServices;

namespace Quarelix.Core.Win32 {

    /// <summary>
    /// The Win32 RECT structure: the left, top, right and bottom edges of a window, in that order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public int X { get { return Left; } }
        public int Y { get { return Top; } }
        public int Width { get { return Right - Left; } }
        public int Height { get { return Bottom - Top; } }

        /// <summary>Moves the rectangle to a new top-left corner and keeps its size.</summary>
        public Point Location {
            get { return new Point(Left, Top); }
            set {
                int width = Width;
                int height = Height;
                Left = value.X;
                Top = value.Y;
                Right = Left + width;
                Bottom = Top + height;
            }
        }

        public static explicit operator Rectangle(RECT r) {
            return new Rectangle(r.Left, r.Top, r.Width, r.Height);
        }
    }
}
