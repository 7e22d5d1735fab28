using System.Drawing;
using System.Drawing.Imaging;

namespace ColorMatching
{
  /// <summary>
  /// One image of an icon; PixelFormat is the format the frame declares, which can differ from
  /// the format of Icon.ToBitmap().
  /// </summary>
  public sealed class IconFrame
  {
    internal IconFrame(Bitmap bitmap, PixelFormat pixelFormat)
    {
      this.Bitmap = bitmap;
      this.PixelFormat = pixelFormat;
      this.Icon = Icon.FromHandle(bitmap.GetHicon());
    }

    internal Bitmap Bitmap { get; }

    public Icon Icon { get; }

    public PixelFormat PixelFormat { get; }

    public Size Size
    {
      get { return this.Bitmap.Size; }
    }

    public int ColorDepth
    {
      get { return Image.GetPixelFormatSize(this.PixelFormat); }
    }
  }
}
