using System;
using System.Windows;
using System.Windows.Threading;

namespace Aerodrom
{
    /// <summary>
    /// A notice above the tray, hidden again after a few seconds.
    /// </summary>
    public sealed partial class PopupNotify : Window
    {
        private DispatcherTimer m_HideTimer;

        public PopupNotify()
        {
            InitializeComponent();
            this.m_HideTimer = TrayPlacement.CreateHideTimer(this);
        }

        public void ShowMessage(string header, string message)
        {
            HeaderText.Text = header;
            MessageText.Text = message;
            TrayPlacement.ShowAtTray(this, this.m_HideTimer);
        }
    }
}
