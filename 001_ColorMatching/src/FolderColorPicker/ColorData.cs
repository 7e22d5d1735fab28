using System.Drawing;

namespace FolderColorPicker
{
	public sealed class ColorData
	{
		public string Name { get; set; }

		public Color AssignedColor { get; set; }

		/// <summary>
		/// Compares red, green and blue only, so Transparent counts as White.
		/// </summary>
		public static bool ColorsEquals(ColorData a, ColorData b)
		{
			return a.AssignedColor.R == b.AssignedColor.R && a.AssignedColor.G == b.AssignedColor.G && a.AssignedColor.B == b.AssignedColor.B;
		}
	}
}
