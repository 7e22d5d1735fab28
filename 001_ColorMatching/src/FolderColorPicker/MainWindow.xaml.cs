using System;
using System.Timers;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Threading;
using Common;
using ColorMatching;
using FolderColorPicker.Controls;
using GoogleAnalytics.MeasurementProtocol.Measurements;
using Color = System.Drawing.Color;

namespace FolderColorPicker
{
	public sealed partial class MainWindow : Window, INotifyPropertyChanged
	{
		// Windows API Shell and Refresh
		[DllImport("user32", EntryPoint = "FindWindow")]
		private static extern IntPtr FindWindow(String lpClassName, String lpWindowName);

		[DllImport("user32", EntryPoint = "FindWindowEx")]
		private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, String lpszClass, String lpszWindow);

		[DllImport("Shell32.dll", CharSet = CharSet.Auto)]
		private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2); 

		[DllImport("user32", EntryPoint = "PostMessage")]
		private static extern int PostMessage(IntPtr hWnd,int wMsg,IntPtr wParam,IntPtr lParam);

		private string _folderPath;
		private string _iniIconPath = String.Empty;
		private IconFile _folderIcon;
		private CacheKey? _iconKey;
		private bool _hasCustomIcon;
		private bool _isAppLoaded;
		private bool _closeAppOnce = true;
		private Bitmap _originalBitmap = null;
		private System.Diagnostics.FileVersionInfo _appInfo;
		private IColorStore _colorStore;
		private ImageSource _appIconSource;
		private Timer _closeAppTimer;
		private Common.TweetForm _twForm;

		public event PropertyChangedEventHandler PropertyChanged;

		public ImageSource ApplicationIcon
		{
			get { return _appIconSource; }
			set
			{
				_appIconSource = value;
				OnPropertyChanged("ApplicationIcon");
			}
		}

		public MainWindow()
		{
			InitializeComponent();
			DataContext = this;
			Loaded += MainWindow_Loaded;
			colorsPanel.ColorizingInvoked += ColorsPanel_ColorizingInvoked;

			// Version 6.1 and later; Vista (6.0) and XP (5.x) keep the default window icon.
			if (Environment.OSVersion.Version.Major > 5)
			{
				if (Environment.OSVersion.Version.Major > 6 || Environment.OSVersion.Version.Minor > 0)
				{
					Icon = BitmapFrame.Create(new Uri("pack://application:,,,/folder-colorizer.ico", UriKind.RelativeOrAbsolute));
					if (Application.Current.MainWindow != null)
					{
						ApplicationIcon = Application.Current.MainWindow.Icon;
					}
				}
			}

			BindingOperations.SetBinding(colorNameInput, TextBox.TextProperty,
				new Binding { Source = colorPicker, Path = new PropertyPath("SelectedColor"), Converter = (IValueConverter)colorNameInput.FindResource("ColorToColorNameConverter"), Mode = BindingMode.OneWay });
			
			AddDefaultColors();

			// The window can open with no folders selected; only the colour-management UI is
			// active then.
			if (App.folderList == null) return;
			if (App.folderList.Count <= 0) return;

			// The first folder may show the tweet form. Later folders pass initMultipleLookup so
			// it opens at most once per batch.
			var count = 0;
			foreach (string folderPath in App.folderList)
			{
				_folderPath = folderPath;

				AttemptReadDefaultColorIcon();
				ParseDefaultDirIconConfig();

				// Color folder
				ApplyFolderColor(noDialogs: false, initMultipleLookup: (count > 0));

				count++;
			}
		}

		public void RefreshDesktopIcons()
		{
			const int wmKeyDown = 0x0100;
			const int wmKeyUp = 0x0101;
			const int vkF5 = 0x74;

			// Finds the desktop's list view under Progman and SHELLDLL_DefView; if any step fails
			// the handle is zero and the posted messages go nowhere.
			IntPtr desktopListView = FindWindowEx(FindWindowEx(FindWindow("Progman", "Program Manager"), IntPtr.Zero, "SHELLDLL_DefView", null), IntPtr.Zero, "SysListView32", null);
			PostMessage(desktopListView, wmKeyDown, new IntPtr(vkF5), IntPtr.Zero);
			// This lParam sets the high bit, which marks the message as a key release, so the
			// desktop gets a full F5 press and refreshes its icons.
			PostMessage(desktopListView, wmKeyUp, new IntPtr(vkF5), new IntPtr(int.MinValue));
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			_appInfo = ((App) Application.Current).AppInfo;
			_colorStore = new ColorStore();

			var colorCount = colorsPanel.AssociatedColorsCollection.Count;
			// The hint is shown only while the colour list is empty. It is updated again on each
			// collection change.
			emptyColorsHint.Visibility = (colorCount == 0)
				? Visibility.Visible
				: Visibility.Collapsed;

			colorsPanel.AssociatedColorsCollection.CollectionChanged += HandleAssociatedColorsCollectionChanged;
		}

		private void HandleAssociatedColorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			var colorCount = colorsPanel.AssociatedColorsCollection.Count;
			emptyColorsHint.Visibility = (colorCount == 0)
				? Visibility.Visible
				: Visibility.Collapsed;
		}

		private void ParseDefaultDirIconConfig()
		{
			// The previous folder's path is cleared, so a folder without a readable icon line has
			// none.
			_iniIconPath = String.Empty;
			if (!File.Exists(_folderPath + "\\desktop.ini")) return; // Stop if desktop.ini doesn't exist
			try
			{
				string rawConfig = File.ReadAllText(_folderPath + "\\desktop.ini"); // Raw content of desktop.ini file
				// IconResource is searched first and IconFile is only a fallback. The match is
				// case-insensitive, but the substring is cut from the original text so its casing
				// is kept.
				int iconResSectLoc = rawConfig.ToLower().IndexOf("iconresource=");
				if (iconResSectLoc == -1)
				{
					iconResSectLoc = rawConfig.ToLower().IndexOf("iconfile="); // If not found, try other usecase
				}

				if (iconResSectLoc >= 0)
				{
					int equalCharLoc = rawConfig.ToLower().IndexOf("=", iconResSectLoc);
					int lineEnd = rawConfig.IndexOf('\n', equalCharLoc);
					// The last "ico" of the line is the extension, so a folder such as "Icons" on the
					// path does not cut it short.
					int iconSectPosEnd = rawConfig.ToLower().LastIndexOf("ico", lineEnd < 0 ? rawConfig.Length - 1 : lineEnd);
					// Length is measured from just past '=' through the two characters after
					// "ico", so the text runs to the end of the extension. For
					// "IconResource=a.ico" the '=' is at 12 and "ico" at 15, giving 15-12+2 = 5
					// chars, "a.ico". If no "ico" follows '=' on that line, the length goes
					// negative and the exception is swallowed, leaving _iniIconPath empty.
					_iniIconPath = rawConfig.Substring(equalCharLoc + 1, iconSectPosEnd - equalCharLoc + 2);
				}
			}
			catch { } // Ignore if failed to parse config
		}

		private void AddDefaultColors()
		{
			colorsPanel.AssociatedColorsCollection = ColorCatalog.CurrentColors;
		}

		// Reads the default Folder Icon in the current folder
		private void AttemptReadDefaultColorIcon()
		{
			_iconKey = FolderIconService.ReadIconKey(_folderPath);

			if (_iconKey.HasValue)
			{
				// Any icon key other than the default one means the folder already had a custom
				// icon. Resetting then restores that key and removes the generated files instead
				// of applying the default reset.
				_hasCustomIcon = _iconKey != FolderIconService.GetDefaultIconKey();

				try
				{
					_folderIcon = FolderIconService.LoadIcon(_iconKey.Value.Name, _iconKey.Value.Version);
				}
				catch { _folderIcon = null; } // A folder whose icon cannot be read is not coloured

				if (_folderIcon != null)
				{
					// Returns null when the icon has no 256-pixel frame, and the preview then stays
					// as it was.
					IconFrame iconFolder = Get256PixelFrame(_folderIcon);
					if (iconFolder == null) return;
					_originalBitmap = iconFolder.Icon.ToBitmap();
					ConvertTo32bppBitmap(_originalBitmap);
					colorsPanel.OriginalFolderIconBitmap = ResizeBitmap(_originalBitmap, 64, 64);
					colorizedBitmap.OriginalBitmap = ResizeBitmap(_originalBitmap, 96, 96);
				}
			}
		}

		private void ApplyFolderColor(bool noDialogs, bool initMultipleLookup)
		{
			if (_iconKey.HasValue)
			{
				if (App.HasColor)
				{
					IconFile icon = _folderIcon;
					if (App.Color != Color.Transparent && icon != null)
					{
						// chose color
						icon = GetFolderIconResourceByColor(_folderIcon, App.Color);
						FolderIconService.SetFolderIcon(_folderPath, icon, _iconKey.Value);
					}
					else if (App.Color == Color.Transparent)
					{
						// reset/cancel
						if (_hasCustomIcon)
						{
							FolderIconService.SetFolderIcon(_folderPath, _iconKey.Value);
							DesktopIniCleaner.Instance.Clean(_folderPath);
							RemoveDesktopIni(_folderPath);
						}
						else
						{
							FolderIconService.ResetFolderIcon(_folderPath, true);
						}
					}
					if (!noDialogs)
					{
						// The window is hidden rather than closed so the tweet form can take over.
						// Closing that form then closes this window.
						_isAppLoaded = true;
						Hide();
						if (FeatureToggles.IsEnabled((int)TweetSource.FolderColorizer + "_Tweet") && !initMultipleLookup)
						{
							_twForm = new TweetForm(Application.Current.MainWindow.Icon,
							TweetSource.FolderColorizer, null, ((App) Application.Current).AppInfo, ((App) Application.Current).GoogleTracker);
							_twForm.Closing += (sender, args) => OnClose();
							_twForm.Closed += (s, e) => Close();
							_twForm.Show();
						}
					}
					else
					{
						if (FeatureToggles.IsEnabled((int)TweetSource.FolderColorizer + "_Tweet") && !initMultipleLookup)
						{
							_twForm = new TweetForm(Application.Current.MainWindow.Icon,
							TweetSource.FolderColorizer, null, ((App) Application.Current).AppInfo, ((App) Application.Current).GoogleTracker);
							_twForm.Closing += (sender, args) => OnClose();
							_twForm.Closed += (s, e) => Close();
							_twForm.Show();
						}
					}
					_closeAppOnce = true;
					_closeAppTimer = new Timer()
					{
						Interval = 1200,
						AutoReset = false
					};
					// After a colour is applied, the shell is notified 1.2 s later. The timer is
					// one-shot because AutoReset is false.
					_closeAppTimer.Elapsed += (o, e) => OnClose();
					_closeAppTimer.Start();
				}
			}
		}

		private void RemoveDesktopIni(string directoryName)
		{
			try
			{
				string baseDir = System.IO.Path.GetFullPath(directoryName).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
				// _iniIconPath comes from desktop.ini, so it can contain ".." or a rooted path;
				// the full path must stay inside the folder before it is deleted.
				string iconPath = System.IO.Path.GetFullPath(directoryName + System.IO.Path.DirectorySeparatorChar + _iniIconPath);
				// baseDir ends with a separator so that a sibling folder such as "C:\ab" does not
				// pass a prefix check against "C:\a".
				// The restored icon itself is kept when the folder had never been coloured.
				if (!iconPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || iconPath.Equals(System.IO.Path.GetFullPath(_iconKey.Value.Name), StringComparison.OrdinalIgnoreCase)) return;
				File.Delete(iconPath);
			}
			catch { } // Ignore and go on, as the app is closing
		}

		private IconFile GetFolderIconResourceByColor(IconFile folderIconObj, Color color)
		{
			return ImageEffects.TintAll(folderIconObj, color);
		}

		private void ConvertTo32bppBitmap(Bitmap bitmap)
		{
			int width = bitmap.Width;
			int height = bitmap.Height;
			BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly,
			bitmap.PixelFormat);
			int stride = bitmapData.Stride;
			BitmapSource.Create(width, height, 96, 96, ImageEffects.ToWpfPixelFormat(bitmap.PixelFormat), null, bitmapData.Scan0, stride * height, stride);
			bitmap.UnlockBits(bitmapData);
		}

		private static Bitmap ResizeBitmap(Bitmap original, int width, int height)
		{
			// A new Bitmap defaults to 32bpp ARGB, so the result keeps alpha.
			Bitmap bmp = new Bitmap(width, height);
			Graphics g = Graphics.FromImage(bmp);

			try
			{
				g.DrawImage(original, 0, 0, width, height);
			}
			finally
			{
				if (g != null)
				{
					g.Dispose();
				}
			}

			return bmp;
		}

		private void OnClose()
		{
			// The shell notification is sent only on the first call after each colouring. OnClose
			// can be reached from both the tweet form's Closing event and the timer, and the timer
			// runs on a thread-pool thread.
			if (_closeAppOnce)
			{
				const uint shcneAssocChanged = 0x08000000;
				const uint shcnfFlush = 0x00001000;
				SHChangeNotify(unchecked((int)shcneAssocChanged), unchecked((int)shcnfFlush), IntPtr.Zero, IntPtr.Zero);
			}
			if (_closeAppTimer != null)
			{
				_closeAppTimer.Stop();
				_closeAppTimer.Dispose();
			}
			_closeAppOnce = false;
		}

		private IconFrame Get48PixelFrame(IconFile icon)
		{
			IconFrame biggest = null;
			foreach (var frame in icon)
			{
				// Only 48-pixel-wide frames are considered. Among them the highest colour depth
				// wins, and null is returned if there are none.
				if (frame.Size.Width != 48) continue;

				if (biggest == null || frame.ColorDepth > biggest.ColorDepth)
				{
					biggest = frame;
				}
			}

			return biggest;
		}

		private IconFrame Get256PixelFrame(IconFile icon)
		{
			IconFrame biggest = null;
			foreach (var frame in icon)
			{
				// Only 256-pixel-wide frames are considered. Among them the highest colour depth
				// wins, and null is returned if there are none.
				if (frame.Size.Width != 256) continue;

				if (biggest == null || frame.ColorDepth > biggest.ColorDepth)
				{
					biggest = frame;
				}
			}

			return biggest;
		}

		private void btnAddColor_Click(object sender, RoutedEventArgs routedEventArgs)
		{
			Color color = colorPicker.SelectedColor;
			string colorName = colorNameInput.Text.Trim();
			// Blank names and duplicate names are never added. The analytics event is still sent
			// in both cases.
			if (colorName != "")
			{
				if (!ColorCatalog.CurrentColors.ContainsColorName(colorName))
				{
					// After the name box is cleared, the binding is set again. Assigning Text
					// directly replaces the one-way binding from the picker.
					ColorCatalog.CurrentColors.Add(new ColorData() {Name = colorName, AssignedColor = color});
					colorNameInput.Text = "";
					colorPicker.UpdateColorCollection();
						
					// This line reenables original Color picker with color name
					BindingOperations.SetBinding(colorNameInput, TextBox.TextProperty,
						new Binding { Source = colorPicker, Path = new PropertyPath("SelectedColor"), Converter = (IValueConverter)colorNameInput.FindResource("ColorToColorNameConverter"), Mode = BindingMode.OneWay });
				}
			}

			// Each text field is URL-escaped before it is put into the Measurement Protocol event.
			IMeasurement eventMeasurement = new EventMeasurement(Uri.EscapeDataString(_appInfo.ProductName), "UI",
				Uri.EscapeDataString("Interaction with app"), Uri.EscapeDataString($"Add color: #{color.Name}"),
				_appInfo.ProductVersion);
			((App) Application.Current).TrackMeasurement(eventMeasurement);
		}

		private void ColorsPanel_ColorizingInvoked(Color value)
		{
			// Setting the App-wide flag makes ApplyFolderColor act on every selected folder.
			// Transparent means restoring the original icon.
			App.HasColor = true;
			App.Color = value;
			var count = 0;
			foreach (string folderPath in App.folderList) // Colorize selected folders
			{
				_folderPath = folderPath; // Get current folder path

				AttemptReadDefaultColorIcon(); // (Icon reader)Attempt to read current icon folder
				ParseDefaultDirIconConfig(); // (Config reader) Look for default config
				ApplyFolderColor(noDialogs: true, initMultipleLookup: (count > 0)); // Perform folder colorize handler
				count++;
			}
		}

		private void InputColorName_TextChanged(object sender, TextChangedEventArgs e)
		{
			var text = colorNameInput.Text.Trim();
			// Add is disabled for blank names and names already in the catalogue, which matches
			// the check in btnAddColor_Click.
			if (text == "" || ColorCatalog.CurrentColors.ContainsColorName(text))
			{
				addColorButton.IsEnabled = false;
			}
			else
			{
				addColorButton.IsEnabled = true;
			}
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			if (!_isAppLoaded)
			{
				_isAppLoaded = true;
			}
		}

		private void donateLbl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			BrowserLauncher.OpenUrl("http://vendor.example/donate");
		}

		private void supportLbl_MouseDown(object sender, MouseButtonEventArgs e)
		{
			BrowserLauncher.OpenUrl($"http://vendor.example/support/?app={(int)TweetSource.FolderColorizer}");
		}

		private void BtnClose_OnClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void BtnMinimize_OnClick(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void OnDragMoveWindow(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void InputHex_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// Six characters form a complete RRGGBB hex value, so focus moves to the add button.
			if(hexInput.Text.Length == 6 && int.TryParse(hexInput.Text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out int rgb))
			{
				colorPicker.SelectedColor = Color.FromArgb(255, Color.FromArgb(rgb));
				Keyboard.Focus(addColorButton);
			}
		}
	}
}
