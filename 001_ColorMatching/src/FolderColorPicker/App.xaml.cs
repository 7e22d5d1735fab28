/*
 * Sorts the command-line arguments into static state before the base startup runs: a valid
 * --color= value sets Color and HasColor, and each existing folder path is added to folderList;
 * measurements are handed to the tracker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using GoogleAnalytics.MeasurementProtocol;
using GoogleAnalytics.MeasurementProtocol.Measurements;

namespace FolderColorPicker
{
	/// <summary>
	/// Command line: the folders to colour, and an optional --color=VALUE (a colour name or #RRGGBB;
	/// Transparent restores the icon) that colours them at once.
	/// </summary>
	public partial class App : Application
	{
		private const string ColorOption = "--color=";

		public static List<string> folderList = new List<string>();
		public static bool HasColor;
		public static Color Color;

		public FileVersionInfo AppInfo { get; } = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

		public MeasurementTracker GoogleTracker { get; } = new MeasurementTracker();

		public bool TrackMeasurement(IMeasurement measurement)
		{
			return GoogleTracker.Track(measurement);
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			foreach (string arg in e.Args)
			{
				if (arg.StartsWith(ColorOption, StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						// "--color=#FF0000" yields "#FF0000" after the prefix. If parsing throws,
						// the argument is ignored and HasColor keeps its earlier value; a later
						// valid option overrides an earlier one.
						Color = ColorTranslator.FromHtml(arg.Substring(ColorOption.Length));
						HasColor = true;
					}
					catch (Exception)
					{
					}
				}
				else if (Directory.Exists(arg))
				{
					// Arguments that are neither the option nor an existing directory are dropped.
					folderList.Add(arg);
				}
			}
			base.OnStartup(e);
		}
	}
}
