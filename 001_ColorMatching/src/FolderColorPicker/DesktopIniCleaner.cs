namespace FolderColorPicker
{
	/// <summary>
	/// Removes the program's own line from a folder's desktop.ini.
	/// </summary>
	public sealed class DesktopIniCleaner
	{
		public static readonly DesktopIniCleaner Instance = new DesktopIniCleaner();

		private DesktopIniCleaner()
		{
		}

		public void Clean(string folder)
		{
			FolderIconService.SetValue(folder, FolderIconService.OriginalIcon, null);
		}
	}
}
