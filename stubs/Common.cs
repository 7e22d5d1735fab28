// Stand-ins for the maker's shared library Common, which can't be had: the share form is a plain
// window, toggles come from the program's appSettings, links open with the system's handler.
using System;
using System.Configuration;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using GoogleAnalytics.MeasurementProtocol;

namespace Common
{
    public enum TweetSource
    {
        FolderColorizer,
    }

    public static class FeatureToggles
    {
        public static bool IsEnabled(string name)
        {
            return bool.TryParse(ConfigurationManager.AppSettings[name], out bool enabled) && enabled;
        }
    }

    public static class BrowserLauncher
    {
        public static bool OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class TweetForm : Window
    {
        public TweetForm(ImageSource icon, TweetSource source, string text, FileVersionInfo appInfo, MeasurementTracker tracker)
        {
            Icon = icon;
            Title = appInfo.ProductName;
            Content = text ?? "Share " + source;
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }
}
