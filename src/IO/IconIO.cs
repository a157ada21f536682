using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Quarelix.Core.IO
{
    public static class IconIO
    {
        [DllImport("shell32.dll", EntryPoint = "ExtractAssociatedIcon")]
        private static extern IntPtr ExtractAssociatedIcon(
            IntPtr hInst,
            string lpIconPath,
            out ushort lpiIcon);

        public static Icon ExtractAssociatedIcon(string filePath)
        {
            ushort index;
            IntPtr handle = ExtractAssociatedIcon(IntPtr.Zero, filePath, out index);
            Icon icon = Icon.FromHandle(handle);
            return icon;
        }
    }
}
