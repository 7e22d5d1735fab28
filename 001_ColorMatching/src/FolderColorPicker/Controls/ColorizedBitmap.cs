using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ColorMatching;
using Color = System.Drawing.Color;

namespace FolderColorPicker.Controls
{
	/// <summary>
	/// Shows OriginalBitmap tinted with Color.
	/// </summary>
	public class ColorizedBitmap : System.Windows.Controls.Image
	{
		/// <summary>
		/// Changing Color re-renders the image through this callback; the default is White.
		/// </summary>
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorizedBitmap),
			new PropertyMetadata(Color.White, (d, e) => ((ColorizedBitmap)d).UpdateSource()));

		private Bitmap _originalBitmap;

		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		public Bitmap OriginalBitmap
		{
			get { return _originalBitmap; }
			set
			{
				// Any assignment re-renders, even of the same bitmap; null clears Source.
				_originalBitmap = value;
				UpdateSource();
			}
		}

		private void UpdateSource()
		{
			Source = _originalBitmap == null ? null : ToImageSource(ImageEffects.TintBitmap(_originalBitmap, Color));
		}

		/// <summary>
		/// OnLoad decodes the whole PNG stream when the frame is created, so the image does not
		/// depend on reading the stream later.
		/// </summary>
		internal static ImageSource ToImageSource(Bitmap bitmap)
		{
			var stream = new MemoryStream();
			bitmap.Save(stream, ImageFormat.Png);
			stream.Position = 0;
			return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
		}
	}
}
