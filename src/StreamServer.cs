using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

/// <summary>
/// The _airplay._tcp server. It shows the photos a device sends in PhotoWindow, plays the videos
/// it points at in VideoWindow, and tells the device over its reverse connection how the video
/// is doing. The windows are only reached through their dispatcher, in the methods that name
/// them, so the protocol code runs without WPF.
/// </summary>
public sealed class StreamServer
{
    private const string PlistType = "text/x-apple-plist+xml";
    // A longer declared body ends the connection before anything is allocated for it.
    private const int MaxBodyLength = 64 * 1024 * 1024;

    private TcpListener m_Listener_IPv4, m_Listener_IPv6;
    private bool m_ipv6;
    private string m_networkAdapter;

    // Photos sent ahead of time, and those a slideshow picks from
    private RecentCache m_photoCache = new RecentCache();
    private Random m_random = new Random();

    private List<TcpClient> m_clients = new List<TcpClient>();
    private readonly object m_clientsLock = new object();

    // The connection the device turned around with POST /reverse; events go out over it.
    private NetworkStream m_eventStream;
    private readonly object m_eventLock = new object();

    /// <summary>
    /// Listens on port + 83, the port App announces for _airplay._tcp. hasPassword and password
    /// are not asked for: the announcement says pw=false.
    /// </summary>
    public StreamServer(int port, string deviceId, string networkAdapter, bool hasPassword, string password, string deviceName)
    {
        m_networkAdapter = networkAdapter;
        m_Listener_IPv4 = new TcpListener(IPAddress.Any, port + 83);
        m_ipv6 = NetworkHelper.HasIpv6ByIndex(m_networkAdapter);
        if (m_ipv6)
        {
            m_Listener_IPv6 = new TcpListener(IPAddress.IPv6Any, port + 83);
        }
    }

    /// <summary>
    /// Starts listening, and accepting on background threads. A port in use throws here.
    /// </summary>
    public void StartApp()
    {
        StartListener(m_Listener_IPv4);
        if (m_ipv6)
            StartListener(m_Listener_IPv6);
    }

    public void EndApp()
    {
        StopListeners();
        Aerodrom.App.GetVideoWindow().StopPlayback();
    }

    public void StopListeners()
    {
        m_Listener_IPv4.Stop();
        if (m_ipv6)
            m_Listener_IPv6.Stop();
        lock (m_clientsLock)
        {
            foreach (TcpClient client in m_clients)
                client.Close();
        }
    }

    /// <summary>
    /// PhotoWindow's slideshow timer asks for the next photo here: one of the cached photos,
    /// picked at random. Nothing happens while none is cached.
    /// </summary>
    public void ShowNextRandomImage()
    {
        List<CacheEntry> photos = m_photoCache.Enumerate().ToList();
        if (photos.Count > 0)
        {
            ShowPhoto(photos[m_random.Next(photos.Count)].Data, "Dissolve", true);
        }
    }

    // VideoWindow's events: the player loaded, stopped or ended, started or resumed, paused.
    public void VideoLoading()
    {
        SendEvent("loading");
    }

    public void VideoStopped()
    {
        SendEvent("stopped");
    }

    public void VideoPlaying()
    {
        SendEvent("playing");
    }

    public void VideoPaused()
    {
        SendEvent("paused");
    }

    private void StartListener(TcpListener listener)
    {
        listener.Start();
        Thread acceptThread = new Thread(new ParameterizedThreadStart(Accept_Clients));
        acceptThread.IsBackground = true;
        acceptThread.Start(listener);
    }

