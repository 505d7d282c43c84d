/*
 * Shows photos pushed by a StreamServer, full-screen or, when RunWindowed is set, in a resizable
 * window. Two stacked Image controls alternate: the index flips between 0 and 1 on each new photo,
 * and the image now current receives it. When useDissolve is set, a timer asks the stream server
 * for the next random image; otherwise a shared storyboard slowly pans and zooms the current
 * image. An activity timer hides the cursor and fades out the overlay button after five seconds
 * without mouse movement. Closing the window only hides it, and the timers and storyboard stop
 * until the next photo.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using ZeroconfService;
using System.Management;
using System.IO;

namespace Aerodrom
{
    /// <summary>
    /// Interaktionslogik für PhotoWindow.xaml
    /// </summary>
    public sealed partial class PhotoWindow : Window
    {
        #region Private data members
        /// <summary>
        /// Zero, so the storyboard duration comes from m_MaxMoveTimeSeconds alone: 0 + 10 gives 10
        /// seconds.
        /// </summary>
        private TimeSpan m_MaxMoveTime                     = TimeSpan.Zero;
        /// <summary>
        /// Counts down five seconds of mouse inactivity; OnMouseMove restarts it.
        /// </summary>
        private DispatcherTimer m_ActivityTimer            = null;
        /// <summary>
        /// Ticks every 10 seconds at first. A "Dissolve" photo sets it to 5 seconds, and nothing
        /// here sets it back.
        /// </summary>
        private DispatcherTimer m_DissolveTimer            = null;
        private Image[] m_Images;
        private Storyboard m_MoveStoryboard                = null;
        private StreamServer m_PlaybackController          = null;
        /// <summary>
        /// Index of the image now on top; (i + 1) % 2 turns 0 into 1 and 1 into 0.
        /// </summary>
        private int m_CurrentImageIndex                    = 0;
        /// <summary>
        /// Cleared while an overlay-button fade runs and set again by StoryCompleted, so only one
        /// fade runs at a time.
        /// </summary>
        private bool m_IsAnimationTriggerable              = true;

        private double m_MaxMoveTimeSeconds                = 10;
        private double m_DissolveTimeSeconds               = 5;
        private double m_DissolveAnimeTimeSeconds          = 0.5;
        /// <summary>
        /// Starts at 1 second and becomes 0.5 seconds after the first "Dissolve" photo.
        /// </summary>
        private double m_FadeTimeSeconds                   = 1;
        #endregion

        #region Constructor & destructor
        
        public PhotoWindow(StreamServer playbackController)
        {
            this.m_PlaybackController = playbackController;
            // LoadAnimation and the image array need the XAML resources and named elements, so
            // they come after InitializeComponent.
            InitializeComponent();

            LoadAnimation();
            this.m_Images = new [] { PrimaryImage, SecondaryImage };

            // Initialize timers
            this.m_ActivityTimer = new DispatcherTimer();
            this.m_ActivityTimer.Interval = TimeSpan.FromSeconds(5);
            this.m_ActivityTimer.Tick += this.m_ActivityTimer_Tick;

            this.m_DissolveTimer = new DispatcherTimer();
            this.m_DissolveTimer.Interval = TimeSpan.FromSeconds(m_MaxMoveTimeSeconds);
            this.m_DissolveTimer.Tick += this.m_DissolveTimer_Tick;

            // Windows Icons
            try
            {
                OperatingSystem os = Environment.OSVersion;
                Uri iconUri;
                // Windows versions with a major version below 6 get the other icon. A failure here
                // leaves the default icon.
                if (os.Version.Major < 6)
                {
                    iconUri = new Uri("pack://application:,,,/AerodromXP.ico", UriKind.RelativeOrAbsolute);
                }
                else
                {
                    iconUri = new Uri("pack://application:,,,/Aerodrom.ico", UriKind.RelativeOrAbsolute);
                }
                Icon = BitmapFrame.Create(iconUri);
            }
            catch (Exception ) { }
            
            // If RunWindowed there is no Fullscreen Mode
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\funkyf@ctory Development\\Aerodrom\\", true);
            object runWindowed = registryKey.GetValue("RunWindowed");
            registryKey.Close();
            // A missing or false RunWindowed keeps the full-screen setup, which OnWindowLoaded
            // completes. Windowed mode also hides the overlay button.
            if (runWindowed == null || Convert.ToBoolean(runWindowed) == false)
            {
                ResizeMode = ResizeMode.NoResize;
                ShowInTaskbar = false;
            }
            else
            {
                this.WindowState = WindowState.Normal;
                this.ResizeMode = ResizeMode.CanResizeWithGrip;
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.AllowsTransparency = false;
                OverlayButton.Visibility = Visibility.Hidden;
            }
            // A 100 by 100 picture sits bottom left with a 20 margin, and three labels at left
            // margin 130 sit at bottom margins 80, 50 and 20, stacked beside it.
            Image buf = new Image ();
            buf.Width = 100;
            buf.Height = 100;
            BitmapImage
            bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri("pack://application:,,,/Aerodrom;component/Resources/SplashScreen.png");
            bitmapImage.EndInit();
            buf.Source = bitmapImage;
            buf.VerticalAlignment   = VerticalAlignment.Bottom;
            buf.HorizontalAlignment = HorizontalAlignment.Left;
            buf.Margin = new Thickness(20, 0, 0, 20);
            RootGrid.Children.Add(buf);
            /*
             * Label = Title
             */
            Label label = new Label();
            label.Content = "Aerodrom";
            label.Foreground = new SolidColorBrush(Colors.White);
            label.FontSize = 24;
            label.VerticalAlignment = VerticalAlignment.Bottom;
            label.Margin = new Thickness(130, 0, 0, 80);
            RootGrid.Children.Add(label);
            /*
             * Label = DEMO
             */
            Label border = new Label();
            border.Content = "DEMOVERSION";
            border.Foreground = new SolidColorBrush(Colors.White);
            border.FontSize = 24;
            border.VerticalAlignment = VerticalAlignment.Bottom;
            border.Margin = new Thickness(130, 0, 0, 50);
            RootGrid.Children.Add(border);
            /*
             * Label = Link
             */
            Label link = new Label();
            link.Content = "http://mironia.example/";
            link.Foreground = new SolidColorBrush(Colors.White);
            link.FontSize = 24;
            link.VerticalAlignment = VerticalAlignment.Bottom;
            link.Margin = new Thickness(130, 0, 0, 20);
            RootGrid.Children.Add(link);
            //
            UpdateLayout();
        }
        #endregion

        private void LoadAnimation()
        {
            this.m_MoveStoryboard = (Storyboard)FindResource("MoveStoryboard");
            // Each child timeline gets the same 10 second duration and an empty target name,
            // because ZoomAndScroll targets the image object itself with SetTarget.
            this.m_MoveStoryboard.Duration = new Duration(m_MaxMoveTime.Add(TimeSpan.FromSeconds(m_MaxMoveTimeSeconds)));

            foreach (Timeline timeline in this.m_MoveStoryboard.Children)
            {
                timeline.Duration = this.m_MoveStoryboard.Duration;
                Storyboard.SetTargetName(timeline, "");
            }
        }

        public void ShowPhoto (BitmapImage image, String transitionType, bool useDissolve)
        {
            try
            {
                // After each photo the cursor hides five seconds later unless the mouse moves.
                this.m_ActivityTimer.Start();
                this.Topmost = true;

                switch (transitionType)
                {
                    // A "Dissolve" photo clears the transforms of both images and shortens both
                    // the slideshow interval and the fade time; these values stay for later
                    // photos.
                    case "Dissolve":
                        TransformGroup imageATransformGroup = (TransformGroup)m_Images[0].RenderTransform;
                        imageATransformGroup.Children.Clear();
                        TransformGroup imageBTransformGroup = (TransformGroup)m_Images[1].RenderTransform;
                        imageBTransformGroup.Children.Clear();
                        this.m_DissolveTimer.Interval = TimeSpan.FromSeconds(m_DissolveTimeSeconds);
                        this.m_FadeTimeSeconds = this.m_DissolveAnimeTimeSeconds;
                        break;
                    default:
                        break;
                }
                // With useDissolve the slideshow timer runs and the transforms stay as they are.
                // Otherwise each image gets a fresh translate and scale pair for ZoomAndScroll to
                // animate.
                if (useDissolve == true)
                    this.m_DissolveTimer.Start ();
                else
                {
                    TransformGroup imageATransformGroup = (TransformGroup)m_Images[0].RenderTransform;
                    imageATransformGroup.Children.Clear();
                    imageATransformGroup.Children.Add(new TranslateTransform());
                    imageATransformGroup.Children.Add(new ScaleTransform());
                    TransformGroup imageBTransformGroup = (TransformGroup)m_Images[1].RenderTransform;
                    imageBTransformGroup.Children.Clear();
                    imageBTransformGroup.Children.Add(new TranslateTransform());
                    imageBTransformGroup.Children.Add(new ScaleTransform());
                }
                
                // On the first show both images get the same photo, so the result looks the same
                // whichever one ends up on top. From index 0, image 0 is filled, the index becomes
                // 1, and image 1 is filled.
                if (!IsVisible)
                {
                    Image visibleImg = m_Images[this.m_CurrentImageIndex];           // A
                    visibleImg.Source = image;                                       // A = LoadedImage
                    this.m_CurrentImageIndex = (this.m_CurrentImageIndex + 1) % 2;
                    visibleImg = m_Images[this.m_CurrentImageIndex];                 // B
                    visibleImg.Source = image;                                       // B = LoadedImage
                    Show();
                }
                else if (string.IsNullOrEmpty(transitionType))
                {
                    // An empty transition swaps the images instantly by opacity, with no
                    // animation. The fades that a Dissolve photo left holding are removed first,
                    // so the local values count.
                    Image visibleImage = m_Images[this.m_CurrentImageIndex];
                    visibleImage.BeginAnimation(Image.OpacityProperty, null);
                    visibleImage.Opacity = 0.0;

                    this.m_CurrentImageIndex = (this.m_CurrentImageIndex + 1) % 2;
                    visibleImage = m_Images[this.m_CurrentImageIndex];

                    visibleImage.BeginAnimation(Image.OpacityProperty, null);
                    visibleImage.Source = image;
                    visibleImage.Opacity = 1.0;
                    UpdateLayout();
                }
                else
                {
                    // From index 1, image 1 is faded out and image 0 receives the new photo and
                    // becomes current.
                    int indexHidden = this.m_CurrentImageIndex;
                    this.m_CurrentImageIndex = (this.m_CurrentImageIndex + 1) % 2;
                    int indexToShow = this.m_CurrentImageIndex;

                    Image hidingImage = m_Images[indexHidden];
                    Image newImage = m_Images[indexToShow];

                    newImage.Source = image;

                    // The designer runs no animations.
                    if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this) == false)
                    {
                        // Only "Dissolve" animates. Any other non-empty type just sets the new
                        // source and leaves both opacities as they were.
                        switch (transitionType)
                        {
                            case "Dissolve":
                                this.FadeImageIn(newImage);
                                this.FadeImageOut(hidingImage);
                                break;
                            default:
                                break;
                        }
                    }
                }
                // A photo outside a slideshow drifts and zooms slowly, with the transforms laid
                // out above.
                if (useDissolve == false)
                    this.ZoomAndScroll(m_Images[this.m_CurrentImageIndex]);
            }
            catch (Exception)
            {
                // Could not show image
            }
        }

        private void m_DissolveTimer_Tick(object sender, EventArgs e)
        {
            // The DispatcherTimer repeats each interval until HideWindow stops it, so the
            // slideshow keeps requesting images while the window is visible.
            this.m_PlaybackController.ShowNextRandomImage();
        }

        /// <summary>
        /// Stopping the timers keeps ticks from requesting images, or hiding the cursor, while the
        /// window is hidden.
        /// </summary>
        public void HideWindow()
        {
            // The storyboard was begun as controllable, which lets it be stopped here.
            this.m_MoveStoryboard.Stop();
            this.m_DissolveTimer.Stop();
            this.m_ActivityTimer.Stop();
            this.Hide();
        }
        
        private void FadeImageIn(Image image)
        {
            // The frozen animation keeps holding its end value after it finishes, which the
            // empty-transition path in ShowPhoto has to clear.
            DoubleAnimation fadeInAnimation = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromSeconds(m_FadeTimeSeconds)));
            fadeInAnimation.Freeze();
            image.BeginAnimation(Image.OpacityProperty, fadeInAnimation);
        }

        private void FadeImageOut(Image image)
        {
            DoubleAnimation fadeOutAnimation = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromSeconds(m_FadeTimeSeconds)));
            fadeOutAnimation.Freeze();
            image.BeginAnimation(Image.OpacityProperty, fadeOutAnimation);
        }

        private void ZoomAndScroll(Image image)
        {
            // build the animated transform for the top image   
            double offset = this.Width / 10;
            // Scales are picked in thousandths. With Width 1920, offset is 192, so scales fall
            // between 1.192 and 1.575 and each move target between -192 and 191.
            double minScale = 1000 + offset;
            double maxScale = minScale + 2 * offset;
            // A new Random is created on each call.
            Random r = new Random();
            double scaleFrom = r.Next((int)minScale, (int)maxScale) / 1000.0;
            double scaleTo = r.Next((int)minScale, (int)maxScale) / 1000.0;

            foreach (Timeline timeline in this.m_MoveStoryboard.Children)
            {
                DoubleAnimation doubleTimeline = timeline as DoubleAnimation;
                if (doubleTimeline != null)
                {
                    // Matches the animation names of the XAML storyboard; other animations only
                    // get the duration.
                    if (doubleTimeline.Name == "moveX" || doubleTimeline.Name == "moveY")
                        doubleTimeline.To = r.Next((int)-offset, (int)offset);
                    else if (doubleTimeline.Name == "scaleX" || doubleTimeline.Name == "scaleY")
                    {
                        doubleTimeline.To = scaleTo;
                        doubleTimeline.From = scaleFrom;
                    }
                    doubleTimeline.Duration = this.m_MoveStoryboard.Duration;
                }
                // Every child timeline, whether or not it is a DoubleAnimation, is pointed at this
                // image.
                Storyboard.SetTarget(timeline, image);
            }

            // Begun as controllable on the image, replacing any movement still running on it.
            this.m_MoveStoryboard.Begin(image, true);
        }

        #region WindowsEvents
        /// <summary>
        ///     Closebutton clicked event 
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.HideWindow();
        }
        
        /// <summary>
        ///     Escape key press event
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.HideWindow();
            }
        }
        
        /// <summary>
        ///     Mouse move begin and over event 
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Any mouse movement shows the cursor again.
            Mouse.OverrideCursor = Cursors.Arrow;

            // Fades the button in over 100 ms, but only when it is fully hidden and no other fade
            // is running.
            if (this.m_IsAnimationTriggerable && OverlayButton.Opacity == 0.0)
            {
                this.m_IsAnimationTriggerable = false;

                Storyboard sb = new Storyboard();
                sb.Completed += StoryCompleted;
                TimeSpan showTime = TimeSpan.FromMilliseconds(100);

                DoubleAnimation showCloseButton = new DoubleAnimation();
                showCloseButton.From = 0.0;
                showCloseButton.To = 1.0;
                showCloseButton.Duration = new Duration(showTime);
                Storyboard.SetTargetName(showCloseButton, OverlayButton.Name);
                Storyboard.SetTargetProperty(showCloseButton, new PropertyPath(Button.OpacityProperty));

                sb.Children.Add(showCloseButton);
                sb.Begin(this);
            }
            // Restarting resets the five second countdown.
            m_ActivityTimer.Stop();
            m_ActivityTimer.Start();
        }

        /// <summary>
        ///     animation finished event 
        /// </summary>
        private void StoryCompleted(object sender, EventArgs e)
        {
            this.m_IsAnimationTriggerable = true;
        }

        /// <summary>
        ///     Mouse move event when window hadn't been moved for a while
        /// </summary>
        private void m_ActivityTimer_Tick(object sender, EventArgs e)
        {
            // The timer stays stopped until the next mouse move or ShowPhoto starts it again.
            Mouse.OverrideCursor = Cursors.None;
            this.m_ActivityTimer.Stop();

            // Fades the button out over 500 ms, but only when it is fully visible and no other
            // fade is running.
            if (this.m_IsAnimationTriggerable && this.OverlayButton.Opacity == 1.0 )
            {
                this.m_IsAnimationTriggerable = false;

                Storyboard sb = new Storyboard();
                sb.Completed += StoryCompleted;
                TimeSpan hideTime = TimeSpan.FromMilliseconds(500);
                DoubleAnimation hideCloseButton = new DoubleAnimation();
                hideCloseButton.From = 1.0;
                hideCloseButton.To = 0.0;
                hideCloseButton.Duration = new Duration(hideTime);
                Storyboard.SetTargetName(hideCloseButton, OverlayButton.Name);
                Storyboard.SetTargetProperty(hideCloseButton, new PropertyPath(Button.OpacityProperty));

                sb.Children.Add(hideCloseButton);
                sb.Begin(this);
            }
        }

        /// <summary>
        ///     Applies window specific settings after the content has been rendered
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // In windowed mode (RunWindowed) the constructor made the window resizable, and it
            // stays as it is.
            if (this.ResizeMode != ResizeMode.NoResize)
                return;
            // Runs only in full-screen mode. The window handle exists once the window is loaded,
            // so WindowPlacer gets it after maximizing.
            this.WindowState = WindowState.Maximized;
            this.WindowStyle = WindowStyle.None;
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            WindowPlacer.PlaceWindow(hWnd);
        }

        /// <summary>
        ///     override windows closing evens to intercept windows default closing event
        /// </summary>
        private void photoWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window object alive, so ShowPhoto can show it again.
            e.Cancel = true;
            this.HideWindow(); // just hide it
        }
        #endregion
    }
}
