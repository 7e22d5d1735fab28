using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ColorMatching;

namespace FolderColorPicker
{
	/// <summary>
	/// Reads and writes a folder's icon through its desktop.ini. An icon key is the icon's file path
	/// (Name) and its index in that file (Version), as in "IconResource=path,index".
	/// </summary>
	public static class FolderIconService
	{
		private const string Section = "[.ShellClassInfo]";
		private const string IconResource = "IconResource";
		// The program's own line keeps the key the folder had before it was coloured. Its name holds
		// neither "IconResource=" nor "IconFile=", which MainWindow looks for.
		internal const string OriginalIcon = "OriginalIcon";
		private const string ColoredIconFileName = "folder-color.ico";
		private const string DefaultIconFileName = "folder.ico";

		public static CacheKey? ReadIconKey(string folder)
		{
			if (!Directory.Exists(folder)) return null;
			string[] lines = ReadDesktopIni(folder);
			string value = GetValue(lines, OriginalIcon) ?? GetValue(lines, IconResource);
			if (value == null) return GetDefaultIconKey();
			int comma = value.LastIndexOf(',');
			return new CacheKey
			{
				Name = Path.Combine(folder, comma < 0 ? value : value.Substring(0, comma)),
				Version = comma < 0 ? 0 : int.Parse(value.Substring(comma + 1))
			};
		}

		public static CacheKey GetDefaultIconKey()
		{
			return new CacheKey { Name = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultIconFileName), Version = 0 };
		}

		/// <summary>
		/// Reads an .ico file, where the index is always 0; a relative name is looked up beside the
		/// program.
		/// </summary>
		public static IconFile LoadIcon(string name, int version)
		{
			return IconFile.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
		}

		public static void SetFolderIcon(string folder, IconFile icon, CacheKey originalKey)
		{
			icon.Save(Path.Combine(folder, ColoredIconFileName));
			SetValue(folder, OriginalIcon, originalKey.Name + "," + originalKey.Version);
			SetValue(folder, IconResource, ColoredIconFileName + ",0");
		}

		public static bool SetFolderIcon(string folder, CacheKey key)
		{
			try
			{
				SetValue(folder, IconResource, key.Name + "," + key.Version);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Removes the folder's icon from desktop.ini; with deleteIcon, the icon file that it pointed
		/// at inside the folder is deleted too.
		/// </summary>
		public static void ResetFolderIcon(string folder, bool deleteIcon)
		{
			string value = GetValue(ReadDesktopIni(folder), IconResource);
			SetValue(folder, IconResource, null);
			SetValue(folder, OriginalIcon, null);
			if (deleteIcon && value != null)
			{
				string name = value.Split(',')[0];
				if (name == Path.GetFileName(name)) File.Delete(Path.Combine(folder, name));
			}
		}

		private static string[] ReadDesktopIni(string folder)
		{
			string path = Path.Combine(folder, "desktop.ini");
			return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
		}

		private static bool IsValue(string line, string name)
		{
			return line.TrimStart().StartsWith(name + "=", StringComparison.OrdinalIgnoreCase);
		}

		private static string GetValue(string[] lines, string name)
		{
			string line = lines.FirstOrDefault(l => IsValue(l, name));
			return line?.Substring(line.IndexOf('=') + 1).Trim();
		}

		/// <summary>
		/// Sets or, for a null value, removes a line of desktop.ini's [.ShellClassInfo] section.
		/// desktop.ini is deleted when nothing but section names is left.
		/// </summary>
		internal static void SetValue(string folder, string name, string value)
		{
			string path = Path.Combine(folder, "desktop.ini");
			List<string> lines = ReadDesktopIni(folder).Where(l => !IsValue(l, name)).ToList();
			if (value != null)
			{
				int section = lines.FindIndex(l => l.Trim().Equals(Section, StringComparison.OrdinalIgnoreCase));
				if (section < 0) lines.Insert(section = 0, Section);
				lines.Insert(section + 1, name + "=" + value);
			}
			// Windows refuses to overwrite a hidden system file.
			if (File.Exists(path)) File.SetAttributes(path, FileAttributes.Normal);
			if (lines.All(l => l.Trim().Length == 0 || l.Trim().StartsWith("[")))
			{
				File.Delete(path);
				return;
			}
			File.WriteAllLines(path, lines, Encoding.Unicode);
			// Windows reads desktop.ini only when it is hidden and system and its folder is system.
			File.SetAttributes(path, FileAttributes.Hidden | FileAttributes.System);
			File.SetAttributes(folder, File.GetAttributes(folder) | FileAttributes.System);
		}
	}
}
