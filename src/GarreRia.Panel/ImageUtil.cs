using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GarreRia.Panel;

/// <summary>
/// Converts whatever the editor gave us into what the server wants: a JPEG, no more than 4096
/// pixels on the long side.
/// </summary>
public static class ImageUtil
{
    public const int MaxLongSide = 4096;

    /// <param name="source">PNG or JPEG bytes, exactly as captured.</param>
    /// <returns>JPEG bytes ready to upload.</returns>
    public static byte[] ToUploadJpeg(byte[] source, out int width, out int height)
    {
        BitmapSource decoded = Decode(source);

        BitmapSource scaled = decoded;
        int longSide = Math.Max(decoded.PixelWidth, decoded.PixelHeight);
        // A long side of exactly 4096 is left unscaled.
        if (longSide > MaxLongSide)
        {
            // One factor for both axes keeps the aspect ratio: 8192×6000 gives 0.5 and becomes
            // 4096×3000.
            double factor = MaxLongSide / (double)longSide;
            scaled = new TransformedBitmap(decoded,
                new ScaleTransform(factor, factor));
        }

        // JPEG has no alpha; flattening onto white keeps transparent layers legible.
        if (scaled.Format != PixelFormats.Bgr24 &&
            scaled.Format != PixelFormats.Bgr32)
            scaled = Flatten(scaled);

        width = scaled.PixelWidth;
        height = scaled.PixelHeight;

        var encoder = new JpegBitmapEncoder { QualityLevel = 90 };
        encoder.Frames.Add(BitmapFrame.Create(scaled));
        using var ms = new MemoryStream();
        encoder.Save(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Decodes image bytes from a stream, fully loaded and frozen.
    /// </summary>
    public static BitmapSource Decode(byte[] data)
    {
        var bitmap = new BitmapImage();
        using (var ms = new MemoryStream(data))
        {
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;   // lets the caller dispose the stream
            bitmap.StreamSource = ms;
            bitmap.EndInit();
        }
        // Freezing works only because OnLoad already read every pixel; the frozen bitmap can then
        // be shared across threads.
        bitmap.Freeze();
        return bitmap;
    }

    private static BitmapSource Flatten(BitmapSource src)
    {
        var visual = new DrawingVisual();
        using (DrawingContext dc = visual.RenderOpen())
        {
            var rect = new Rect(0, 0, src.PixelWidth, src.PixelHeight);
            // White goes down first so transparent pixels blend onto it rather than onto black.
            dc.DrawRectangle(Brushes.White, null, rect);
            dc.DrawImage(src, rect);
        }
        // At 96 DPI one device-independent unit is one pixel, so the pixel-sized rect fills the
        // target exactly.
        var target = new RenderTargetBitmap(
            src.PixelWidth, src.PixelHeight, 96, 96,
            PixelFormats.Pbgra32);
        target.Render(visual);

        // By now every pixel is opaque, so dropping the alpha channel loses nothing.
        var converted = new FormatConvertedBitmap(target, PixelFormats.Bgr24,
            null, 0);
        converted.Freeze();
        return converted;
    }
}
