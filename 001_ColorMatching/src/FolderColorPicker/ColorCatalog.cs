using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace FolderColorPicker
{
	/// <summary>
	/// The colours the panel offers: the saved ones, else a few defaults. Every change is saved.
	/// </summary>
	public static class ColorCatalog
	{
		private static readonly IColorStore Store = new ColorStore();

		public static ObservableCollection<ColorData> CurrentColors { get; } = Load();

		private static ObservableCollection<ColorData> Load()
		{
			// When the store returns null, six defaults are used, each named by its Color.Name.
			var colors = new ObservableCollection<ColorData>(Store.Load() ?? new[] { Color.Red, Color.Orange, Color.Yellow, Color.Green, Color.Blue, Color.Purple }
				.Select(color => new ColorData { Name = color.Name, AssignedColor = color }).ToList());
			// Saves the whole list on every add, remove, move or replace; editing a ColorData's
			// properties raises no CollectionChanged and is not saved here.
			colors.CollectionChanged += (sender, e) => Store.Save(colors);
			return colors;
		}

		public static bool ContainsColorName(this ObservableCollection<ColorData> colors, string name)
		{
			// Names match regardless of case, using the current culture.
			return colors.Any(color => string.Equals(color.Name, name, StringComparison.CurrentCultureIgnoreCase));
		}
	}
}
