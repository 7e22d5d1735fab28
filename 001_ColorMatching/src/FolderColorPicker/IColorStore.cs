using System.Collections.Generic;

namespace FolderColorPicker
{
	public interface IColorStore
	{
		/// <summary>
		/// The saved colours, or null when none are saved.
		/// </summary>
		List<ColorData> Load();

		void Save(IEnumerable<ColorData> colors);
	}
}
