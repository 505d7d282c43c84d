// Stand-in for FFmpegControl, the FFmpeg.DotNet.Wpf video decoder control that VideoWindow plays
// its videos with. A decoder is a renderer and is not rebuilt here: this control hands playback on
// to WPF's own MediaPlayer, shows its video through VideoSource, and raises the control's events
// from MediaPlayer's opened, ended, buffering and failed events.
using System;
using System.Windows;
using System.Windows.Media;

namespace FFmpeg.DotNet.Wpf
{
    public delegate void VideoStartEventHandler();

    public delegate void VideoEndEventHandler();

    public delegate void VideoBufferEventHandler(int percent, bool searching);

    public delegate void VideoFailedEventHandler(int code, string message);

    public delegate void VideoLoadedEventHandler();

    public class FFmpegControl : FrameworkElement
    {
        private readonly MediaPlayer m_player = new MediaPlayer();
        private readonly VideoDrawing m_drawing = new VideoDrawing();
        private double m_startFraction;
        private bool m_playing;
        private bool m_paused;
        private bool m_searching;

        /// <summary>
        /// True when the last MediaPath was a well-formed absolute URI and is being opened.
        /// </summary>
        public bool m_bSetError;

        public string lastError;

        public event VideoStartEventHandler startEvent;

        public event VideoEndEventHandler endEvent;

        public event VideoBufferEventHandler bufferEvent;

        public event VideoFailedEventHandler failedEvent;

        public event VideoLoadedEventHandler loadedEvent;

        public FFmpegControl()
        {
            m_drawing.Player = m_player;
            VideoSource = new DrawingImage(m_drawing);
            m_player.MediaOpened += Player_MediaOpened;
            m_player.MediaEnded += Player_MediaEnded;
            m_player.MediaFailed += Player_MediaFailed;
            m_player.BufferingStarted += Player_BufferingStarted;
            m_player.BufferingEnded += Player_BufferingEnded;
        }

        public ImageSource VideoSource { get; private set; }

        public string MediaPath
        {
            set
            {
                Uri uri;
                m_bSetError = Uri.TryCreate(value, UriKind.Absolute, out uri);
                if (m_bSetError)
                {
                    lastError = null;
                    m_player.Open(uri);
                }
                else
                {
                    lastError = "Not a well-formed absolute URI: " + value;
                }
            }
        }

        public TimeSpan Duration
        {
            get { return m_player.NaturalDuration.HasTimeSpan ? m_player.NaturalDuration.TimeSpan : TimeSpan.Zero; }
        }

        public TimeSpan Position
        {
            get { return m_player.Position; }
        }

        /// <summary>
        /// How far into the video the download has come.
        /// </summary>
        public TimeSpan Buffering
        {
            get { return TimeSpan.FromTicks((long)(Duration.Ticks * m_player.DownloadProgress)); }
        }

        public bool IsBuffering
        {
            get { return m_player.IsBuffering; }
        }

        public bool IsPaused
        {
            get { return m_paused; }
        }

        public bool IsPlaying
        {
            get { return m_playing; }
        }

        public float Volume
        {
            set { m_player.Volume = value; }
        }

        /// <summary>
        /// Fills size with the video's width and height, known once it is opened. MediaPlayer
        /// reports no rotation, so this is 0.
        /// </summary>
        public int GetRotation(ref int[] size)
        {
            size[0] = m_player.NaturalVideoWidth;
            size[1] = m_player.NaturalVideoHeight;
            return 0;
        }

        /// <summary>
        /// Plays from startFraction (0 to 1) of the video's length, once it is opened.
        /// </summary>
        public void StartPlaying(double startFraction)
        {
            m_startFraction = startFraction;
            Play();
        }

        public void Play()
        {
            m_player.Play();
            m_playing = true;
            m_paused = false;
        }

        public void Pause()
        {
            m_player.Pause();
            m_playing = false;
            m_paused = true;
        }

        /// <summary>
        /// close also lets go of the media, so a new MediaPath can be opened.
        /// </summary>
        public void Stop(bool close)
        {
            m_player.Stop();
            if (close)
                m_player.Close();
            m_playing = false;
            m_paused = false;
        }

        public void Goto(TimeSpan position)
        {
            m_searching = true;
            m_player.Position = position;
        }

        private void Player_MediaOpened(object sender, EventArgs e)
        {
            m_drawing.Rect = new Rect(0, 0, m_player.NaturalVideoWidth, m_player.NaturalVideoHeight);
            if (m_startFraction > 0)
                m_player.Position = TimeSpan.FromTicks((long)(Duration.Ticks * m_startFraction));
            if (loadedEvent != null)
                loadedEvent();
            if (bufferEvent != null)
                bufferEvent(100, false);
            if (m_playing && startEvent != null)
                startEvent();
        }

        private void Player_MediaEnded(object sender, EventArgs e)
        {
            m_playing = false;
            if (endEvent != null)
                endEvent();
        }

        private void Player_MediaFailed(object sender, ExceptionEventArgs e)
        {
            m_playing = false;
            lastError = e.ErrorException.Message;
            if (failedEvent != null)
                failedEvent(e.ErrorException.HResult, lastError);
        }

        private void Player_BufferingStarted(object sender, EventArgs e)
        {
            if (bufferEvent != null)
                bufferEvent((int)(m_player.BufferingProgress * 100), m_searching);
        }

        private void Player_BufferingEnded(object sender, EventArgs e)
        {
            if (bufferEvent != null)
                bufferEvent(100, m_searching);
            m_searching = false;
        }
    }
}
