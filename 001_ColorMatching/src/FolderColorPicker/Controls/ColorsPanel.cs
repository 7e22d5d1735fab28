using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media;
using ColorMatching;
using Color = System.Drawing.Color;

namespace FolderColorPicker.Controls
{
	/// <summary>
	/// One button per colour of AssociatedColorsCollection and one that restores the original icon;
	/// a click raises ColorizingInvoked with the colour, Color.Transparent for restore.
	/// </summary>
	public class ColorsPanel : WrapPanel
	{
		private ObservableCollection<ColorData> _colors;
		private Bitmap _originalFolderIconBitmap;

		public event Action<Color> ColorizingInvoked;

		public ObservableCollection<ColorData> AssociatedColorsCollection
		{
			get { return _colors; }
			set
			{
				// Unsubscribes from the previous collection so it no longer rebuilds this panel.
				if (_colors != null) _colors.CollectionChanged -= HandleCollectionChanged;
				_colors = value;
				_colors.CollectionChanged += HandleCollectionChanged;
				UpdateButtons();
			}
		}

		public Bitmap OriginalFolderIconBitmap
		{
			get { return _originalFolderIconBitmap; }
			set
			{
				_originalFolderIconBitmap = value;
				UpdateButtons();
			}
		}

		private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateButtons();
		}

		private void UpdateButtons()
		{
			// Every change rebuilds all buttons, which keeps the restore button last.
			Children.Clear();
			if (_colors != null)
			{
				foreach (ColorData color in _colors)
				{
					// Without an icon the button shows a 32x32 swatch of the colour's RGB with
					// alpha dropped; with one, the icon is tinted afresh for each button.
					object content = _originalFolderIconBitmap == null
						? (object)new System.Windows.Shapes.Rectangle { Width = 32, Height = 32, Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.AssignedColor.R, color.AssignedColor.G, color.AssignedColor.B)) }
						: new System.Windows.Controls.Image { Width = 32, Height = 32, Source = ColorizedBitmap.ToImageSource(ImageEffects.TintBitmap(_originalFolderIconBitmap, color.AssignedColor)) };
					AddButton(content, color.Name, color.AssignedColor);
				}
			}
			// Handlers recognise the restore request by Color.Transparent.
			AddButton("Restore", "Restore the original icon", Color.Transparent);
		}

		private void AddButton(object content, string toolTip, Color color)
		{
			var button = new Button { Content = content, ToolTip = toolTip, Margin = new System.Windows.Thickness(2) };
			// Each handler captures its own button's colour; with no subscriber a click does
			// nothing.
			button.Click += (sender, e) => ColorizingInvoked?.Invoke(color);
			Children.Add(button);
		}
	}
}