    private void Accept_Clients(object obj)
    {
        TcpListener listener = (TcpListener)obj;
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                lock (m_clientsLock)
                {
                    m_clients.Add(client);
                }
                Thread clientThread = new Thread(new ParameterizedThreadStart(Handle_Client));
                clientThread.IsBackground = true;
                clientThread.Start(client);
            }
        }
        catch (Exception)
        {
            // The listener was stopped.
        }
    }

    /// <summary>
    /// Answers the connection's requests one after another. Once the device has turned it into
    /// the event channel, only its replies to the events come in, and they are read and dropped.
    /// </summary>
    private void Handle_Client(object obj)
    {
        TcpClient client = (TcpClient)obj;
        NetworkStream netstream = client.GetStream();
        try
        {
            Stream input = new BufferedStream(netstream);
            String head;
            while (m_eventStream != netstream && (head = ReadHead(input)) != null)
            {
                int lineEnd = head.IndexOf("\r\n");
                String requestLine = lineEnd < 0 ? head : head.Substring(0, lineEnd);
                Trace.WriteLine(requestLine);
                Dictionary<String, String> headers = ParseFields(head.Substring(requestLine.Length));
                String contentLength;
                byte[] body = ReadBody(input, headers.TryGetValue("Content-Length", out contentLength) ? Convert.ToInt32(contentLength) : 0);
                String[] request = requestLine.Split(' ');
                Handle_Request(netstream, request[0], request.Length > 1 ? request[1] : "", headers, body);
            }
            byte[] replies = new byte[1024];
            while (input.Read(replies, 0, replies.Length) > 0)
            {
            }
        }
        catch (Exception)
        {
            // The device closed the connection, sent something that is not HTTP, or declared a
            // body too long to hold.
        }
        lock (m_eventLock)
        {
            if (m_eventStream == netstream)
                m_eventStream = null;
        }
        lock (m_clientsLock)
        {
            m_clients.Remove(client);
        }
        client.Close();
    }

    private void Handle_Request(NetworkStream netstream, String method, String target, Dictionary<String, String> headers, byte[] body)
    {
        String path = target.Split('?')[0];
        String request = method + " " + path;
        if (request == "PUT /photo")
        {
            String action, key, transition;
            headers.TryGetValue("X-Apple-AssetAction", out action);
            headers.TryGetValue("X-Apple-AssetKey", out key);
            headers.TryGetValue("X-Apple-Transition", out transition);
            if (action == "displayCached")
            {
                byte[] cached;
                if (!m_photoCache.TryGetData(key, out cached))
                {
                    SendMessage(netstream, "HTTP/1.1 412 Precondition Failed", null, null);
                    return;
                }
                ShowPhoto(cached, transition, false);
            }
            else
            {
                if (key != null)
                    m_photoCache.Add(key, body);
                if (action != "cacheOnly")
                    ShowPhoto(body, transition, false);
            }
            SendMessage(netstream, "HTTP/1.1 200 OK", null, null);
        }
        else if (request == "GET /slideshow-features")
        {
            XElement theme = Dict("key", "Dissolve", "name", "Dissolve");
            SendMessage(netstream, "HTTP/1.1 200 OK", PlistType, Plist(Dict("themes", new XElement("array", theme))));
        }
        else if (method == "PUT" && path.StartsWith("/slideshows/"))
        {
            XElement stateKey = XDocument.Parse(Encoding.UTF8.GetString(body)).Descendants("key").FirstOrDefault(k => k.Value == "state");
            String state = stateKey == null ? null : ((XElement)stateKey.NextNode).Value;
            if (state == "playing")
                ShowNextRandomImage();
            else if (state == "stopped")
                HidePhotoWindow();
            SendMessage(netstream, "HTTP/1.1 200 OK", PlistType, Plist(Dict()));
        }
        else if (request == "POST /play")
        {
            Dictionary<String, String> fields = ParseFields(Encoding.UTF8.GetString(body));
            String url, startPosition;
            fields.TryGetValue("Content-Location", out url);
            fields.TryGetValue("Start-Position", out startPosition);
            PlayVideo(url, startPosition == null ? 0 : ParseNumber(startPosition));
            SendMessage(netstream, "HTTP/1.1 200 OK", null, null);
        }
        else if (request == "POST /rate")
        {
            VideoCommand(QueryValue(target, "value") == 0 ? "pause" : "play", 0);
            SendMessage(netstream, "HTTP/1.1 200 OK", null, null);
        }
        else if (request == "POST /scrub")
        {
            VideoCommand("scrub", QueryValue(target, "position"));
            SendMessage(netstream, "HTTP/1.1 200 OK", null, null);
        }
        else if (request == "POST /volume")
        {
            SetVolume(QueryValue(target, "volume"));
            SendMessage(netstream, "HTTP/1.1 200 OK", null, null);
        }
        else if (request == "POST /stop")
        {
            StopVideo();
            SendMessage(netstream, "HTTP/1.1 200 OK", null, null);
        }
        else if (request == "GET /scrub")
        {
            double[] times = GetPlaybackTimes();
            String scrub = String.Format(CultureInfo.InvariantCulture, "duration: {0:0.000000}\r\nposition: {1:0.000000}\r\n", times[0], times[1]);
            SendMessage(netstream, "HTTP/1.1 200 OK", "text/parameters", Encoding.ASCII.GetBytes(scrub));
        }
        else if (request == "GET /playback-info")
        {
            double[] times = GetPlaybackTimes();
            int state = GetPlaybackState();
            // 0 nothing loaded, 1 buffering, 2 playing, 3 paused
            XElement info = Dict(
                "duration", times[0],
                "position", times[1],
                "rate", state == 1 || state == 2 ? times[2] : 0.0,
                "readyToPlay", state != 0,
                "playbackLikelyToKeepUp", state >= 2,
                "loadedTimeRanges", new XElement("array", Dict("duration", times[3], "start", 0.0)),
                "seekableTimeRanges", new XElement("array", Dict("duration", times[0], "start", 0.0)));
            SendMessage(netstream, "HTTP/1.1 200 OK", PlistType, Plist(info));
        }
        else if (request == "GET /server-info")
        {
            XElement info = Dict(
                "deviceid", NetworkHelper.GetMacByIndex(m_networkAdapter),
                "features", 0x77,
                "model", "Aerodrom,1",
                "protovers", "1.0");
            SendMessage(netstream, "HTTP/1.1 200 OK", PlistType, Plist(info));
        }
        else if (request == "POST /reverse")
        {
            // The channel is taken and answered under the event lock, so no event can go out
            // before the 101.
            lock (m_eventLock)
            {
                m_eventStream = netstream;
                SendMessage(netstream, "HTTP/1.1 101 Switching Protocols", null, null, "Upgrade: PTTH/1.0\r\nConnection: Upgrade\r\n");
            }
        }
        else
        {
            SendMessage(netstream, "HTTP/1.1 404 Not Found", null, null);
        }
    }

    private void SendEvent(String state)
    {
        lock (m_eventLock)
        {
            if (m_eventStream == null)
                return;
            try
            {
                SendMessage(m_eventStream, "POST /event HTTP/1.1", PlistType, Plist(Dict("category", "video", "state", state)));
            }
            catch (Exception)
            {
                m_eventStream = null;
            }
        }
    }

    /// <summary>
    /// Writes a request or an answer: its start line, the headers and the body.
    /// </summary>
    private static void SendMessage(Stream stream, String startLine, String contentType, byte[] body, String extraHeaders = "")
    {
        body = body ?? new byte[0];
        StringBuilder head = new StringBuilder(startLine + "\r\n");
        if (contentType != null)
            head.Append("Content-Type: " + contentType + "\r\n");
        head.Append("Content-Length: " + body.Length + "\r\n" + extraHeaders + "\r\n");
        byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
        stream.Write(headBytes, 0, headBytes.Length);
        stream.Write(body, 0, body.Length);
        stream.Flush();
    }

    /// <summary>
    /// The head up to the blank line, without it; null when the connection ends first.
    /// </summary>
    private static String ReadHead(Stream input)
    {
        StringBuilder head = new StringBuilder();
        while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
        {
            int next = input.ReadByte();
            if (next < 0)
                return null;
            head.Append((char)next);
        }
        return head.ToString(0, head.Length - 4);
    }

    private static byte[] ReadBody(Stream input, int length)
    {
        if (length > MaxBodyLength)
            throw new InvalidDataException("The body is longer than " + MaxBodyLength + " bytes.");
        byte[] body = new byte[length];
        int read = 0;
        while (read < length)
        {
            int nbytes = input.Read(body, read, length - read);
            if (nbytes <= 0)
                throw new EndOfStreamException();
            read += nbytes;
        }
        return body;
    }

    /// <summary>
    /// "Name: value" lines, as in a head or in the body of POST /play. Names ignore case.
    /// </summary>
    private static Dictionary<String, String> ParseFields(String text)
    {
        Dictionary<String, String> fields = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        foreach (String line in text.Split('\n'))
        {
            int colon = line.IndexOf(':');
            if (colon > 0)
                fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
        }
        return fields;
    }

    private static double QueryValue(String target, String name)
    {
        Match match = Regex.Match(target, "[?&]" + name + "=([^&]*)");
        return match.Success ? ParseNumber(match.Groups[1].Value) : 0;
    }

    private static double ParseNumber(String text)
    {
        return double.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A plist dict of key and value pairs. Values are strings, numbers, booleans or elements.
    /// </summary>
    private static XElement Dict(params object[] pairs)
    {
        XElement dict = new XElement("dict");
        for (int i = 0; i < pairs.Length; i += 2)
        {
            object value = pairs[i + 1];
            dict.Add(new XElement("key", pairs[i]));
            if (value is XElement)
                dict.Add(value);
            else if (value is bool)
                dict.Add(new XElement((bool)value ? "true" : "false"));
            else if (value is int)
                dict.Add(new XElement("integer", value));
            else if (value is double)
                dict.Add(new XElement("real", value));
            else
                dict.Add(new XElement("string", value));
        }
        return dict;
    }

    private static byte[] Plist(XElement dict)
    {
        XElement plist = new XElement("plist", new XAttribute("version", "1.0"), dict);
        return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + plist.ToString(SaveOptions.DisableFormatting));
    }

    #region Windows
    // Only these methods name the windows. Each goes through the window's dispatcher.

    private void ShowPhoto(byte[] data, String transition, bool useDissolve)
    {
        Aerodrom.PhotoWindow window = Aerodrom.App.GetPhotoWindow();
        window.Dispatcher.Invoke(new Action(delegate
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(data);
            bitmap.EndInit();
            window.ShowPhoto(bitmap, transition, useDissolve);
        }));
    }

    private void HidePhotoWindow()
    {
        Aerodrom.PhotoWindow window = Aerodrom.App.GetPhotoWindow();
        window.Dispatcher.Invoke(new Action(window.HideWindow));
    }

    private void PlayVideo(String url, double startPosition)
    {
        Aerodrom.VideoWindow window = Aerodrom.App.GetVideoWindow();
        window.Dispatcher.Invoke(new Action(delegate
        {
            Aerodrom.App.GetPhotoWindow().HideWindow();
            window.StartVideo(url, startPosition, 0, 0);
        }));
    }

    private void VideoCommand(String command, double value)
    {
        Aerodrom.VideoWindow window = Aerodrom.App.GetVideoWindow();
        window.Dispatcher.Invoke(new Action(delegate { window.HandleCommand(command, value); }));
    }

    private void SetVolume(double level)
    {
        Aerodrom.VideoWindow window = Aerodrom.App.GetVideoWindow();
        window.Dispatcher.Invoke(new Action(delegate { window.SetVolumeFromLevel(level); }));
    }

    private void StopVideo()
    {
        Aerodrom.VideoWindow window = Aerodrom.App.GetVideoWindow();
        window.Dispatcher.Invoke(new Action(delegate
        {
            window.HideAndStop();
            Aerodrom.App.GetPhotoWindow().HideWindow();
        }));
    }

    /// <summary>
    /// duration, position, rate, loaded and buffered, as VideoWindow reports them.
    /// </summary>
    private double[] GetPlaybackTimes()
    {
        double[] times = new double[5];
        Aerodrom.VideoWindow window = Aerodrom.App.GetVideoWindow();
        window.Dispatcher.Invoke(new Action(delegate
        {
            window.GetPlaybackTimes(ref times[0], ref times[1], ref times[2], ref times[3], ref times[4]);
        }));
        return times;
    }

    private int GetPlaybackState()
    {
        Aerodrom.VideoWindow window = Aerodrom.App.GetVideoWindow();
        return (int)window.Dispatcher.Invoke(new Func<int>(window.GetPlaybackState));
    }
    #endregion
}
