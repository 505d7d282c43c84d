using System;
using Microsoft.Win32;

namespace Aerodrom.Windows
{
    /// <summary>
    /// What UiDispatch shows, run on the popups' dispatcher: notices in PopupNotify, and a
    /// track's metadata in AlbumInfoWindow and PopupAlbumInfo, as the preferences ask.
    /// </summary>
    internal static class MainWindow
    {
        /// <summary>
        /// Level 1 is an error, level 2 a feature this demo does not have, anything else a plain
        /// notice.
        /// </summary>
        public static void GlobalMessage(string text, int level)
        {
            string header;
            if (level == 1)
                header = LocalizedStrings.PopupHeaderError();
            else if (level == 2)
                header = LocalizedStrings.PopupHeaderDemo();
            else
                header = LocalizedStrings.PopupHeaderInfo();
            App.GetNotifyPopup().ShowMessage(header, text);
        }

        public static void MetaDataHandler(Track track)
        {
            if (IsSet("FullscreenAlbumInfo"))
                App.GetAlbumInfoWindow().ShowAlbum(track);
            if (IsSet("PopupAlbumInfo"))
                App.GetAlbumInfoPopup().ShowTrack(track);
        }

        public static void MetaDataHandler(Track track, bool flag)
        {
            if (IsSet("FullscreenAlbumInfo"))
                App.GetAlbumInfoWindow().UpdateAlbum(track, flag);
            if (IsSet("PopupAlbumInfo"))
                App.GetAlbumInfoPopup().ShowTrack(track);
        }

        /// <summary>
        /// A missing value counts as false, as RunWindowed is read.
        /// </summary>
        private static bool IsSet(string name)
        {
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\funkyf@ctory Development\\Aerodrom\\");
            object value = registryKey.GetValue(name);
            return value != null && Convert.ToBoolean(value);
        }
    }
}
