/*
 * Sets up the About window: it picks a window icon by Windows version, takes the title from the
 * assembly's resources and shows the running assembly's version beside a fixed license line.
 * Closing the window only hides it, so the same instance can be shown again.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Resources;

namespace Aerodrom.Views
{
    public partial class About
    {
        public About(string value)
        {
            InitializeComponent();

            try
            {
                // A major OS version below 6 gets the XP icon, and any other gets the regular
                // icon. If the icon cannot be loaded, the window keeps its default icon.
                Icon = BitmapFrame.Create(
                    Environment.OSVersion.Version.Major < 6 ?
                        new Uri("pack://application:,,,/AerodromXP.ico") :
                        new Uri("pack://application:,,,/Aerodrom.ico")
                );
            }
            catch
            {
                // Do nothing
            }

            var assembly = Assembly.GetExecutingAssembly();
            var version = assembly.GetName().Version;
            var resource = new ResourceManager("Aerodrom.Properties.Resources", assembly);

            Title = resource.GetString("WindowAbout");

            VersionLabel.Content = "Version: " + version.ToString();
            LicenseLabel.Content = "License: demo";
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            // The override cursor applies to the whole application until something else changes
            // it.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            Visibility = Visibility.Hidden;
            // Cancelling the close keeps this instance alive after the user closes it, while it
            // stays hidden.
            e.Cancel = true;
            return;
        }
    }
}
