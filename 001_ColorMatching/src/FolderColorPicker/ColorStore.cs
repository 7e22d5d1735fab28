using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FolderColorPicker
{
	/// <summary>
	/// Keeps the colours in a text file under the user's application-data folder, one colour a line:
	/// its ARGB value in hex, a space, its name.
	/// </summary>
	public sealed class ColorStore : IColorStore
	{
		private static readonly string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FolderColorPicker", "colors.txt");

		public List<ColorData> Load()
		{
			if (!File.Exists(FilePath)) return null;
			return File.ReadAllLines(FilePath).Where(line => line.Length > 9).Select(line => new ColorData
			{
				Name = line.Substring(9),
				AssignedColor = Color.FromArgb(int.Parse(line.Substring(0, 8), NumberStyles.AllowHexSpecifier))
			}).ToList();
		}

		public void Save(IEnumerable<ColorData> colors)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllLines(FilePath, colors.Select(color => color.AssignedColor.ToArgb().ToString("X8") + " " + color.Name));
		}
	}
}
