/*
 * Shows the current track's album, artist, title and cover in a window that is kept and reused,
 * since closing only hides it. ShowAlbum shows the window and starts two timers: one flips the
 * layout every 30 seconds, and the other hides the cursor and close button after 5 seconds without
 * mouse movement. Later calls go through UpdateAlbum, which also restarts the zoom animation. Each
 * update runs through a small state object on a dispatcher, which fills the text and hands the new
 * cover through coverImage to a rotate-out and rotate-in animation pair. The constructor reads
 * from the registry whether the window fills the screen or runs as an ordinary resizable window.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace Aerodrom
{
	public sealed partial class AlbumInfoWindow : Window
	{
		/// <summary>
		/// One-shot timer: each mouse move restarts it, and its tick stops it again.
		/// </summary>
		private DispatcherTimer hideCursorTimer;

		/// <summary>
		/// Only stored here; nothing in this class reads it.
		/// </summary>
		private StreamServer streamServer;

		/// <summary>
		/// Holds the next cover between RotateAlbumState.Run and RotateOutStoryboard_Completed,
		/// which moves it into coverView; null clears the cover.
		/// </summary>
		public BitmapImage coverImage;

		public Storyboard rotateInStoryboard;

		public Storyboard rotateOutStoryboard;

		public Storyboard zoomOutStoryboard;

		public Storyboard zoomInStoryboard;

		public Storyboard flipStoryboard;

		public Storyboard flipBackStoryboard;

		private DispatcherTimer flipTimer;

		/// <summary>
		/// Tells FlipTimer_Tick which direction comes next, so successive ticks alternate between
		/// flipping and flipping back.
		/// </summary>
		private bool isFlipped;

		/// <summary>
		/// False while a close-button fade is running, so mouse moves and timer ticks don't start
		/// overlapping fades; FadeStoryboard_Completed sets it back.
		/// </summary>
		private bool closeButtonReady = true;

		public AlbumInfoWindow(StreamServer streamServer)
		{
			this.streamServer = streamServer;
			InitializeComponent();
			flipTimer = new DispatcherTimer();
			flipTimer.Interval = TimeSpan.FromSeconds(30.0);
			flipTimer.Tick += FlipTimer_Tick;
			// The Completed handlers hooked here chain the animations: rotate-out swaps the image
			// and starts rotate-in, and zoom-out starts zoom-in.
			rotateInStoryboard = (Storyboard)TryFindResource("rotateImageInStoryBoard2");
			rotateInStoryboard.Completed += RotateInStoryboard_Completed;
			rotateOutStoryboard = (Storyboard)TryFindResource("rotateImageOutStoryBoard2");
			rotateOutStoryboard.Completed += RotateOutStoryboard_Completed;
			flipStoryboard = (Storyboard)TryFindResource("StoryFlip");
			flipBackStoryboard = (Storyboard)TryFindResource("StoryFlipBack");
			zoomOutStoryboard = (Storyboard)TryFindResource("zoomOutStoryBoard");
			zoomOutStoryboard.Completed += ZoomOutStoryboard_Completed;
			zoomInStoryboard = (Storyboard)TryFindResource("zoomInStoryBoard");
			zoomInStoryboard.Completed += ZoomInStoryboard_Completed;
			hideCursorTimer = new DispatcherTimer();
			hideCursorTimer.Interval = TimeSpan.FromSeconds(5.0);
			hideCursorTimer.Tick += HideCursorTimer_Tick;
			try
			{
				Uri uriSource = null;
				OperatingSystem oSVersion = Environment.OSVersion;
				// Picks one of two icons by OS major version; any failure to load the icon leaves
				// the default icon in place.
				if (oSVersion.Version.Major < 6)
				{
					uriSource = new Uri("pack://application:,,,/AerodromXP.ico", UriKind.RelativeOrAbsolute);
				}
				else
				{
					uriSource = new Uri("pack://application:,,,/Aerodrom.ico", UriKind.RelativeOrAbsolute);
				}
				base.Icon = BitmapFrame.Create(uriSource);
			}
			catch
			{
			}
			Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\funkyf@ctory Development\\Aerodrom\\", writable: true);
			// A missing or false RunWindowed value keeps the borderless full-screen style, and
			// Window_Loaded treats ResizeMode.NoResize as the sign of that mode.
			if (registryKey.GetValue("RunWindowed") == null || !Convert.ToBoolean(registryKey.GetValue("RunWindowed")))
			{
				base.ResizeMode = ResizeMode.NoResize;
				base.ShowInTaskbar = false;
			}
			else
			{
				base.WindowState = WindowState.Normal;
				base.ResizeMode = ResizeMode.CanResizeWithGrip;
				WindowStyle = WindowStyle.SingleBorderWindow;
				// WPF does not allow a transparent window unless WindowStyle is None, so
				// transparency has to go along with the bordered style.
				AllowsTransparency = false;
				closeButton.Visibility = Visibility.Hidden;
			}
			registryKey.Close();
		}

		public void ShowAlbum(Track art)
		{
			ShowState state = new ShowState();
			state.request = art;
			state.owner = this;
			// The timers, Topmost and the layout are set up only on first show; a window that is
			// already visible just gets its content updated.
			if (!base.IsVisible)
			{
				flipTimer.Start();
				hideCursorTimer.Start();
				Topmost = true;
				try
				{
					App.GetAlbumInfoWindow().Dispatcher.Invoke(new Action(state.Run));
				}
				catch (Exception)
				{
				}
				// Collapsed before Show and sized after it, because ActualWidth stays 0 until the
				// window has been laid out. For a grid 1920 wide, the margin and panel width both
				// become 640.
				sidePanel.Width = 0.0;
				Show();
				detailsGrid.Margin = new Thickness(mainGrid.ActualWidth / 3.0, 0.0, 0.0, 0.0);
				sidePanel.Width = mainGrid.ActualWidth / 3.0;
			}
			else
			{
				// fadeout true makes ShowImmediateState restart the zoom animation before it swaps
				// the content.
				UpdateAlbum(art, fadeout: true);
			}
		}

		public void UpdateAlbum(Track art, bool fadeout)
		{
			ShowImmediateState state = new ShowImmediateState();
			state.request = art;
			state.immediate = fadeout;
			state.owner = this;
			try
			{
				App.GetAlbumInfoWindow().Dispatcher.Invoke(new Action(state.Run));
			}
			catch (Exception)
			{
			}
		}

		public void ResetZoom()
		{
			// Both storyboards are stopped first so a zoom already under way restarts from its
			// beginning. ZoomOutStoryboard_Completed then collapses flipScale and starts zoom-in,
			// whose handler sets flipScale back to 1.
			zoomOutStoryboard.Stop();
			zoomInStoryboard.Stop();
			zoomOutStoryboard.Begin();
		}

		public void SetAlbumInfo(Track art)
		{
			SetAlbumState state = new SetAlbumState();
			state.request = art;
			state.owner = this;
			try
			{
				App.GetAlbumInfoWindow().Dispatcher.Invoke(new Action(state.Run));
			}
			catch (Exception)
			{
			}
		}

		public void SetCoverAlbum(Track art)
		{
			RotateAlbumState state = new RotateAlbumState();
			state.request = art;
			state.owner = this;
			try
			{
				App.GetAlbumInfoWindow().Dispatcher.Invoke(new Action(state.Run));
			}
			catch (Exception)
			{
			}
		}

		public void StopFlipAndHide()
		{
			flipTimer.Stop();
			hideCursorTimer.Stop();
			// Invoking a delegate through Dispatcher.Invoke on the dispatcher's own thread runs it
			// at once, so the window is hidden when this returns.
			App.GetAlbumInfoWindow().Dispatcher.Invoke(new Action(HideWindow));
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			flipTimer.Stop();
			hideCursorTimer.Stop();
			Hide();
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				StopFlipAndHide();
			}
		}

		private void HideCursorTimer_Tick(object sender, EventArgs e)
		{
			// OverrideCursor applies to the whole application, not only this window;
			// Window_MouseMove sets the arrow back.
			Mouse.OverrideCursor = Cursors.None;
			hideCursorTimer.Stop();
			// Opacity here reads the animated value, which the previous fade holds at its end
			// value, so it is exactly 1 only after a fade-in has finished or before any fade has
			// run.
			if (closeButtonReady && closeButton.Opacity == 1.0)
			{
				closeButtonReady = false;
				Storyboard storyboard = new Storyboard();
				storyboard.Completed += FadeStoryboard_Completed;
				TimeSpan duration = TimeSpan.FromMilliseconds(500.0);
				DoubleAnimation doubleAnimation = new DoubleAnimation();
				doubleAnimation.From = 1.0;
				doubleAnimation.To = 0.0;
				doubleAnimation.Duration = new Duration(duration);
				Storyboard.SetTargetName(doubleAnimation, closeButton.Name);
				Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(OpacityProperty));
				storyboard.Children.Add(doubleAnimation);
				storyboard.Begin(this);
			}
		}

		private void Window_MouseMove(object sender, MouseEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Arrow;
			if (closeButtonReady && closeButton.Opacity == 0.0)
			{
				closeButtonReady = false;
				Storyboard storyboard = new Storyboard();
				storyboard.Completed += FadeStoryboard_Completed;
				TimeSpan duration = TimeSpan.FromMilliseconds(100.0);
				DoubleAnimation doubleAnimation = new DoubleAnimation();
				doubleAnimation.From = 0.0;
				doubleAnimation.To = 1.0;
				doubleAnimation.Duration = new Duration(duration);
				Storyboard.SetTargetName(doubleAnimation, closeButton.Name);
				Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(OpacityProperty));
				storyboard.Children.Add(doubleAnimation);
				storyboard.Begin(this);
			}
			// Stopping and restarting the timer resets its 5-second countdown, so the cursor hides
			// only after 5 seconds with no movement.
			hideCursorTimer.Stop();
			hideCursorTimer.Start();
		}

		private void FadeStoryboard_Completed(object sender, EventArgs e)
		{
			closeButtonReady = true;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// In windowed mode (RunWindowed) the constructor made the window resizable, and it
			// stays as it is.
			if (base.ResizeMode != ResizeMode.NoResize)
			{
				return;
			}
			base.WindowState = WindowState.Maximized;
			WindowStyle = WindowStyle.None;
			IntPtr hWnd = new WindowInteropHelper(this).Handle;
			WindowPlacer.PlaceWindow(hWnd);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Closing is turned into hiding so the same instance can be shown again by ShowAlbum.
			e.Cancel = true;
			hideCursorTimer.Stop();
			Hide();
		}

		private void RotateInStoryboard_Completed(object sender, EventArgs e)
		{
			// Queued rather than set directly, so ScaleX is reset to 1 after the storyboard has
			// finished its completion work.
			coverView.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(ResetCoverScale));
		}

		private void RotateOutStoryboard_Completed(object sender, EventArgs e)
		{
			try
			{
				// ScaleX is set to 0 before the new image appears so the rotate-in starts from an
				// edge-on cover.
				coverScale.ScaleX = 0.0;
				coverView.Source = coverImage;
				rotateInStoryboard.Begin();
			}
			catch (Exception)
			{
			}
		}

		private void ZoomOutStoryboard_Completed(object sender, EventArgs e)
		{
			coverView.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(HideFlipScale));
			zoomInStoryboard.Begin();
		}

		private void ZoomInStoryboard_Completed(object sender, EventArgs e)
		{
			try
			{
				flipScale.ScaleX = 1.0;
				flipScale.ScaleY = 1.0;
			}
			catch (Exception)
			{
			}
		}

		private void FlipTimer_Tick(object sender, EventArgs e)
		{
			if (isFlipped)
			{
				isFlipped = false;
				flipBackStoryboard.Begin();
				return;
			}
			isFlipped = true;
			// Before each flip, the key frames are recomputed from the current width so the motion
			// fits a resized window. For a width of 1500, flip1 frames become 970 (1500/3*2-30)
			// and flip2 frames become -450 (-1500/3+50). The flip-back storyboard is used
			// unchanged.
			foreach (Timeline child in flipStoryboard.Children)
			{
				DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames = child as DoubleAnimationUsingKeyFrames;
				if (doubleAnimationUsingKeyFrames.Name == "flip1")
				{
					foreach (object keyFrame in doubleAnimationUsingKeyFrames.KeyFrames)
					{
						SplineDoubleKeyFrame splineDoubleKeyFrame = keyFrame as SplineDoubleKeyFrame;
						splineDoubleKeyFrame.Value = mainGrid.ActualWidth / 3.0 * 2.0 - 30.0;
					}
				}
				if (doubleAnimationUsingKeyFrames.Name == "flip2")
				{
					foreach (object keyFrame2 in doubleAnimationUsingKeyFrames.KeyFrames)
					{
						SplineDoubleKeyFrame splineDoubleKeyFrame2 = keyFrame2 as SplineDoubleKeyFrame;
						splineDoubleKeyFrame2.Value = 0.0 - mainGrid.ActualWidth / 3.0 + 50.0;
					}
				}
			}
			flipStoryboard.Begin();
		}

		private void HideWindow()
		{
			Hide();
		}

		private void ResetCoverScale()
		{
			coverScale.ScaleX = 1.0;
		}

		private void HideFlipScale()
		{
			flipScale.ScaleX = 0.0;
			flipScale.ScaleY = 0.0;
		}

		private sealed partial class ShowState
		{
			public AlbumInfoWindow owner;

			public Track request;

			public void Run()
			{
				// SetAlbumInfo and SetCoverAlbum each dispatch their own state object, so calling
				// them from a delegate already on that dispatcher runs them in order.
				owner.SetAlbumInfo(request);
				owner.SetCoverAlbum(request);
			}
		}

		private sealed partial class ShowImmediateState
		{
			public AlbumInfoWindow owner;

			public Track request;

			public bool immediate;

			public void Run()
			{
				if (immediate)
				{
					owner.ResetZoom();
				}
				owner.SetAlbumInfo(request);
				owner.SetCoverAlbum(request);
			}
		}

		private sealed partial class SetAlbumState
		{
			public AlbumInfoWindow owner;

			public Track request;

			public void Run()
			{
				owner.albumTitleText.Text = request.Album;
				owner.artistNameText.Text = string.IsNullOrEmpty(request.Artist) ? LocalizedStrings.UnknownArtist() : request.Artist;
				// When there is a title, the number comes first: TrackCount 3 with title "Intro"
				// gives "3. Intro". When the title is empty, the unknown-title text is shown
				// alone, without a number.
				owner.trackCountText.Text = string.IsNullOrEmpty(request.Title) ? LocalizedStrings.UnknownTitle() : request.TrackCount + ". " + request.Title;
			}
		}

		private sealed partial class RotateAlbumState
		{
			public AlbumInfoWindow owner;

			public Track request;

			/// <summary>
			/// The cover turns away, and RotateOutStoryboard_Completed turns the new one in. A
			/// track without a cover clears it.
			/// </summary>
			public void Run()
			{
				BitmapImage cover = null;
				if (request.Cover != null)
				{
					cover = new BitmapImage();
					cover.BeginInit();
					// OnLoad decodes the whole image during EndInit, so the bitmap no longer needs
					// the MemoryStream after that.
					cover.CacheOption = BitmapCacheOption.OnLoad;
					cover.StreamSource = new System.IO.MemoryStream(request.Cover);
					cover.EndInit();
				}
				owner.coverImage = cover;
				owner.rotateOutStoryboard.Begin();
			}
		}
	}
}
