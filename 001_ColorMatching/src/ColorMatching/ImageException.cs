using System;

namespace ColorMatching
{
  /// <summary>
  /// Thrown when an icon frame is too large or an icon file has no frames.
  /// </summary>
  public class ImageException : Exception
  {
    public ImageException(string message)
      : base(message)
    {
    }
  }
}
