/*
 * Names an RGB color by matching it against fixed lists of colors. The constructor fills two lists
 * once: a palette holding black and white, and a basis of the Color class's named colors. The
 * basis leaves out names containing Light or Dark and any color equal to a palette entry.
 * FindColorName first looks for an exact palette match. Otherwise it finds the basis color at the
 * smallest Euclidean RGB distance and adds a Light or Dark prefix when the summed channel
 * difference passes a threshold. Both lists are exposed as live references, so changes made
 * through BasisColors or Palette affect later lookups.
 */
namespace ColorMatching
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using FolderColorPicker;

    public sealed class NearestColorFinder
    {
        private const string Light = "Light";
        private const string Dark = "Dark";
        private readonly List<ColorData> _colors = new List<ColorData>();
        private readonly List<ColorData> _names = new List<ColorData>();
        /// <summary>
        /// Seeds the search in GetClosestColor. The square root of 255 cubed is about 4072, well
        /// above the largest possible RGB distance of about 441.7, so any basis color replaces it.
        /// </summary>
        private static readonly double MaxColorDistance = Math.Sqrt(255 * 255 * 255);
        /// <summary>
        /// These thresholds apply to the signed sum of channel differences, nearest color minus
        /// input color. Past either limit, the name gets a Light or Dark prefix.
        /// </summary>
        private const double MaxLighter = 30;
        private const double MaxDarker = -30;

        public NearestColorFinder()
        {
            _names.Add(new ColorData() { Name = "Black", AssignedColor = Color.Black });
            _names.Add(new ColorData() { Name = "White", AssignedColor = Color.White });

            PropertyInfo[] colors = typeof(Color).GetProperties();
            foreach (PropertyInfo it in colors)
            {
                // Skips properties that are not of type Color, so only named color values reach
                // the cast below.
                if (it.PropertyType != typeof(Color))
                    continue;

                Color color = (Color)it.GetValue(null, null);
                ColorData scolor = new ColorData() { Name = it.Name, AssignedColor = color };

                // Leaves these names out of the basis, so the words Light and Dark appear only
                // through the prefixes that FindColorName adds.
                if (IsLightOrDarkName(scolor.Name))
                    continue;

                // Drops colors equal to Black or White, which FindColorName answers from the
                // palette before any distance search.
                if (ContainsColor(scolor))
                    continue;

                _colors.Add(scolor);
            }
        }

        public List<ColorData> BasisColors
        {
            get { return this._colors; }
        }

        public List<ColorData> Palette
        {
            get { return this._names; }
        }

        public string FindColorName(Color color)
        {
            return FindColorName(new ColorData() { AssignedColor = color, Name = "" });
        }

        public string FindColorName(ColorData color)
        {
            foreach (ColorData it in Palette)
            {
                if (ColorData.ColorsEquals(color, it))
                    return it.Name;
            }

            var nearest = GetClosestColor(color).Color;
            // For example, input (200,100,100) with nearest (180,90,90) gives -20-10-10 = -40.
            // That is below -30, so the result is "Light" plus the nearest name. A sum of +40
            // would give "Dark" instead.
            var difference = nearest.AssignedColor.R - color.AssignedColor.R + (nearest.AssignedColor.G - color.AssignedColor.G) + (nearest.AssignedColor.B - color.AssignedColor.B);

            if (difference < MaxDarker)
            {
                return string.Format("{0} {1}", Light, nearest.Name);
            }
            if (difference > MaxLighter)
            {
                return string.Format("{0} {1}", Dark, nearest.Name);
            }

            return nearest.Name;
        }

        private NearestMatch GetClosestColor(ColorData color)
        {
            if (_colors.Count == 0)
                throw new InvalidOperationException("No colors in basis");

            ColorData closest = new ColorData() { Name = "Black", AssignedColor = Color.Black };
            double closestDistance = MaxColorDistance + 1;
            foreach (ColorData it in _colors)
            {
                double currentDistance = ColorDistance(it, color);
                // The strict comparison keeps the earliest basis color when two distances tie.
                if (currentDistance < closestDistance)
                {
                    closestDistance = currentDistance;
                    closest = it;
                }
            }

            return new NearestMatch() { Color = closest, Distance = closestDistance };
        }

        private static double pow2(double val)
        {
            return val * val;
        }

        private static double ColorDistance(ColorData first, ColorData second)
        {
            return Math.Sqrt(pow2(second.AssignedColor.R - first.AssignedColor.R) + pow2(second.AssignedColor.G - first.AssignedColor.G) + pow2(second.AssignedColor.B - first.AssignedColor.B));
        }
        public bool ContainsColor(ColorData colorData)
        {
            foreach (var it in Palette)
            {
                if (ColorData.ColorsEquals(it, colorData))
                    return true;
            }

            return false;
        }

        public bool IsLightOrDarkName(string name)
        {
            // string.Contains is ordinal and case-sensitive, so only the capitalized words match.
            if (name.Contains(Light))
                return true;

            return name.Contains(Dark);
        }

        private struct NearestMatch
        {
            public ColorData Color;
            public double Distance;
        }
    }
}
