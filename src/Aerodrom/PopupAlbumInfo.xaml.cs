using System;
using System.Windows;
using System.Windows.Threading;

namespace Aerodrom
{
    /// <summary>
    /// The playing track's title, artist and album above the tray, hidden again after a few
    /// seconds.
    /// </summary>
    public sealed partial class PopupAlbumInfo : Window
    {
        private DispatcherTimer m_HideTimer;

        public PopupAlbumInfo()
        {
            InitializeComponent();
            this.m_HideTimer = TrayPlacement.CreateHideTimer(this);
        }

        public void ShowTrack(Track track)
        {
            TitleText.Text = String.IsNullOrEmpty(track.Title) ? LocalizedStrings.UnknownTitle() : track.Title;
            ArtistText.Text = String.IsNullOrEmpty(track.Artist) ? LocalizedStrings.UnknownArtist() : track.Artist;
            AlbumText.Text = track.Album;
            TrayPlacement.ShowAtTray(this, this.m_HideTimer);
        }
    }
}
