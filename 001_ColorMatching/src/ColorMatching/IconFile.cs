using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ColorMatching
{
  /// <summary>
  /// A multi-size icon, read from and written to .ico files. Frames are written as PNG images;
  /// PNG entries are read as bitmaps and BMP entries through System.Drawing.Icon.
  /// </summary>
  public sealed class IconFile : IEnumerable<IconFrame>
  {
    /// <summary>
    /// The .ico directory stores width and height in one byte each, with 0 meaning 256, so 256 is
    /// the largest size a frame can declare.
    /// </summary>
    private const int MaxSize = 256;
    private readonly List<IconFrame> frames = new List<IconFrame>();

    public IconFile(string name)
    {
      this.Name = name;
    }

    public string Name { get; }

    public IconFrame Add(Bitmap bitmap)
    {
      return this.Add(bitmap, bitmap.PixelFormat);
    }

    /// <summary>
    /// Keeps the pixel format derived from the file's bit count, which can differ from the decoded
    /// bitmap's own format. A frame over 256 in either dimension throws and is not added.
    /// </summary>
    private IconFrame Add(Bitmap bitmap, PixelFormat pixelFormat)
    {
      if (bitmap.Width > MaxSize || bitmap.Height > MaxSize)
        throw new ImageException($"An icon frame is at most {MaxSize} pixels, not {bitmap.Width}x{bitmap.Height}.");
      IconFrame frame = new IconFrame(bitmap, pixelFormat);
      this.frames.Add(frame);
      return frame;
    }

    public static IconFile Load(string path)
    {
      IconFile icon = new IconFile(path);
      byte[] data = File.ReadAllBytes(path);
      using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
      {
        // Skips the reserved and type words of the 6-byte header; the frame count follows as a
        // little-endian 16-bit value.
        reader.ReadBytes(4);
        int count = reader.ReadUInt16();
        for (int i = 0; i < count; i++)
        {
          // Each directory entry is 16 bytes; bit count is at bytes 6-7, image length at 8-11,
          // image offset at 12-15.
          byte[] entry = reader.ReadBytes(16);
          int bitCount = entry[6] | entry[7] << 8;
          int length = BitConverter.ToInt32(entry, 8);
          int offset = BitConverter.ToInt32(entry, 12);
          Bitmap bitmap;
          // PNG entries start with the signature byte 0x89 followed by "PNG".
          if (data[offset] == 0x89 && data[offset + 1] == (byte) 'P')
          {
            bitmap = new Bitmap(new MemoryStream(data, offset, length));
          }
          else
          {
            // A BMP entry is rewrapped as a one-frame .ico so System.Drawing.Icon can parse it: a
            // header with count 1, the entry's first 12 bytes, then a new offset.
            MemoryStream single = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(single);
            writer.Write(new byte[] { 0, 0, 1, 0, 1, 0 });
            writer.Write(entry, 0, 12);
            // Written as a 32-bit int, ending the 16-byte entry; 22 is 6 header bytes plus 16
            // entry bytes, so the image data follows directly.
            writer.Write(22);
            writer.Write(data, offset, length);
            single.Position = 0;
            bitmap = new Icon(single).ToBitmap();
          }
          icon.Add(bitmap, IconFile.ToPixelFormat(bitCount));
        }
      }
      // A file with a frame count of 0 is rejected rather than giving an empty icon.
      if (icon.frames.Count == 0)
        throw new ImageException("No icon frame in " + path);
      return icon;
    }

    public void Save(string path)
    {
      List<byte[]> images = new List<byte[]>();
      foreach (IconFrame frame in this.frames)
      {
        MemoryStream png = new MemoryStream();
        frame.Bitmap.Save(png, ImageFormat.Png);
        images.Add(png.ToArray());
      }
      using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
      {
        writer.Write(new byte[] { 0, 0, 1, 0 });
        writer.Write((ushort) this.frames.Count);
        // Images follow the header and all entries; for 3 frames the first image starts at 6 + 16
        // * 3 = 54.
        int offset = 6 + 16 * this.frames.Count;
        for (int i = 0; i < this.frames.Count; i++)
        {
          IconFrame frame = this.frames[i];
          // A width or height of 256 is written as 0.
          writer.Write((byte) frame.Size.Width);
          writer.Write((byte) frame.Size.Height);
          // Colour count and reserved byte are 0, and planes are 1.
          writer.Write((ushort) 0);
          writer.Write((ushort) 1);
          writer.Write((ushort) frame.ColorDepth);
          writer.Write(images[i].Length);
          writer.Write(offset);
          offset += images[i].Length;
        }
        foreach (byte[] image in images)
          writer.Write(image);
      }
    }

    /// <summary>
    /// Any bit count other than 1, 4, 8, 16 or 24, including 32, maps to 32-bit ARGB.
    /// </summary>
    private static PixelFormat ToPixelFormat(int bitCount)
    {
      switch (bitCount)
      {
        case 1:
          return PixelFormat.Format1bppIndexed;
        case 4:
          return PixelFormat.Format4bppIndexed;
        case 8:
          return PixelFormat.Format8bppIndexed;
        case 16:
          return PixelFormat.Format16bppRgb555;
        case 24:
          return PixelFormat.Format24bppRgb;
        default:
          return PixelFormat.Format32bppArgb;
      }
    }

    public IEnumerator<IconFrame> GetEnumerator()
    {
      return this.frames.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }
  }
}
