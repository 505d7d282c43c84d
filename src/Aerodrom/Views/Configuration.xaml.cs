/*
 * Backs the preferences window, which writes each setting to a per-user registry key as soon as
 * its control changes, with no separate save step. The constructor fills the labels with localized
 * text and lists IP-enabled network adapters, screens and sound devices from WMI and Windows
 * Forms. It then loads the stored values into the controls, and because setting a control raises
 * its handler, loading writes those values back. Start-with-Windows is kept as a value in the
 * per-user Run key. Closing only hides the window, and Restart launches a new process before
 * shutting this one down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;
using Microsoft.Win32;
using System.Resources;
using System.Linq;
using System.Management;

namespace Aerodrom.Views
{
    public partial class Configuration
    {
        /// <summary>
        /// The three selection handlers compare the chosen entry against this manager's Default
        /// string.
        /// </summary>
        private ResourceManager resource;
        /// <summary>
        /// A value named Aerodrom under this Run key makes Windows start the program when the user
        /// logs on.
        /// </summary>
        private RegistryKey autorunKey;
        private RegistryKey configKey;
        /// <summary>
        /// Static, so it holds the last debug window opened from any Configuration instance, and
        /// each button press replaces it.
        /// </summary>
        private static DebugOutput debugWindow;
        /// <summary>
        /// These are the port numbers shown when the registry holds no NetworkPort1 or NetworkPort2
        /// value.
        /// </summary>
        private int _CurrentPort = 5000;
        private int _CurrentVideoPort = 7000;

        public Configuration()
        {
            resource = new ResourceManager("Aerodrom.Properties.Resources", Assembly.GetExecutingAssembly());
            // The same settings key App reads; created here too, in case this window comes first.
            configKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\funkyf@ctory Development\\Aerodrom\\");
            // CreateSubKey opens the key if it already exists and creates it otherwise, returning
            // it writable in either case.
            autorunKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");

            // The named controls only exist after this call, so all the text and list setup must
            // follow it.
            InitializeComponent();

            Title = LocalizedStrings.WindowPreferences();
            PublishNameGroup.Header = LocalizedStrings.GroupText1();
            StartupOptionsGroup.Header = LocalizedStrings.GroupText2();
            TimeSyncGroup.Header = LocalizedStrings.Experimental();
            PublishNameLabel.Content = LocalizedStrings.PublishName();
            NetworkPort1Label.Content = LocalizedStrings.AirPortPort();
            NetworkPort2Label.Content = LocalizedStrings.AirPlayPort();
            NetworkAdapterLabel.Content = LocalizedStrings.NetworkAdapter();
            AudioPasswordLabel.Content = LocalizedStrings.Password();
            AudioPasswordCheckBox.Content = LocalizedStrings.UsePasswordForAudio();
            MediaCenterCheckBox.Content = LocalizedStrings.MediaCenterIntegration();
            RunWindowedCheckBox.Content = LocalizedStrings.Windowed();
            ScreenLabel.Content = LocalizedStrings.SelectScreen();
            FullscreenAlbumInfoCheckBox.Content = LocalizedStrings.FullscreenAlbumInfo();
            PopupAlbumInfoCheckBox.Content = LocalizedStrings.PopupAlbumInfo();
            SoundDeviceLabel.Content = LocalizedStrings.SoundDevice();
            HideSplashScreenCheckBox.Content = LocalizedStrings.HideSplashScreen();
            StartWithWindowsCheckBox.Content = LocalizedStrings.StartOnSystemStartup();
            DebugOutputButton.Content = LocalizedStrings.ButtonDebug();
            TimeSyncCheckBox.Content = LocalizedStrings.TimeSyncSetting();
            RestartButton.Content = LocalizedStrings.Restart();

            // Each list starts with the Default entry, and its other entries have the forms that
            // the selection handlers take apart.
            NetworkAdapterComboBox.Items.Add(LocalizedStrings.DefaultLabel());
            // Adapter entries read "Index : Description". For example, index 12 gives "12 : " plus
            // the description, and the adapter handler cuts that back to "12".
            using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                foreach (ManagementBaseObject mo in mc.GetInstances())
                {
                    // Comparing through true.Equals gives false for a missing or non-boolean
                    // IPEnabled value instead of throwing.
                    if (true.Equals(mo["IPEnabled"]))
                        NetworkAdapterComboBox.Items.Add(mo["Index"] + " : " + mo["Description"]);
                }
            }
            ScreenComboBox.Items.Add(LocalizedStrings.DefaultLabel());
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                // A 1920 by 1080 screen gives "1920x1080 - (" plus its device name and ")". The
                // screen handler keeps only the name between the brackets.
                ScreenComboBox.Items.Add(screen.Bounds.Width + "x" + screen.Bounds.Height + " - (" + screen.DeviceName + ")");
            }
            SoundDeviceComboBox.Items.Add(LocalizedStrings.DefaultLabel());
            using (ManagementClass mc = new ManagementClass("Win32_SoundDevice"))
            {
                foreach (ManagementBaseObject mo in mc.GetInstances())
                {
                    // Convert.ToString turns a null Name into an empty string, so each device
                    // still adds one entry.
                    SoundDeviceComboBox.Items.Add(Convert.ToString(mo["Name"]));
                }
            }

            // The stored settings. Setting a control raises its handler, which stores the same
            // value again.
            PublishNameTextBox.Text = (string)configKey.GetValue("PublishName", "");
            // The default is used only when the value is absent. Convert.ToString accepts both a
            // stored string and the int default.
            NetworkPort1TextBox.Text = Convert.ToString(configKey.GetValue("NetworkPort1", _CurrentPort));
            NetworkPort2TextBox.Text = Convert.ToString(configKey.GetValue("NetworkPort2", _CurrentVideoPort));
            AudioPasswordBox.Password = (string)configKey.GetValue("AudioPassword", "");
            bool useAudioPassword = IsSet("useAudioPassword");
            AudioPasswordCheckBox.IsChecked = useAudioPassword;
            AudioPasswordBox.IsEnabled = useAudioPassword;
            AudioPasswordLabel.IsEnabled = useAudioPassword;
            MediaCenterCheckBox.IsChecked = IsSet("MediaCenterIntegration");
            RunWindowedCheckBox.IsChecked = IsSet("RunWindowed");
            FullscreenAlbumInfoCheckBox.IsChecked = IsSet("FullscreenAlbumInfo");
            PopupAlbumInfoCheckBox.IsChecked = IsSet("PopupAlbumInfo");
            HideSplashScreenCheckBox.IsChecked = IsSet("hideSplashScreen");
            TimeSyncCheckBox.IsChecked = IsSet("TimeSync");
            // The check box reflects only whether the Run value exists, not which path it holds.
            StartWithWindowsCheckBox.IsChecked = autorunKey.GetValue("Aerodrom") != null;
            // When nothing is stored, the lookups return null and the patterns become " : ", " -
            // ()" or a null comparison. None of these matches a listed entry, so Default gets
            // selected.
            SelectStored(NetworkAdapterComboBox, entry => entry.StartsWith(configKey.GetValue("NetworkAdapter") + " : "));
            SelectStored(ScreenComboBox, entry => entry.EndsWith(" - (" + configKey.GetValue("Screen") + ")"));
            SelectStored(SoundDeviceComboBox, entry => entry.Equals(configKey.GetValue("SoundDevice")));
        }

        /// <summary>
        /// A missing value counts as false.
        /// </summary>
        private bool IsSet(string name)
        {
            // SetValue stores a bool as the string True or False, and Convert.ToBoolean reads
            // either that string or the false default.
            return Convert.ToBoolean(configKey.GetValue(name, false));
        }

        /// <summary>
        /// Selects the entry that isStored picks, else the Default entry, in one change.
        /// </summary>
        private static void SelectStored(ComboBox box, Func<string, bool> isStored)
        {
            // Skip(1) keeps the Default entry out of the search, and ?? falls back to it. Only one
            // assignment is made, so the selection handler runs once.
            box.SelectedItem = box.Items.Cast<string>().Skip(1).FirstOrDefault(isStored) ?? box.Items[0];
        }

        private void autorunSet(object sender, RoutedEventArgs e)
        {
            // Stores the path of the executing assembly, which Windows runs at the next logon.
            autorunKey.SetValue(
                "Aerodrom",
                Assembly.GetExecutingAssembly().Location
            );
        }

        private void autorunDel(object sender, RoutedEventArgs e)
        {
            // Passing false makes a missing value a no-op rather than an exception.
            autorunKey.DeleteValue("Aerodrom", false);
        }

        private void useAudioPassword(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("useAudioPassword", true);
            AudioPasswordBox.IsEnabled = true;
            AudioPasswordLabel.IsEnabled = true;
        }

        private void notUseAudioPassword(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("useAudioPassword", false);
            AudioPasswordBox.IsEnabled = false;
            AudioPasswordLabel.IsEnabled = false;
        }

        private void onChangedPasswordRTSP_audio(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordRTSP_audio = ((PasswordBox)sender);

            // Every edit rewrites the stored value, and clearing the box stores an empty password.
            configKey.SetValue("AudioPassword", passwordRTSP_audio.Password);
        }

        private void hideSplashScreen(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("hideSplashScreen", true);
        }

        private void showSplashScreen(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("hideSplashScreen", false);
        }

        private void traceError(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("traceError", true);
        }

        private void notTraceError(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("traceError", false);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            Visibility = Visibility.Hidden;
            e.Cancel = true;
            return;
        }

        private void onChangedPublishName(object sender, TextChangedEventArgs e)
        {
            // An empty name removes the value, so the constructor's "" default shows it as empty
            // at the next opening.
            if (string.IsNullOrEmpty(PublishNameTextBox.Text))
            {
                configKey.DeleteValue("PublishName", false);
                return;
            }

            configKey.SetValue(
                "PublishName",
                PublishNameTextBox.Text
            );
        }

        private void onSelectionChangedNetworkAdapter(object sender, SelectionChangedEventArgs e)
        {
            if (NetworkAdapterComboBox.SelectedValue.ToString().Equals(resource.GetString("Default")))
            {
                // Presence is checked first because DeleteValue without a second argument throws
                // when the value is missing.
                if (!configKey.GetValue("NetworkAdapter", -1).Equals(-1))
                {
                    configKey.DeleteValue("NetworkAdapter");
                }
            }
            else
            {
                string value = NetworkAdapterComboBox.SelectedValue.ToString();
                int adapterIndexStart = 0;
                int adapterIndexEnd = value.IndexOf(" : ");

                // With "12 : Adapter", IndexOf finds " : " at position 2, so Substring(0, 2)
                // yields "12". This is stored as a string.
                string adapterID = value.Substring(adapterIndexStart, adapterIndexEnd - adapterIndexStart);

                configKey.SetValue("NetworkAdapter", adapterID);
            }
        }

        private void onKeyDownPort(object sender, KeyEventArgs e)
        {
            // The key is marked handled, so it never reaches the box, unless it is Backspace,
            // Delete, Tab, an arrow, or D0 to D9 with no Ctrl, Alt or Shift held. Keypad digits
            // are rejected too.
            e.Handled =
                 e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Tab &&
                 (e.Key < Key.Left || e.Key > Key.Down) && (         // Editing keys pass
                 e.Key > Key.D9 ||                                   // Only digits of the main keyboard
                 e.Key < Key.D0 ||
                 Keyboard.IsKeyDown(Key.LeftCtrl) ||
                 Keyboard.IsKeyDown(Key.RightCtrl) ||
                 Keyboard.IsKeyDown(Key.LeftAlt) ||
                 Keyboard.IsKeyDown(Key.RightAlt) ||
                 Keyboard.IsKeyDown(Key.LeftShift) ||
                 Keyboard.IsKeyDown(Key.RightShift));
            return;
        }

        private void onChangedPort(object sender, TextChangedEventArgs e)
        {
            int port;
            // Assigning the clamped text raises TextChanged again. The nested run then stores
            // "65535" before this run continues and stores the same text.
            if (int.TryParse(NetworkPort1TextBox.Text, out port) && port > 65535)
            {
                NetworkPort1TextBox.Text = "65535";
            }

            // An emptied box removes the value, so App takes the default port that the box shows
            // at the next opening; App cannot read an empty port.
            if (string.IsNullOrEmpty(NetworkPort1TextBox.Text))
                configKey.DeleteValue("NetworkPort1", false);
            else
                configKey.SetValue("NetworkPort1", NetworkPort1TextBox.Text);
            // Text that is not a number, or too large for int, skips the clamp and is stored as
            // typed.
            return;
        }

        private void onChangedVideoPort(object sender, TextChangedEventArgs e)
        {
            int port;
            // This is the same clamp and removal as for the first port, e.g. typing 70000 stores
            // "65535".
            if (int.TryParse(NetworkPort2TextBox.Text, out port) && port > 65535)
            {
                NetworkPort2TextBox.Text = "65535";
            }
            if (string.IsNullOrEmpty(NetworkPort2TextBox.Text))
                configKey.DeleteValue("NetworkPort2", false);
            else
                configKey.SetValue("NetworkPort2", NetworkPort2TextBox.Text);
            return;
        }

        private void runWindowedDisabled(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("RunWindowed", false);
        }

        private void runWindowedEnabled(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("RunWindowed", true);
        }

        private void onSelectionChangedScreen(object sender, SelectionChangedEventArgs e)
        {
            if (ScreenComboBox.SelectedValue.ToString().Equals(resource.GetString("Default")))
            {
                // The catch absorbs the exception DeleteValue throws when no Screen value is
                // stored.
                try
                {
                    configKey.DeleteValue("Screen");
                }
                catch { }
            }
            else
            {
                string value = ScreenComboBox.SelectedValue.ToString();
                // Adding 4 steps past the four characters of " - (". The search for ')' starts
                // there, so the result is the device name alone.
                int startScreen = value.IndexOf(" - (") + 4;
                int endScreen = value.IndexOf(')', startScreen);

                string screenID = value.Substring(startScreen, endScreen - startScreen);

                configKey.SetValue("Screen", screenID);
            }
        }

        private void openDebugOutputDialog(object sender, RoutedEventArgs e)
        {
            debugWindow = new DebugOutput();
            // ShowDialog blocks this window until the debug window closes. Each press creates a
            // new window.
            debugWindow.ShowDialog();
        }

        private void enableMediaCenter(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("MediaCenterIntegration", true);
            // With Media Center integration on, the windowed and screen controls are disabled but
            // their stored values remain.
            RunWindowedCheckBox.IsEnabled = false;
            ScreenComboBox.IsEnabled = false;
            ScreenLabel.IsEnabled = false;
            return;
        }

        private void disableMediaCenter(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("MediaCenterIntegration", false);
            RunWindowedCheckBox.IsEnabled = true;
            ScreenComboBox.IsEnabled = true;
            ScreenLabel.IsEnabled = true;
            return;
        }

        private void timeSyncDisabled(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("TimeSync", false);
        }

        private void timeSyncEnabled(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("TimeSync", true);

        }

        private void SetAACAudioDisabled(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("AACAudio", false);
        }

        private void SetAACAudioEnabled(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("AACAudio", true);

        }

        private void FullscreenAlbumInfoDisabled(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("FullscreenAlbumInfo", false);
        }

        private void FullscreenAlbumInfoEnabled(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("FullscreenAlbumInfo", true);
        }

        private void PopupAlbumInfoDisabled(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("PopupAlbumInfo", false);
        }

        private void PopupAlbumInfoEnabled(object sender, RoutedEventArgs e)
        {
            configKey.SetValue("PopupAlbumInfo", true);
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void onClickRestart(object sender, RoutedEventArgs e)
        {
            // The new process is started before shutdown, so the program comes back with settings
            // read afresh from the registry.
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);

            Application.Current.Shutdown();
        }

        private void onSelectionChangedSoundDevice(object sender, SelectionChangedEventArgs e)
        {
            if (SoundDeviceComboBox.SelectedValue.ToString().Equals(resource.GetString("Default")))
            {
                try
                {
                    configKey.DeleteValue("SoundDevice");
                }
                catch { }
            }
            else
            {
                string value = SoundDeviceComboBox.SelectedValue.ToString();

                // The full device name is stored, matching the exact comparison the constructor
                // uses to reselect it.
                configKey.SetValue("SoundDevice", value);
            }
        }
    }
}
