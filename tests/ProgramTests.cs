using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ColorMatching;
using FolderColorPicker;
using Xunit;

namespace Tests
{
    public class FolderIconTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own temp folder, deleted in
        /// Dispose.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FolderIconTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string DesktopIni => Path.Combine(_folder, "desktop.ini");

        [Fact]
        public void ColouringWritesTheTintedIconAndResetRemovesIt()
        {
            // A folder that does not exist gives no key.
            Assert.Null(FolderIconService.ReadIconKey(Path.Combine(_folder, "missing")));
            CacheKey key = FolderIconService.ReadIconKey(_folder).Value;
            // A folder without desktop.ini reports the default folder icon.
            Assert.Equal(FolderIconService.GetDefaultIconKey(), key);

            IconFile tinted = ImageEffects.TintAll(FolderIconService.LoadIcon(key.Name, key.Version), Color.Red);
            FolderIconService.SetFolderIcon(_folder, tinted, key);

            // The icon file name as MainWindow.ParseDefaultDirIconConfig finds it.
            string ini = File.ReadAllText(DesktopIni);
            // 13 is the length of "IconResource="; the name ends at the first "ico" in it.
            string iconName = ini.Substring(ini.IndexOf("IconResource=") + 13);
            iconName = iconName.Substring(0, iconName.IndexOf("ico") + 3);
            // Single requires exactly one 256-wide frame.
            IconFrame large = IconFile.Load(Path.Combine(_folder, iconName)).Single(frame => frame.Size.Width == 256);
            // The placeholder's colour (240, 224, 160) has a brightness of 220/255.
            Assert.Equal(Color.FromArgb(220, 0, 0).ToArgb(), large.Icon.ToBitmap().GetPixel(128, 128).ToArgb());
            // The tinted folder still reports the original icon's key, so a new colour is applied
            // to the original.
            Assert.Equal(key, FolderIconService.ReadIconKey(_folder));

            FolderIconService.ResetFolderIcon(_folder, true);
            // Resetting with true removes the icon file as well as desktop.ini; GetFiles lists
            // hidden files too.
            Assert.Empty(Directory.GetFiles(_folder));
        }

        [Fact]
        public void CustomIconIsRestoredWithoutTheProgramsLine()
        {
            File.Copy(FolderIconService.GetDefaultIconKey().Name, Path.Combine(_folder, "own.ico"));
            File.WriteAllLines(DesktopIni, new[] { "[.ShellClassInfo]", "IconResource=own.ico,0" });
            CacheKey key = FolderIconService.ReadIconKey(_folder).Value;
            Assert.Equal(Path.Combine(_folder, "own.ico"), key.Name);

            FolderIconService.SetFolderIcon(_folder, ImageEffects.TintAll(FolderIconService.LoadIcon(key.Name, key.Version), Color.Blue), key);
            Assert.Equal(key, FolderIconService.ReadIconKey(_folder));

            // Points the folder back at its own icon; after cleaning, only that line remains, with
            // the icon's full path.
            Assert.True(FolderIconService.SetFolderIcon(_folder, key));
            DesktopIniCleaner.Instance.Clean(_folder);
            Assert.Equal(new[] { "[.ShellClassInfo]", "IconResource=" + key.Name + ",0" }, File.ReadAllLines(DesktopIni));
        }
    }

    public class ColorTests
    {
        [Fact]
        public void TintBitmapScalesTheColourByBrightnessOnACopy()
        {
            var source = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
            source.SetPixel(0, 0, Color.FromArgb(100, 100, 100));
            Bitmap tinted = ImageEffects.TintBitmap(source, Color.FromArgb(200, 100, 50));
            // The brightness weights sum to 0.99, so grey 100 has a brightness of 0.388.
            Assert.Equal(Color.FromArgb(77, 38, 19).ToArgb(), tinted.GetPixel(0, 0).ToArgb());
            // The source bitmap is left unchanged; TintBitmap works on a copy.
            Assert.Equal(Color.FromArgb(100, 100, 100).ToArgb(), source.GetPixel(0, 0).ToArgb());

            // A 24-bit row of one pixel is padded to four bytes.
            var padded = new Bitmap(1, 2, PixelFormat.Format24bppRgb);
            // The pixel sits on the second row, so a wrong row stride would read the padding
            // bytes.
            padded.SetPixel(0, 1, Color.FromArgb(100, 100, 100));
            Assert.Equal(Color.FromArgb(77, 38, 19).ToArgb(), ImageEffects.TintBitmap(padded, Color.FromArgb(200, 100, 50)).GetPixel(0, 1).ToArgb());
        }

        [Fact]
        public void TintAllLeavesOutFramesWhoseBitmapDiffersFromTheDeclaredFormat()
        {
            var icon = new IconFile("test");
            icon.Add(new Bitmap(48, 48, PixelFormat.Format32bppArgb));
            icon.Add(new Bitmap(32, 32, PixelFormat.Format24bppRgb));
            Assert.Throws<ImageException>(() => icon.Add(new Bitmap(257, 257)));
            // The 24-bit frame is left out of the result, and the rejected 257-pixel frame was
            // never added.
            Assert.Equal(new[] { 48 }, ImageEffects.TintAll(icon, Color.Red).Select(frame => frame.Size.Width));
        }

        [Fact]
        public void KeysDifferingOnlyInCaseAreEqual()
        {
            var key = new CacheKey { Name = @"C:\Icons\Folder.ico", Version = 1 };
            var other = new CacheKey { Name = @"c:\icons\FOLDER.ICO", Version = 1 };
            // Names compare without regard to case, and Version must also match.
            Assert.True(key == other);
            Assert.Equal(key.GetHashCode(), other.GetHashCode());
            Assert.True(key != new CacheKey { Name = key.Name, Version = 2 });
        }

        [Fact]
        public void ColourNamesArePlainOrLightOrDark()
        {
            var finder = new NearestColorFinder();
            // Alpha is ignored, so transparent white is named White.
            Assert.Equal("White", finder.FindColorName(Color.Transparent));
            Assert.Equal("Navy", finder.FindColorName(Color.Navy));
            // Colours lighter than the nearest named colour get "Light", darker ones "Dark".
            Assert.Equal("Light Navy", finder.FindColorName(Color.FromArgb(20, 20, 150)));
            Assert.Equal("Dark Navy", finder.FindColorName(Color.FromArgb(0, 0, 90)));
        }

        [Fact]
        public void AddedColourIsSavedForTheNextStart()
        {
            var color = new ColorData { Name = "Test " + Guid.NewGuid(), AssignedColor = Color.FromArgb(1, 2, 3) };
            // CurrentColors is static and shared, so the colour is removed again in finally; the
            // Guid keeps its name unique.
            ColorCatalog.CurrentColors.Add(color);
            try
            {
                Assert.True(ColorCatalog.CurrentColors.ContainsColorName(color.Name.ToUpper()));
                // A fresh store reads what the collection's change handler saved.
                ColorData saved = new ColorStore().Load().Single(c => c.Name == color.Name);
                Assert.Equal(color.AssignedColor.ToArgb(), saved.AssignedColor.ToArgb());
            }
            finally
            {
                ColorCatalog.CurrentColors.Remove(color);
            }
        }
    }
}
