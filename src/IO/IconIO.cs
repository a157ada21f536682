/*
 * Gets the icon the shell associates with a file. The native call returns an icon handle, a
 * managed clone is made from it, and the native handle is then destroyed, so the caller owns only
 * the clone and must dispose it.
 */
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

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static Icon ExtractAssociatedIcon(string filePath)
        {
            ushort index;
            IntPtr handle = ExtractAssociatedIcon(IntPtr.Zero, filePath, out index);
            // FromHandle does not own the handle: keep a copy and destroy the handle
            Icon icon = (Icon)Icon.FromHandle(handle).Clone();
            DestroyIcon(handle);
            return icon;
        }
    }
}
