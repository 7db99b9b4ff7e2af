namespace CADImport.Extensions.WinApiModule
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Device metrics in the shape of gdi32 GetDeviceCaps, read through System.Drawing so that
    /// they also work under Mono. The index is a <see cref="DeviceCap"/> value.
    /// </summary>
    internal static class GDIApi
    {
        /// <summary>
        /// Returns the device capability <paramref name="index"/> of the device behind
        /// <paramref name="hdc"/>; when that device cannot be opened, the screen is measured.
        /// Sizes are in millimetres, resolutions in pixels; an unknown index gives 0.
        /// </summary>
        internal static int GetDeviceCaps(IntPtr hdc, int index)
        {
            float dpiX, dpiY;
            RectangleF bounds;
            Graphics g = OpenDevice(hdc);
            try
            {
                dpiX = g.DpiX;
                dpiY = g.DpiY;
                bounds = g.VisibleClipBounds;
            }
            finally
            {
                g.Dispose();
            }
            int horzRes = (int)bounds.Width, vertRes = (int)bounds.Height;
            if (hdc == IntPtr.Zero || horzRes <= 1 || vertRes <= 1)
            {
                // A display (or memory) context reports the whole screen, as in GDI.
                try
                {
                    Rectangle screen = Screen.PrimaryScreen.Bounds;
                    horzRes = screen.Width;
                    vertRes = screen.Height;
                }
                catch (Exception)
                {
                }
            }
            switch ((DeviceCap)index)
            {
                case DeviceCap.HORZSIZE:
                    return (int)Math.Round(horzRes * 25.4 / dpiX);
                case DeviceCap.VERTSIZE:
                    return (int)Math.Round(vertRes * 25.4 / dpiY);
                case DeviceCap.HORZRES:
                case DeviceCap.PHYSICALWIDTH:
                    return horzRes;
                case DeviceCap.VERTRES:
                case DeviceCap.PHYSICALHEIGHT:
                    return vertRes;
                case DeviceCap.LOGPIXELSX:
                    return (int)Math.Round(dpiX);
                case DeviceCap.LOGPIXELSY:
                    return (int)Math.Round(dpiY);
                case DeviceCap.BITSPIXEL:
                    try
                    {
                        return Screen.PrimaryScreen.BitsPerPixel;
                    }
                    catch (Exception)
                    {
                        // No display: System.Drawing surfaces are 32 bits per pixel.
                        return 32;
                    }
                case DeviceCap.PLANES:
                    return 1;
                case DeviceCap.ASPECTX:
                    return (int)Math.Round(dpiX);
                case DeviceCap.ASPECTY:
                    return (int)Math.Round(dpiY);
                case DeviceCap.ASPECTXY:
                    return (int)Math.Round(Math.Sqrt(dpiX * dpiX + dpiY * dpiY));
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A Graphics on the device of <paramref name="hdc"/>, else on the screen; where the
        /// device can't be opened, and off Windows (Mono crashes on a Graphics made from a
        /// metafile's or the screen's device context), on a bitmap (96 dpi).
        /// </summary>
        private static Graphics OpenDevice(IntPtr hdc)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                try
                {
                    return hdc != IntPtr.Zero ? Graphics.FromHdc(hdc) : Graphics.FromHwnd(IntPtr.Zero);
                }
                catch (Exception)
                {
                }
            }
            return Graphics.FromImage(new Bitmap(1, 1));
        }
    }
}
