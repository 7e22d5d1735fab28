using System.Windows;
using System.Windows.Controls;
using Color = System.Drawing.Color;

namespace FolderColorPicker.Controls
{
	/// <summary>
	/// Picks SelectedColor from the catalogue's colours.
	/// </summary>
	public class ColorPicker : ComboBox
	{
		public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
			new PropertyMetadata(Color.Black));

		public ColorPicker()
		{
			DisplayMemberPath = "Name";
			UpdateColorCollection();
		}

		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		public void UpdateColorCollection()
		{
			// Clearing first makes the combo box reload even though the same collection instance
			// is assigned again.
			ItemsSource = null;
			ItemsSource = ColorCatalog.CurrentColors;
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			// Clearing the selection leaves SelectedColor at its last value; it starts as Black.
			if (SelectedItem is ColorData color) SelectedColor = color.AssignedColor;
		}
	}
}
