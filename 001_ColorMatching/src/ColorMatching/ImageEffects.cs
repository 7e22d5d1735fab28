/*
 * Recolors the frames of an icon and converts GDI+ pixel formats to WPF ones. TintAll turns each
 * frame into a bitmap, hands it to TintBitmap and gathers the results in a new IconFile under the
 * same name. TintBitmap copies the bitmap, locks its bits into a managed array, sets each 24- or
 * 32-bit pixel through TintPixel and writes the array back.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace ColorMatching
{
  public static class ImageEffects
  {
    public static IconFile TintAll(
      IconFile icon,
      System.Drawing.Color color)
    {
      IconFile tinted = new IconFile(icon.Name);
      foreach (IconFrame frame in icon)
      {
        // Only frames whose bitmap keeps the frame's own pixel format are tinted; the rest are
        // left out of the result, as is any frame whose tinting throws ImageException.
        System.Drawing.Bitmap bitmap = frame.Icon.ToBitmap();
        if (bitmap.PixelFormat == frame.PixelFormat)
        {
          try
          {
            tinted.Add(ImageEffects.TintBitmap(bitmap, color));
          }
          catch (ImageException)
          {
          }
        }
        // Disposed for each frame; the tinted bitmap added above is a separate clone, so it stays
        // usable.
        bitmap.Dispose();
      }
      return tinted;
    }

    public static System.Drawing.Bitmap TintBitmap(
      System.Drawing.Bitmap source,
      System.Drawing.Color color)
    {
      // All writes go to this copy, so the source bitmap is left as it was.
      System.Drawing.Bitmap clone = source.Clone() as System.Drawing.Bitmap;
      BitmapData bitmapdata = clone.LockBits(new System.Drawing.Rectangle(0, 0, clone.Width, clone.Height), ImageLockMode.ReadWrite, clone.PixelFormat);
      IntPtr scan0 = bitmapdata.Scan0;
      int bytesPerPixel = ImageEffects.GetBytesPerPixel(bitmapdata.PixelFormat);
      // Two-byte and unrecognised formats (-1) skip the loop and come back as an unaltered copy.
      if (bytesPerPixel >= 3)
      {
        // Stride * Height includes each row's padding bytes, so the whole locked buffer is copied.
        int length = bitmapdata.Stride * clone.Height;
        byte[] pixels = new byte[length];
        Marshal.Copy(scan0, pixels, 0, length);
        int index = 0;
        while (index < length)
        {
          // Bytes lie in blue, green, red order, so index + 2 is red; 48- and 64-bit pixels are
          // stepped over unchanged.
          if (bytesPerPixel == 3 || bytesPerPixel == 4)
            ImageEffects.TintPixel(ref pixels[index + 2], ref pixels[index + 1], ref pixels[index], color);
          // E.g. Width 5 at 3 bytes per pixel gives Stride 16: index runs 0, 3, ..., 12, then 15,
          // which is past the last pixel start 12, so it jumps to 16.
          index += bytesPerPixel;
          // The padding after a row's last pixel is skipped, so the next row starts at a multiple
          // of Stride.
          if (index % bitmapdata.Stride > (clone.Width - 1) * bytesPerPixel)
            index += bitmapdata.Stride - index % bitmapdata.Stride;
        }
        // The array must be written back before UnlockBits, or the tint never reaches the clone.
        Marshal.Copy(pixels, 0, scan0, length);
      }
      clone.UnlockBits(bitmapdata);
      return clone;
    }

    private static void TintPixel(
      ref byte red,
      ref byte green,
      ref byte blue,
      System.Drawing.Color color)
    {
      // The weights sum to 0.99, so white gives 0.99; tinting it with (200, 100, 0) yields (198,
      // 99, 0), black stays black and alpha is untouched.
      double brightness = (red * 0.21 + green * 0.71 + blue * 0.07) / 255.0;
      red = (byte) (brightness * color.R);
      green = (byte) (brightness * color.G);
      blue = (byte) (brightness * color.B);
    }

    private static void BlendPixel(
      ref byte red,
      ref byte green,
      ref byte blue,
      System.Drawing.Color color)
    {
      // Lays the color over the pixel: each channel becomes c + p * (255 - c) / 255, e.g. c = 100
      // maps p = 0 to 100 and p = 255 to 255, so a byte never overflows.
      double num1 = (double) byte.MaxValue;
      byte r = color.R;
      byte g = color.G;
      byte b = color.B;
      double num2 = num1 - (double) r;
      double num3 = num1 - (double) g;
      double num4 = num1 - (double) b;
      red = (byte) ((int) r + (int) (byte) ((double) red * num2 / num1));
      green = (byte) ((int) g + (int) (byte) ((double) green * num3 / num1));
      blue = (byte) ((int) b + (int) (byte) ((double) blue * num4 / num1));
    }

    /// <summary>
    /// Returns -1 for indexed and any unlisted format, which TintBitmap then leaves as is.
    /// </summary>
    private static int GetBytesPerPixel(
      System.Drawing.Imaging.PixelFormat pixelFormat)
    {
      switch (pixelFormat)
      {
        case System.Drawing.Imaging.PixelFormat.Format16bppGrayScale:
        case System.Drawing.Imaging.PixelFormat.Format16bppRgb555:
        case System.Drawing.Imaging.PixelFormat.Format16bppRgb565:
        case System.Drawing.Imaging.PixelFormat.Format16bppArgb1555:
          return 2;
        case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
          return 3;
        case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
        case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
        case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
          return 4;
        case System.Drawing.Imaging.PixelFormat.Format48bppRgb:
          return 6;
        case System.Drawing.Imaging.PixelFormat.Format64bppPArgb:
        case System.Drawing.Imaging.PixelFormat.Format64bppArgb:
          return 8;
        default:
          return -1;
      }
    }

    /// <summary>
    /// Unlisted formats, such as Format16bppArgb1555, map to PixelFormats.Default.
    /// </summary>
    public static System.Windows.Media.PixelFormat ToWpfPixelFormat(
      System.Drawing.Imaging.PixelFormat pixelFormat)
    {
      switch (pixelFormat)
      {
        case System.Drawing.Imaging.PixelFormat.Format16bppGrayScale:
          return PixelFormats.Gray16;
        case System.Drawing.Imaging.PixelFormat.Format16bppRgb555:
          return PixelFormats.Bgr555;
        case System.Drawing.Imaging.PixelFormat.Format16bppRgb565:
          return PixelFormats.Bgr565;
        case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
          return PixelFormats.Bgr24;
        case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
          return PixelFormats.Bgr32;
        case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
          return PixelFormats.Pbgra32;
        case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
          return PixelFormats.Bgra32;
        case System.Drawing.Imaging.PixelFormat.Format1bppIndexed:
          return PixelFormats.Indexed1;
        case System.Drawing.Imaging.PixelFormat.Format4bppIndexed:
          return PixelFormats.Indexed4;
        case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
          return PixelFormats.Indexed8;
        case System.Drawing.Imaging.PixelFormat.Format48bppRgb:
          return PixelFormats.Rgb48;
        case System.Drawing.Imaging.PixelFormat.Format64bppArgb:
          return PixelFormats.Rgba64;
        case System.Drawing.Imaging.PixelFormat.Format64bppPArgb:
          return PixelFormats.Prgba64;
        default:
          return PixelFormats.Default;
      }
    }
  }
}
