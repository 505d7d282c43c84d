/*
 * Plays a video inside a WPF window through an FFmpegControl and reports state changes back to the
 * StreamServer it was given. StartVideo loads a path and shows the window, and HandleCommand
 * applies pause, play, scrub and stop requests. Player events then drive a status overlay, and the
 * server is told when loading, playing, paused or stopped. Two DispatcherTimers share the window:
 * one refreshes the position slider and time labels, and the other fades out the controls and
 * cursor after five seconds without input. The animationIdle flag keeps fade-in and fade-out
 * storyboards from overlapping. Closing is cancelled, so one instance is hidden and reused for
 * every video.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Data;
using FFmpeg.DotNet.Wpf;
using Microsoft.Win32;

namespace Aerodrom
{
    public sealed partial class VideoWindow : Window
    {
        public VideoWindow(StreamServer server)
        {
            // The key is opened with write access and is expected to exist, since registryKey is
            // used below without a null check.
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\funkyf@ctory Development\\Aerodrom\\", true);
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            this.resources = new ResourceManager("Aerodrom.Properties.Resources", executingAssembly);
            this.server = server;
            this.player = new FFmpegControl();
            // Player events are wired before anything else, so buffer, start, end, failure and
            // load notifications all reach this window's handlers.
            this.player.startEvent += new VideoStartEventHandler(this.Player_Start);
            this.player.endEvent += new VideoEndEventHandler(this.Player_End);
            this.player.bufferEvent += new VideoBufferEventHandler(this.Player_Buffer);
            this.player.failedEvent += new VideoFailedEventHandler(this.Player_Failed);
            this.player.loadedEvent += new VideoLoadedEventHandler(this.Player_Loaded);
            // The binding copies each frame the player publishes through VideoSource into
            // videoImage. It can only be attached after InitializeComponent has created
            // videoImage.
            Binding binding = new Binding();
            binding.Source = this.player;
            binding.Path = new PropertyPath("VideoSource", new object[0]);
            // These localized strings are read once here and reused by Player_Buffer and by
            // VolumeRequest's display methods.
            this.bufferingText = this.resources.GetString("Buffering");
            this.searchingText = this.resources.GetString("Searching");
            this.pausedText = this.resources.GetString("Paused");
            this.InitializeComponent();
            this.videoImage.SetBinding(Image.SourceProperty, binding);
            object value = registryKey.GetValue("RunWindowed");
            registryKey.Close();
            // Convert.ToBoolean accepts an integer, where nonzero means true, or a "True"/"False"
            // string. A missing value leaves the window in full-screen mode. The close button is
            // hidden in windowed mode because the title bar already offers one.
            if (value != null && Convert.ToBoolean(value))
            {
                this.ResizeMode = ResizeMode.CanResizeWithGrip;
                this.WindowState = WindowState.Normal;
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.closeButton.Visibility = Visibility.Hidden;
            }
            else
            {
                // NoResize also serves as the full-screen marker: Window_Loaded checks it before
                // maximizing and removing the border.
                this.ResizeMode = ResizeMode.NoResize;
                this.ShowInTaskbar = false;
            }
            // The player and the overlay stay hidden until StartVideo and the buffer events reveal
            // them.
            this.player.Visibility = Visibility.Hidden;
            this.statusLabel.Visibility = Visibility.Hidden;
            this.statusOverlay.Visibility = Visibility.Hidden;
            // Ticks every 200 ms to refresh the slider and labels. StartVideo and Player_Start
            // start it, and StopPlayback and HideAndStop stop it.
            this.positionTimer = new DispatcherTimer();
            this.positionTimer.Interval = TimeSpan.FromMilliseconds(200.0);
            this.positionTimer.Tick += new EventHandler(this.PositionTimer_Tick);
            // Acts as a one-shot timer: its tick stops it, and ShowControls restarts it on every
            // mouse move or command, so the five seconds count from the last activity.
            this.hideControlsTimer = new DispatcherTimer();
            this.hideControlsTimer.Interval = TimeSpan.FromMilliseconds(5000.0);
            this.hideControlsTimer.Tick += new EventHandler(this.HideControlsTimer_Tick);
            // Capturing the mouse routes its input to this window, so Window_MouseMove keeps
            // calling ShowControls.
            Mouse.Capture(this);
            base.CaptureMouse();
            try
            {
                OperatingSystem osversion = Environment.OSVersion;
                Uri uriSource;
                // A major OS version below 6 selects the alternate icon file. Any failure while
                // loading the icon is swallowed so the window still opens.
                if (osversion.Version.Major < 6)
                {
                    uriSource = new Uri("pack://application:,,,/AerodromXP.ico", UriKind.RelativeOrAbsolute);
                }
                else
                {
                    uriSource = new Uri("pack://application:,,,/Aerodrom.ico", UriKind.RelativeOrAbsolute);
                }
                this.Icon = BitmapFrame.Create(uriSource);
            }
            catch { }
            
            // Display DEMO version info
            Image img = new Image();
            // The 100x100 image sits at 20,20. The labels start at x = 130, which is 20 + 100 plus
            // a 10 px gap, and are stacked 30 px apart at y = 15, 45 and 75.
            img.Width = 100;
            img.Height = 100;
            var myBitmapImage = new BitmapImage();
            myBitmapImage.BeginInit();
            myBitmapImage.UriSource = new Uri("pack://application:,,,/Aerodrom;component/Resources/SplashScreen.png");
            myBitmapImage.EndInit();
            img.Source = myBitmapImage;
            img.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            img.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            img.Margin = new System.Windows.Thickness(20, 20, 0, 0);

            // These elements are added to rootGrid after the XAML content, so they draw on top of
            // it.
            this.rootGrid.Children.Add(img);

            Label lbl = new Label();
            lbl.Content = "Aerodrom";
            lbl.Foreground = new SolidColorBrush(Colors.White);
            lbl.FontSize = 24;
            lbl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            lbl.Margin = new System.Windows.Thickness(130, 15, 0, 0);
            lbl.Width = 500;
            this.rootGrid.Children.Add(lbl);

            Label lbl2 = new Label();
            lbl2.Content = "DEMOVERSION";
            lbl2.Foreground = new SolidColorBrush(Colors.White);
            lbl2.FontSize = 24;
            lbl2.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            lbl2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            lbl2.Margin = new System.Windows.Thickness(130, 45, 0, 0);
            lbl2.Width = 500;
            this.rootGrid.Children.Add(lbl2);

            Label lbl3 = new Label();
            lbl3.Content = "http://mironia.example/";
            lbl3.Foreground = new SolidColorBrush(Colors.White);
            lbl3.FontSize = 24;
            lbl3.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            lbl3.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            lbl3.Margin = new System.Windows.Thickness(130, 75, 0, 0);
            lbl3.Width = 500;
            this.rootGrid.Children.Add(lbl3);
            
            // Forces a layout pass so the added elements are measured before the window is first
            // shown.
            this.UpdateLayout();
        }

        /// <summary>
        /// Maps the player's state to a number: 1 buffering, 3 paused, 2 playing, and 0 otherwise,
        /// including when there is no player. Buffering is tested first, so a player that is
        /// buffering reports 1 even if it is also paused or playing.
        /// </summary>
        public int GetPlaybackState()
        {
            if (this.player != null)
            {
                if (this.player.IsBuffering)
                {
                    return 1;
                }
                if (this.player.IsPaused)
                {
                    return 3;
                }
                if (this.player.IsPlaying)
                {
                    return 2;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns true once StartPlaying has been called. It returns false if the player does not
        /// report success after MediaPath is set, in which case the error panel is shown, or if any
        /// exception is thrown. UI state from the previous video is cleared first, so a leftover
        /// error or status text is not shown over the new one.
        /// </summary>
        public bool StartVideo(string path, double position, int width, int height)
        {
            // A fresh load must pass 90% buffering before the player is revealed. Until then
            // Player_Buffer shows percentages.
            this.bufferingPending = true;
            this.isPlaying = false;
            this.errorPanel.Visibility = Visibility.Hidden;
            this.statusLabel.Visibility = Visibility.Hidden;
            this.statusOverlay.Visibility = Visibility.Hidden;
            this.errorLabel.Content = string.Empty;
            this.UpdateLayout();
            this.mediaPath = path;
            this.hideControlsTimer.Start();
            base.Topmost = true;
            this.statusOverlay.Visibility = Visibility.Visible;
            // The button shows the pause icon because playback is expected to begin.
            this.playPauseButton.Template = (ControlTemplate)base.FindResource("pauseButtonTemplate");
            this.positionTimer.Start();
            this.startPosition = position;
            this.elapsedLabel.Visibility = Visibility.Hidden;
            this.remainingLabel.Visibility = Visibility.Hidden;
            // Both timers are already running at this point, even if the load below fails or
            // throws.
            try
            {
                this.player.Visibility = Visibility.Hidden;
                this.player.MediaPath = path;
                // The code treats m_bSetError being true after MediaPath is set as a successful
                // open. Any other value takes the error branch.
                if (this.player.m_bSetError)
                {
                    // GetRotation fills works, and its first two entries are passed on as the
                    // video's width and height.
                    int[] works = new int[3];
                    int rotation = this.player.GetRotation(ref works);
                    // The match is a lowercase substring test anywhere in the path, so
                    // "D:\\Clips\\A.MOV" qualifies. Any exception while applying rotation and size
                    // falls back to 0° and 0x0.
                    if (path.ToLower().Contains(".mov") || path.ToLower().Contains(".m4v") || path.ToLower().Contains(".mp4"))
                    {
                        try
                        {
                            this.SetRotation(rotation);
                            this.SetVideoSize(works[0], works[1]);
                        }
                        catch
                        {
                            this.SetRotation(0);
                            this.SetVideoSize(0, 0);
                        }
                    }
                    else
                    {
                        // Other files get 0°, so a rotation from the previous video does not carry
                        // over.
                        this.SetRotation(0);
                    }
                    this.player.StartPlaying(this.startPosition);
                    this.isPlaying = true;
                    this.ShowWindow();
                }
                else
                {
                    // The window is shown first so the error panel becomes visible. The resource
                    // string's {0} receives a newline, the path, another newline and
                    // player.lastError.
                    this.ShowWindow();
                    this.errorLabel.Content = string.Format(this.resources.GetString("VideoError"), "\n" + this.mediaPath + "\n" + this.player.lastError);
                    this.errorPanel.Visibility = Visibility.Visible;
                    this.UpdateLayout();
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maximum is raised before Value is set, because a Slider defaults to a 0–10 range and
        /// would coerce 70 down to 10. Setting Value raises VolumeSlider_ValueChanged, so every
        /// show resets the player volume to 0.7.
        /// </summary>
        private void ShowWindow()
        {
            this.UpdateLayout();
            this.volumeSlider.Minimum = 0.0;
            this.volumeSlider.Maximum = 100.0;
            this.volumeSlider.Value = 70.0;
            this.volumeSlider.TickFrequency = 10.0;
            base.Show();
        }

        /// <summary>
        /// ResizeVideo reads rotateTransform.Angle and treats only 90 and 270 as quarter turns that
        /// swap the window's width and height.
        /// </summary>
        public void SetRotation(int angle)
        {
            this.rotation = angle;
            this.rotateTransform.Angle = angle;
            this.UpdateLayout();
        }

        /// <summary>
        /// StartVideo uses 0x0 as the fallback size when reading the rotation fails.
        /// </summary>
        public void SetVideoSize(int width, int height)
        {
            this.videoWidth = width;
            this.videoHeight = height;
        }

        /// <summary>
        /// Unlike HideAndStop, this leaves the window visible, the hide timer running and the
        /// button template unchanged.
        /// </summary>
        public void StopPlayback()
        {
            this.positionTimer.Stop();
            this.player.Stop(true);
            this.isPlaying = false;
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so it is reset here, and the hide
        /// timer is stopped. Otherwise the None cursor set by the hide timer would stay after the
        /// window is hidden.
        /// </summary>
        public void HideAndStop()
        {
            this.positionTimer.Stop();
            this.hideControlsTimer.Stop();
            this.player.Stop(true);
            this.isPlaying = false;
            this.playPauseButton.Template = (ControlTemplate)base.FindResource("playButtonTemplate");
            base.Hide();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// A level from 0 to 1 is scaled onto the slider, so 0.35 becomes 35, and ValueChanged then
        /// sets the player volume to 0.35. Once ShowWindow has run, the slider coerces values
        /// outside 0–100.
        /// </summary>
        public void SetVolumeFromLevel(double x)
        {
            this.ShowControls();
            this.volumeSlider.Value = x * 100.0;
        }

        /// <summary>
        /// Every call first shows the controls, even for a null or unknown command. "pause" acts
        /// even with no media loaded. "play", "scrub" and "stop" require a non-empty mediaPath and
        /// show the window if it is hidden. This path never notifies the server, whereas
        /// PlayPauseButton_Click does.
        /// </summary>
        public void HandleCommand(string command, double value)
        {
            this.ShowControls();
            if (command != null)
            {
                if (command == "pause")
                {
                    this.isPlaying = false;
                    this.playPauseButton.Template = (ControlTemplate)base.FindResource("playButtonTemplate");
                    this.player.Pause();
                    return;
                }
                if (command == "play")
                {
                    if (!string.IsNullOrEmpty(this.mediaPath))
                    {
                        this.isPlaying = true;
                        this.playPauseButton.Template = (ControlTemplate)base.FindResource("pauseButtonTemplate");
                        if (!base.IsVisible)
                        {
                            this.ShowWindow();
                        }
                        this.player.Play();
                        return;
                    }
                }
                else if (command == "scrub")
                {
                    if (!string.IsNullOrEmpty(this.mediaPath))
                    {
                        if (!base.IsVisible)
                        {
                            this.ShowWindow();
                        }
                        // value is read as seconds: 75.5 seeks to 1:15.5.
                        TimeSpan t = TimeSpan.FromSeconds(value);
                        this.player.Goto(t);
                        return;
                    }
                }
                else if (command == "stop")
                {
                    if (!string.IsNullOrEmpty(this.mediaPath))
                    {
                        if (!base.IsVisible)
                        {
                            this.ShowWindow();
                        }
                        // "stop" only stops the player. isPlaying, the button template and the
                        // timers are left as they are.
                        if (this.player != null)
                        {
                            this.player.Stop(true);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All outputs are in seconds. loaded and buffered both take player.Buffering, and rate is
        /// always 1.0.
        /// </summary>
        public void GetPlaybackTimes(ref double duration, ref double position, ref double rate, ref double loaded, ref double buffered)
        {
            TimeSpan durationSpan = this.player.Duration;
            TimeSpan positionSpan = this.player.Position;
            duration = durationSpan.TotalSeconds;
            TimeSpan buffering = this.player.Buffering;
            position = positionSpan.TotalSeconds;
            buffered = buffering.TotalSeconds;
            loaded = buffering.TotalSeconds;
            rate = 1.0;
        }

        /// <summary>
        /// Minutes are not padded when there are no hours: 125 s gives "2:05" and 3725 s gives
        /// "1:02:05". TimeSpan.Hours is the 0–23 component, so a span of a day or more drops its
        /// days.
        /// </summary>
        private string FormatTime(TimeSpan time)
        {
            if (time.Hours != 0)
            {
                return string.Format("{0}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
            }
            return string.Format("{0}:{1:00}", time.Minutes, time.Seconds);
        }

        private void PositionTimer_Tick(object aSender, EventArgs eArgs)
        {
            // Skipping the update while the thumb is dragged keeps the timer from pulling it back
            // under the user's pointer.
            if (!this.isDragging)
            {
                TimeSpan t = this.player.Position;
                this.positionSlider.Value = t.TotalSeconds;
                this.elapsedLabel.Content = this.FormatTime(t);
                // The remaining time is duration minus position: 300 s − 125 s shows "-2:55".
                this.remainingLabel.Content = "-" + this.FormatTime(this.player.Duration - t);
            }
        }

        /// <summary>
        /// The cursor is hidden on every tick. The fade runs only when no storyboard is active and
        /// the close button is fully opaque, so a second tick never restarts a fade already in
        /// progress.
        /// </summary>
        private void HideControlsTimer_Tick(object sender, EventArgs e)
        {
            Mouse.OverrideCursor = Cursors.None;
            this.hideControlsTimer.Stop();
            if (this.animationIdle && this.closeButton.Opacity == 1.0)
            {
                this.animationIdle = false;
                Storyboard storyboard = new Storyboard();
                storyboard.Completed += new EventHandler(this.Storyboard_Completed);
                TimeSpan timeSpan = TimeSpan.FromMilliseconds(500.0);
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                DoubleAnimation doubleAnimation2 = new DoubleAnimation();
                doubleAnimation.From = 1.0;
                doubleAnimation.To = 0.0;
                doubleAnimation.Duration = new Duration(timeSpan);
                doubleAnimation2.From = 1.0;
                doubleAnimation2.To = 0.0;
                doubleAnimation2.Duration = new Duration(timeSpan);
                Storyboard.SetTargetName(doubleAnimation2, this.closeButton.Name);
                Storyboard.SetTargetProperty(doubleAnimation2, new PropertyPath(UIElement.OpacityProperty));
                Storyboard.SetTargetName(doubleAnimation, this.controlBar.Name);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(doubleAnimation);
                storyboard.Children.Add(doubleAnimation2);
                // Begin(this) resolves the target names in this window's name scope. After
                // completion the animations hold their final value of 0, which is what
                // ShowControls tests for.
                storyboard.Begin(this);
            }
        }

        /// <summary>
        /// The window is hidden before the server is told, so any server reaction sees a stopped
        /// player.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.HideAndStop();
            this.server.VideoStopped();
        }

        /// <summary>
        /// Toggles playback from the on-screen button and reports the result to the server.
        /// Resuming sets bufferingPending again, so buffer percentages reappear until 90% is
        /// reached.
        /// </summary>
        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.isPlaying)
            {
                this.player.Pause();
                this.playPauseButton.Template = (ControlTemplate)base.FindResource("playButtonTemplate");
                this.isPlaying = false;
                this.server.VideoPaused();
                return;
            }
            this.player.Play();
            this.playPauseButton.Template = (ControlTemplate)base.FindResource("pauseButtonTemplate");
            this.isPlaying = true;
            this.bufferingPending = true;
            this.server.VideoPlaying();
        }

        private void PositionSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            this.isDragging = true;
        }

        /// <summary>
        /// The seek happens only when the drag ends, using the slider value in seconds. Until then
        /// the position timer leaves the slider alone.
        /// </summary>
        private void PositionSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.isDragging = false;
            this.player.Goto(TimeSpan.FromSeconds(this.positionSlider.Value));
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Maps the slider's 0–100 range onto the player's 0–1 volume: a value of 70 gives
            // 0.7f.
            this.player.Volume = (float)(this.volumeSlider.Value / 100.0);
        }

        /// <summary>
        /// Each branch applies its UI change synchronously through the dispatcher of
        /// App.GetVideoWindow(). When not playing, the overlay shows the searching text if
        /// searching is set and the paused text otherwise. When playing, 90% or more reveals the
        /// player and clears bufferingPending. Below 10% the player is hidden and pending is set
        /// again. From 10% to 89%, the percentage is shown only while pending is set, so a dip to
        /// 50% after a reveal changes nothing.
        /// </summary>
        private void Player_Buffer(int percent, bool searching)
        {
            // The request carries the percent and this window into the dispatcher delegates used
            // below.
            VideoWindow.VolumeRequest request = new VideoWindow.VolumeRequest();
            request.bufferPercent = percent;
            request.owner = this;
            if (!this.isPlaying)
            {
                if (searching)
                {
                    App.GetVideoWindow().Dispatcher.Invoke(new Action(delegate
                    {
                        this.statusLabel.Content = this.searchingText;
                        this.statusLabel.Visibility = Visibility.Visible;
                        this.statusOverlay.Visibility = Visibility.Visible;
                    }), new object[0]);
                    return;
                }
            }
            if (!this.isPlaying)
            {
                App.GetVideoWindow().Dispatcher.Invoke(new Action(delegate
                {
                    this.statusLabel.Content = this.pausedText;
                    this.statusLabel.Visibility = Visibility.Visible;
                    this.statusOverlay.Visibility = Visibility.Visible;
                }), new object[0]);
                return;
            }
            if (request.bufferPercent >= 90)
            {
                App.GetVideoWindow().Dispatcher.Invoke(new Action(delegate
                {
                    this.statusLabel.Visibility = Visibility.Hidden;
                    this.statusOverlay.Visibility = Visibility.Hidden;
                    this.player.Visibility = Visibility.Visible;
                }), new object[0]);
                this.bufferingPending = false;
                return;
            }
            if (request.bufferPercent < 10)
            {
                App.GetVideoWindow().Dispatcher.Invoke(new Action(request.ShowBuffering), new object[0]);
                this.bufferingPending = true;
                return;
            }
            if (this.bufferingPending)
            {
                App.GetVideoWindow().Dispatcher.Invoke(new Action(request.ShowBufferingPercent), new object[0]);
            }
        }

        /// <summary>
        /// The slider range is set only when the player reports that it is playing. LargeChange is
        /// a tenth of the duration, capped at 10: 60 s gives 6 and 300 s gives 10.
        /// </summary>
        private void Player_Start()
        {
            this.statusOverlay.Visibility = Visibility.Hidden;
            if (this.player.IsPlaying)
            {
                this.positionSlider.Maximum = this.player.Duration.TotalSeconds;
                this.positionSlider.SmallChange = 1.0;
                this.positionSlider.LargeChange = Math.Min(10.0, this.player.Duration.TotalSeconds / 10.0);
                this.elapsedLabel.Visibility = Visibility.Visible;
                this.remainingLabel.Visibility = Visibility.Visible;
                this.elapsedLabel.Content = this.FormatTime(this.player.Position);
                this.remainingLabel.Content = "-" + this.FormatTime(this.player.Duration - this.player.Position);
            }
            this.positionTimer.Start();
            this.server.VideoPlaying();
        }

        /// <summary>
        /// At the end of the media the button is reset to the play icon, the server is told
        /// playback stopped, and startPosition is returned to 0.
        /// </summary>
        private void Player_End()
        {
            this.isPlaying = false;
            this.player.Stop(true);
            App.GetVideoWindow().Dispatcher.Invoke(new Action(delegate
            {
                this.playPauseButton.Template = (ControlTemplate)base.FindResource("playButtonTemplate");
            }), new object[0]);
            this.server.VideoStopped();
            this.startPosition = 0.0;
        }

        /// <summary>
        /// The shown text is built from player.lastError and the current path, in the same format
        /// as StartVideo's error branch.
        /// </summary>
        private void Player_Failed(int code, string message)
        {
            this.server.VideoStopped();
            this.errorLabel.Content = string.Format(this.resources.GetString("VideoError"), "\n" + this.mediaPath + "\n" + this.player.lastError);
            this.errorPanel.Visibility = Visibility.Visible;
            this.UpdateLayout();
        }

        private void Player_Loaded()
        {
            this.server.VideoLoading();
        }

        /// <summary>
        /// Escape behaves like the close button: the window is hidden, playback stops and the
        /// server is notified.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.HideAndStop();
                this.server.VideoStopped();
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            this.ShowControls();
        }

        /// <summary>
        /// The cursor is restored on every call. The 100 ms fade-in runs only when no storyboard is
        /// active and the control bar has faded to 0. Calling Stop then Start restarts the
        /// five-second countdown, so moving the mouse every two seconds keeps the controls visible.
        /// </summary>
        private void ShowControls()
        {
            Mouse.OverrideCursor = Cursors.Arrow;
            if (this.animationIdle && this.controlBar.Opacity == 0.0)
            {
                this.animationIdle = false;
                Storyboard storyboard = new Storyboard();
                storyboard.Completed += new EventHandler(this.Storyboard_Completed);
                TimeSpan timeSpan = TimeSpan.FromMilliseconds(100.0);
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                DoubleAnimation doubleAnimation2 = new DoubleAnimation();
                doubleAnimation.From = 0.0;
                doubleAnimation.To = 1.0;
                doubleAnimation.Duration = new Duration(timeSpan);
                doubleAnimation2.From = 0.0;
                doubleAnimation2.To = 1.0;
                doubleAnimation2.Duration = new Duration(timeSpan);
                Storyboard.SetTargetName(doubleAnimation2, this.closeButton.Name);
                Storyboard.SetTargetProperty(doubleAnimation2, new PropertyPath(UIElement.OpacityProperty));
                Storyboard.SetTargetName(doubleAnimation, this.controlBar.Name);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(doubleAnimation);
                storyboard.Children.Add(doubleAnimation2);
                storyboard.Begin(this);
            }
            this.hideControlsTimer.Stop();
            this.hideControlsTimer.Start();
        }

        /// <summary>
        /// Both the fade-in and the fade-out end here, which reopens the gate for the next
        /// animation.
        /// </summary>
        private void Storyboard_Completed(object sender, EventArgs e)
        {
            this.animationIdle = true;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing happens only while the overlay is hidden, that is, after a video has been
            // revealed.
            if (this.statusOverlay.Visibility == Visibility.Hidden)
            {
                this.ResizeVideo();
            }
        }

        /// <summary>
        /// Sizes the container to fit the window while keeping the image's aspect ratio. Integer
        /// division imageWidth / imageHeight &gt; 0 means width &gt;= height. Each branch first
        /// fills one window dimension, then clamps to the other if it overflows. Sizes are
        /// truncated to whole pixels. Example: a 1080x1920 image in a 1600x900 window gives height 900, ratio 1920/900
        /// = 2.133, width 1080/2.133 = 506.
        /// </summary>
        private void ResizeVideo()
        {
            int imageWidth = (int)this.videoImage.Width;
            int imageHeight = (int)this.videoImage.Height;
            if (imageWidth != 0 && imageHeight != 0)
            {
                // For quarter turns the container is sized before rotation, so window height and
                // width swap roles. For example, 1920x1080 turned 90° in a 1600x900 window gives a
                // container width of 900 and a height of 1080 / (1920 / 900) = 506, which the turn
                // displays as 506 by 900.
                if (this.rotateTransform.Angle == 90.0 || this.rotateTransform.Angle == 270.0)
                {
                    if (imageWidth / imageHeight > 0)
                    {
                        this.videoContainer.Width = base.ActualHeight;
                        this.videoContainer.Height = (int)(imageHeight / (imageWidth / base.ActualHeight));
                        if (this.videoContainer.Height > base.ActualWidth)
                        {
                            this.videoContainer.Height = base.ActualWidth;
                            this.videoContainer.Width = (int)(imageWidth / (imageHeight / base.ActualWidth));
                        }
                    }
                    else
                    {
                        this.videoContainer.Height = base.ActualWidth;
                        this.videoContainer.Width = (int)(imageWidth / (imageHeight / base.ActualWidth));
                        if (this.videoContainer.Width > base.ActualHeight)
                        {
                            this.videoContainer.Width = base.ActualHeight;
                            this.videoContainer.Height = (int)(imageHeight / (imageWidth / base.ActualHeight));
                        }
                    }
                }
                else if (imageWidth / imageHeight > 0)
                {
                    this.videoContainer.Width = base.ActualWidth;
                    this.videoContainer.Height = (int)(imageHeight / (imageWidth / base.ActualWidth));
                    if (this.videoContainer.Height > base.ActualHeight)
                    {
                        this.videoContainer.Height = base.ActualHeight;
                        this.videoContainer.Width = (int)(imageWidth / (imageHeight / base.ActualHeight));
                    }
                }
                else
                {
                    this.videoContainer.Height = base.ActualHeight;
                    this.videoContainer.Width = (int)(imageWidth / (imageHeight / base.ActualHeight));
                    if (this.videoContainer.Width > base.ActualWidth)
                    {
                        this.videoContainer.Width = base.ActualWidth;
                        this.videoContainer.Height = (int)(imageHeight / (imageWidth / base.ActualWidth));
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // In windowed mode (RunWindowed) the constructor made the window resizable, and it
            // stays as it is.
            if (this.ResizeMode != ResizeMode.NoResize)
            {
                return;
            }
            this.WindowState = WindowState.Maximized;
            this.WindowStyle = WindowStyle.None;
        }

        /// <summary>
        /// Closing is always cancelled. The video stops and the window is only hidden, so the same
        /// instance is reused for later videos.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.server.VideoStopped();
            this.HideAndStop();
        }

        private DispatcherTimer positionTimer;

        private DispatcherTimer hideControlsTimer;

        /// <summary>
        /// Set only while the position thumb is dragged. It suppresses PositionTimer_Tick updates.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// This window's own view of playback. It drives the play/pause toggle and the branches in
        /// Player_Buffer.
        /// </summary>
        private bool isPlaying;

        private double startPosition;

        /// <summary>
        /// True while no fade storyboard is running. Storyboard_Completed sets it back to true.
        /// </summary>
        private bool animationIdle = true;

        private StreamServer server;

        private ResourceManager resources;

        private int videoWidth;

        private int videoHeight;

        private int rotation;

        private string mediaPath;

        private FFmpegControl player;

        private string bufferingText;

        private string searchingText;

        private string pausedText;

        /// <summary>
        /// Set while a load or resume has not yet reached 90% buffering. It lets Player_Buffer show
        /// intermediate percentages.
        /// </summary>
        private bool bufferingPending = true;

        private sealed partial class VolumeRequest
        {
            /// <summary>
            /// Being nested, this class can reach the window's private controls and strings from
            /// inside dispatcher delegates.
            /// </summary>
            public VideoWindow owner;

            public int bufferPercent;

            /// <summary>
            /// Below 10%: the player is hidden behind the buffering text.
            /// </summary>
            public void ShowBuffering()
            {
                this.owner.statusLabel.Content = this.owner.bufferingText;
                this.owner.statusLabel.Visibility = Visibility.Visible;
                this.owner.statusOverlay.Visibility = Visibility.Visible;
                this.owner.player.Visibility = Visibility.Hidden;
            }

            /// <summary>
            /// 10 to 89% while a reveal is pending: the buffering text with the percent.
            /// </summary>
            public void ShowBufferingPercent()
            {
                this.owner.statusLabel.Content = this.owner.bufferingText + " " + this.bufferPercent + "%";
                this.owner.statusLabel.Visibility = Visibility.Visible;
                this.owner.statusOverlay.Visibility = Visibility.Visible;
            }
        }
    }
}
