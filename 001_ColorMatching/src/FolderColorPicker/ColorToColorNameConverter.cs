using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using ColorMatching;

namespace FolderColorPicker
{
	public sealed class ColorToColorNameConverter : IValueConverter
	{
		private static readonly NearestColorFinder Finder = new NearestColorFinder();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Anything that is not a System.Drawing.Color, including null, shows as an empty
			// string.
			return value is Color color ? Finder.FindColorName(color) : "";
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only for one-way bindings; converting back always throws.
			throw new NotSupportedException();
		}
	}
}
