/*
 * Captures the rectangle covering the monitor each application window is on, saves it as an image
 * in a new temporary file and returns that file's path, or null when anything throws.
 */
using Norrorel.Framework.Frontend.Interfaces.Other;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace Norrorel.Framework.Frontend.WpfControls.Behaviors;

public class ScreenshotProvider : IScreenshotProvider
{
    public string CaptureScreenToDisk()
    {
        try
        {
            var windows = System.Windows.Application.Current.Windows.OfType<Window>();
            // Starts as an empty rectangle, which the first screen's bounds replace.
            Rectangle region = new();

            foreach (var window in windows)
            {
                var x = new WindowInteropHelper(window);
                var s = Screen.FromHandle(x.Handle);
                // Example: windows on monitors at (0,0,1920,1080) and (1920,0,1920,1080) give a
                // union of 3840×1080 at the origin.
                region = region.IsEmpty ? s.Bounds : Rectangle.Union(region, s.Bounds);
            }

            using (Bitmap bitmap = new(region.Width, region.Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.CopyFromScreen(region.X, region.Y, 0, 0, bitmap.Size, CopyPixelOperation.SourceCopy);
                    var path = Path.GetTempFileName();
                    bitmap.Save(path);
                    return path;
                }
            }
        }
        catch
        {
            // With no windows the region stays empty and the zero-sized Bitmap throws, so this
            // path is taken too.
            return default!;
        }
    }
}
