/*
 * Listens on TCP for RTSP and HTTP-style requests on four port roles (RTSP, control, timing and
 * metadata), each on IPv4 and, when the chosen adapter reports IPv6, also on IPv6. The constructor
 * builds the listeners and four background threads. StartListeners starts those threads; each one
 * starts its pair of listeners and begins accepting through the shared Handle_RTSP callback. Each
 * accepted client gets its own thread, registered in m_nestedTcpClients, which reads with
 * Read_RTSP_Request, splits the text into requests and answers them in Handle_RTSP_Request.
 * StopListeners closes the registered clients and stops the listeners, which ends the accept
 * chains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Diagnostics;
using System.Resources;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Windows.Threading;

public sealed class AirPlayServer : IDisposable
{
    private enum ServerState
    {
        Stopped,
        Idle
    }

    // RTSP/RTP Stuff
    private static readonly object _AESKeyLock = new object();
    private static readonly object _FMTPLock = new object();
    /// <summary>
    /// Each role has an IPv4 listener and an IPv6 one; the IPv6 fields stay null unless m_ipv6 is
    /// true, so every use of them checks that flag first.
    /// </summary>
    private TcpListener m_RTSP_Listener_IPv4, m_RTSP_Listener_IPv6;
    private TcpListener m_control_Listener_IPv4, m_control_Listener_IPv6;
    private TcpListener m_timing_Listener_IPv4, m_timing_Listener_IPv6;
    private TcpListener m_metaData_Listener_IPv4, m_metaData_Listener_IPv6;
    private int m_AServerPort;
    private int m_audioDataPort = 6000;
    private int m_eventPort = 6012;
    private int m_audioControlPort = 6011;
    private int m_controlPort = 6015;
    /// <summary>
    /// Also compared as text against the local port of each connection, to decide whether a payload
    /// with no recognised method line is answered by Handle_RTSP_Data.
    /// </summary>
    private int m_metaDataPort = 7100;
    private int m_timingPort = 6018;
    // A request is kept up to this many bytes; the rest of a longer body is read and dropped.
    private const int MaxCachedLength = 1024 * 1024;

    private string m_serverIP = new System.Net.IPAddress(0x0).ToString();
    private string m_remoteIP = new System.Net.IPAddress(0x0).ToString();

    private Thread m_t_rtsp, m_t_control, m_t_time, m_t_metaData;
    private int m_RTPDataLength;
    private LinkedList<byte[]> m_dataBuffer;
    private readonly object bufferLock = new object();
    private bool m_clientIsConnected = false, m_audioThreadIsRunning = false, m_videoThreadIsRunning = false, m_endServer = false;
    private int m_endAudioThread;
    private Thread m_t_audio, m_t_video, m_t_display;
    private IPEndPoint m_time_EndPoint;
    private UdpClient m_t_UDPClient, m_timingClient;
    private IAsyncResult m_new_data_AR;

    private string m_radioPath = "";
    private string m_networkAdapter;
    private string m_serverAddress;
    private string m_serverAddressAlt;
    private string m_screenToUse;
    private int[] m_fmtp = new int[12];
    private NetworkHelper m_helper = new NetworkHelper();

    private byte[] m_RTSP_AESKey;
    private byte[] m_RTSP_AESIV;
    private bool m_aVersionsCheck;
    private string m_instanceID;
    private int m_FMTP_ELDBitrate = 0;
    private ResourceManager m_rm;
    private string m_password = "";
    private bool m_ipv6;

    // Performance
    private Stopwatch m_stopwatch;
    private int m_fpsCounter = 0;

    private UInt32 m_ClockGettime, m_SystemGettime, m_PosixTimescurrentclock;

    private UInt32 m_threadId = 15409u;
    private bool m_syncTime;
    private TagParser m_tagParser = new TagParser();
    private Track m_track = new Track();
    private DispatcherTimer m_headlessCounter;

    //User Interface variables
    private int m_connectionID = -1;
    private bool m_inStream = false, m_connUP = false, m_isMagicPlaying = false;
    private string m_group_contextID = "";
    private bool m_isAirCameraConnected;
    private ServerState m_serverState = ServerState.Idle;

    private Int32 m_cropTop, m_cropBottom;
    /// <summary>
    /// Maps the managed thread id of each per-client thread to its TcpClient. The dictionary is
    /// also the lock object for every access to it, from the accept callback, the client thread and
    /// StopListeners.
    /// </summary>
    private Dictionary<int, TcpClient> m_nestedTcpClients;

    public AirPlayServer(int PreferredPort, string tPath, string deviceId, string networkAdapter, string screenToUse)
    {
        m_networkAdapter = networkAdapter;
        // The adapter's first address becomes m_serverAddress (null if none is returned), and a
        // second one, if present, becomes m_serverAddressAlt; any later addresses are ignored.
        string[] addresses = NetworkHelper.GetIpAddressesByIndex(m_networkAdapter);
        m_serverAddress = addresses.FirstOrDefault();
        if (addresses.Length > 1)
        {
            m_serverAddressAlt = addresses[1];
        }
        m_screenToUse = screenToUse;

        int passwordIndex = m_password.IndexOf('S');
        if (passwordIndex < 0)
        {
            m_password = "987654321012345678901234567890987654321";
            passwordIndex = 0;
        }

        // Kept as given; the RTSP listeners bind this value plus 83, so a preferred port of 5000
        // listens on 5083.
        m_AServerPort = PreferredPort;
        m_radioPath = tPath;

        m_rm = new ResourceManager("Aerodrom.Properties.Resources", Assembly.GetExecutingAssembly());
        
        // The per-user key is opened writable and created if missing, so key is non-null before
        // GetValue; it is closed right after the one read.
        RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\funkyf@ctory Development\\Aerodrom\\", true);
        if (key == null)
        {
            key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\funkyf@ctory Development\\Aerodrom\\");
        }
        
        object timesync = key.GetValue("TimeSync");
        key.Close();
        // A missing TimeSync value, or one that Convert.ToBoolean reads as false, leaves time sync
        // off.
        if (timesync == null || !Convert.ToBoolean(timesync))
        {
            m_syncTime = false;
        }
        else
        {
            m_syncTime = true;
        }

        // Create Listener, on the port that App announces for _raop._tcp, as for IPv6 below
        m_RTSP_Listener_IPv4 = new TcpListener(IPAddress.Any, m_AServerPort + 83);
        m_control_Listener_IPv4 = new TcpListener(IPAddress.Any, m_controlPort);
        m_timing_Listener_IPv4 = new TcpListener(IPAddress.Any, m_timingPort);
        m_metaData_Listener_IPv4 = new TcpListener(IPAddress.Any, m_metaDataPort);
        

        // IPv6 listeners are built only when the adapter reports IPv6; m_ipv6 then guards every
        // start, accept and stop of them.
        m_ipv6 = NetworkHelper.HasIpv6ByIndex(m_networkAdapter);
        if (m_ipv6)
        {
            m_RTSP_Listener_IPv6 = new TcpListener(IPAddress.IPv6Any, m_AServerPort + 83);
            m_control_Listener_IPv6 = new TcpListener(IPAddress.IPv6Any, m_controlPort);
            m_timing_Listener_IPv6 = new TcpListener(IPAddress.IPv6Any, m_timingPort);
            m_metaData_Listener_IPv6 = new TcpListener(IPAddress.IPv6Any, m_metaDataPort);
        }
        
        // The threads are created here but started only in StartListeners. A Thread can be started
        // once, so StartListeners can run only once per instance.
        m_t_rtsp = new Thread(Handle_RTSP_Listener);
        m_t_control = new Thread(Handle_Control_Listener);
        m_t_time = new Thread(Handle_Time_Listener);
        m_t_metaData = new Thread(Handle_MetaData_Listener);
        // Background threads do not keep the process alive once the application shuts down.
        m_t_rtsp.IsBackground = true;
        m_t_control.IsBackground = true;
        m_t_time.IsBackground = true;
        m_t_metaData.IsBackground = true;

        m_nestedTcpClients = new Dictionary<int, TcpClient>();
    }

    protected void DisposeManaged(bool disposing)
    {
    }

    public void Dispose()
    {
        DisposeManaged(true);
        GC.SuppressFinalize(this);
    }

    //Public api to start the server and start all threads.
    public void StartListeners(bool aVersionsCheck, string InstanceID)
    {
        m_aVersionsCheck = aVersionsCheck;
        m_instanceID = InstanceID;

        m_t_rtsp.Start();
        m_t_control.Start();
        m_t_time.Start();
        m_t_metaData.Start();
    }

    /// <summary>
    /// Clients are closed under the dictionary lock. A client thread that then leaves its read loop
    /// waits on the same lock to remove itself, so the dictionary does not change while this
    /// foreach enumerates it. Stopping the listeners afterwards makes their pending accepts
    /// complete, and Handle_RTSP catches the resulting ObjectDisposedException.
    /// </summary>
    public void StopListeners()
    {
        //Terminate the remaining clients
        lock (m_nestedTcpClients)
        {
            foreach (TcpClient tClient in m_nestedTcpClients.Values)
            {
                if (tClient.Connected)
                    tClient.Close();
            }
        }
        
        m_RTSP_Listener_IPv4.Stop();
        m_control_Listener_IPv4.Stop();
        m_timing_Listener_IPv4.Stop();
        m_metaData_Listener_IPv4.Stop();
        if (m_ipv6)
        {
            m_RTSP_Listener_IPv6.Stop();
            m_control_Listener_IPv6.Stop();
            m_timing_Listener_IPv6.Stop();
            m_metaData_Listener_IPv6.Stop();
        }
    }

    /// <summary>
    /// Starts both RTSP listeners and posts the first asynchronous accept, then the thread ends;
    /// later accepts run as callbacks. If a bind fails, for example because the port is taken, the
    /// user sees a localized error, every listener is stopped and the application shuts down.
    /// </summary>
    private void Handle_RTSP_Listener()
    {
        try
        {
            m_RTSP_Listener_IPv4.Start();
            if (m_ipv6)
                m_RTSP_Listener_IPv6.Start();
        }
        catch (SocketException se)
        {
            MessageBox.Show(String.Format(m_rm.GetString("ErrorStartServer"), se.Message), m_rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            StopListeners();
            // Shutdown must run on the UI thread, so it is sent there with a synchronous Invoke.
            Application.Current.Dispatcher.Invoke(new Action(FireAppShutdown));
            return;
        }
        
        // Handle RTSP
        m_RTSP_Listener_IPv4.BeginAcceptTcpClient(new AsyncCallback(Handle_RTSP), m_RTSP_Listener_IPv4);
        if (m_ipv6)
            m_RTSP_Listener_IPv6.BeginAcceptTcpClient(new AsyncCallback(Handle_RTSP), m_RTSP_Listener_IPv6);
    }

    /// <summary>
    /// Same pattern as Handle_RTSP_Listener for the metadata port. Its clients go to the same
    /// Handle_RTSP callback, so the port matters only later, in Read_RTSP_Request.
    /// </summary>
    private void Handle_MetaData_Listener()
    {
        try
        {
            m_metaData_Listener_IPv4.Start();
            if (m_ipv6)
                m_metaData_Listener_IPv6.Start();
        }
        catch (SocketException se)
        {
            MessageBox.Show(String.Format(m_rm.GetString("ErrorStartServer"), se.Message), m_rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            StopListeners();
            Application.Current.Dispatcher.Invoke(new Action(FireAppShutdown));
            return;
        }
        
        // Handle MetaData
        m_metaData_Listener_IPv4.BeginAcceptTcpClient(new AsyncCallback(Handle_RTSP), m_metaData_Listener_IPv4);
        if (m_ipv6) 
            m_metaData_Listener_IPv6.BeginAcceptTcpClient(new AsyncCallback(Handle_RTSP), m_metaData_Listener_IPv6);
    }

    /// <summary>
    /// Same pattern for the control port; its clients are handled exactly like RTSP clients.
    /// </summary>
    private void Handle_Control_Listener()
    {
        try
        {
            m_control_Listener_IPv4.Start();
            if (m_ipv6) 
                m_control_Listener_IPv6.Start();
        }
        catch (SocketException se)
        {
            MessageBox.Show(String.Format(m_rm.GetString("ErrorStartServer"), se.Message), m_rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            StopListeners();
            Application.Current.Dispatcher.Invoke(new Action(FireAppShutdown));
            return;
        }
        
        // Handle Control
        m_control_Listener_IPv4.BeginAcceptTcpClient(new AsyncCallback(Handle_RTSP), m_control_Listener_IPv4);
        if (m_ipv6) 
            m_control_Listener_IPv6.BeginAcceptTcpClient(new AsyncCallback(Handle_RTSP), m_control_Listener_IPv6);
    }

    /// <summary>
    /// Same pattern for the timing port; its clients are handled exactly like RTSP clients.
    /// </summary>
    private void Handle_Time_Listener()
    {
        try
        {
            m_timing_Listener_IPv4.Start();
            if (m_ipv6) 
                m_timing_Listener_IPv6.Start();
        }
        catch (SocketException se)
        {
            MessageBox.Show(String.Format(m_rm.GetString("ErrorStartServer"), se.Message), m_rm.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
            StopListeners();
            Application.Current.Dispatcher.Invoke(new Action(FireAppShutdown));
            return;
        }
        
        // Handle Timing
        m_timing_Listener_IPv4.BeginAcceptTcpClient(new AsyncCallback(Handle_RTSP), m_timing_Listener_IPv4);
        if (m_ipv6) 
            m_timing_Listener_IPv6.BeginAcceptTcpClient(new AsyncCallback(Handle_RTSP), m_timing_Listener_IPv6);
    }

    /// <summary>
    /// Accept callback shared by all listeners. The listener travels in AsyncState, so this one
    /// method can re-arm whichever listener fired.
    /// </summary>
    private void Handle_RTSP(IAsyncResult ar)
    {
        try
        {
            try
            {
                TcpListener listener = (TcpListener)ar.AsyncState;
                TcpClient s_client = listener.EndAcceptTcpClient(ar);
                // The next client is awaited first, so a failure with this one does not end
                // the accepting.
                listener.BeginAcceptTcpClient(new AsyncCallback(Handle_RTSP), listener);
                // One thread per connection, running Nested_Handle_RTSP until the connection ends.
                Thread tmpThread = new Thread(new ParameterizedThreadStart(Nested_Handle_RTSP));
                tmpThread.IsBackground = true;
                //Adding the new thread to the dictionary, before it can run and remove itself.
                lock (m_nestedTcpClients)
                {
                    m_nestedTcpClients.Add(tmpThread.ManagedThreadId, s_client);
                }
                tmpThread.Start(s_client);
            }
            catch (ObjectDisposedException)
            {
                // Socket closed when server stopped
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Serves one connection. It calls Read_RTSP_Request until that returns false (a zero-byte
    /// read, an exception or a closed socket), then closes the client and removes its own
    /// dictionary entry. The thread name is set to the remote endpoint, which makes connections
    /// easy to tell apart in a debugger.
    /// </summary>
    private void Nested_Handle_RTSP(Object obj)
    {
        TcpClient client = (TcpClient)obj;
        Thread.CurrentThread.Name = client.Client.RemoteEndPoint.ToString();
        NetworkStream netstream = client.GetStream();
        bool keepReading = true;
        while (keepReading)
        {
            if (client.Connected && netstream.CanRead)
            {
                keepReading = Read_RTSP_Request(client, netstream);
            }
            else
            {
                keepReading = false;
            }
        }
        client.Close();
        lock (m_nestedTcpClients)
        {
            // The key is this thread's ManagedThreadId, the same id Handle_RTSP used when it added
            // the entry before Start.
            m_nestedTcpClients.Remove(Thread.CurrentThread.ManagedThreadId);
        }
    }

    /// <summary>
    /// Reads one chunk of up to 1024 bytes, reads the rest of the body if Content-Length says more
    /// is due, then splits the text into requests and dispatches them. It returns true only while
    /// the client is connected and the last read returned bytes, which keeps Nested_Handle_RTSP
    /// looping; any exception ends the connection.
    /// </summary>
    private bool Read_RTSP_Request(TcpClient client, NetworkStream netstream)
    {
        try
        {
            if (client.Connected && netstream.CanRead)
            {
                // lcache holds the raw bytes and IncomingASCIIData holds the same bytes as ASCII
                // text. ASCII decoding gives one char per byte, so text offsets and byte counts
                // match.
                List<byte> lcache = new List<byte>();
                byte[] bytes = new byte[1024];
                StringBuilder IncomingASCIIData = new StringBuilder();
                int nbytes = 0;
                var localServer = client.Client.LocalEndPoint.ToString();
                // The local port is the text after the last colon, which also works for IPv6
                // endpoints: [::1]:7100 gives 7100.
                var localPort = localServer.Substring(localServer.LastIndexOf(':') + 1);
                try
                {
                    // One Read returns whatever has arrived, up to 1024 bytes, so the header
                    // search below sees only this first chunk.
                    nbytes = netstream.Read(bytes, 0, bytes.Length);
                    IncomingASCIIData.Append(Encoding.ASCII.GetString(bytes, 0, nbytes));
                    lcache.AddRange(bytes.Take(nbytes));
                }
                catch (IOException) { }
                catch { }
                if (client.Connected)
                {
                    String s = IncomingASCIIData.ToString();
                    // Check if the HTTP Header requests have more content
                    if (s.IndexOf("Content-Length: ") >= 0)
                    {
                        // Extract Content Length
                        int start0 = s.IndexOf("Content-Length: ") + 16;
                        // Content-Length: is 16 characters, so start0 points at the first digit
                        // and the value ends at the next CRLF. Example: with Content-Length: 300
                        // and 200 body bytes already received after the blank line, length1 is 200
                        // and restBytes is 100. If no CRLF follows, Substring throws and the outer
                        // catch ends the connection.
                        int end0 = s.IndexOf("\r\n", start0);
                        int ContentLength = Convert.ToInt32(s.Substring(start0, end0 - start0));
                        // Extract From Rest
                        int start1 = s.IndexOf("\r\n\r\n") + 4;
                        int length1 = s.Length - start1;
                        if (length1 < ContentLength)
                        {
                            // Reads the missing body in chunks of at most 1024 bytes and never
                            // past ContentLength, so a request that follows on the same connection
                            // is not consumed here.
                            int restBytes = ContentLength - length1;
                            int alreadyRead = 0;
                            do
                            {
                                try
                                {
                                    nbytes = netstream.Read(bytes, 0, Math.Min(restBytes, bytes.Length));
                                    // A zero or negative count means the peer closed; the partial
                                    // body is dispatched as it stands.
                                    if (nbytes <= 0)
                                    {
                                        break;
                                    }
                                    alreadyRead += nbytes;
                                    restBytes -= nbytes;
                                    // The limit is checked before appending, so the cache can
                                    // overshoot by one chunk: at 1,048,000 cached bytes a
                                    // 1024-byte chunk is still kept, giving 1,049,024.
                                    if (lcache.Count < MaxCachedLength)
                                    {
                                        IncomingASCIIData.Append(Encoding.ASCII.GetString(bytes, 0, nbytes));
                                        lcache.AddRange(bytes.Take(nbytes));
                                    }
                                }
                                catch (Exception)
                                {
                                    break;
                                }
                            } while (restBytes > 0);
                        }
                    }
                    // Taken again so the text includes any body appended above.
                    s = IncomingASCIIData.ToString();

                    if (lcache.Count > 0)
                    {
                        // With Multiline, ^ matches at every line start, so a chunk holding
                        // several pipelined requests yields one match per request line.
                        Regex re = new Regex("^OPTIONS|^ANNOUNCE|^SETUP|^PAUSE |^FLUSH|^TEARDOWN|^GET_PARAMETER|^RECORD|^SET_PARAMETER|^HTTP|^GET [.]*|^POST [.]*|^PUT [.]*", RegexOptions.Multiline);
                        MatchCollection mc = re.Matches(s);
                        String[] requests = new String[mc.Count];
                        // Each request runs from its match to the next match, and the last one
                        // runs to the end. Example: OPTIONS … followed by GET_PARAMETER … in one
                        // chunk splits at the G of GET_PARAMETER into two strings.
                        for (int i = 0; i < mc.Count; ++i)
                        {
                            if ((i + 1) < mc.Count)
                            {
                                requests[i] = s.Substring(mc[i].Index, (mc[i + 1].Index - mc[i].Index));
                            }
                            else
                            {
                                requests[i] = s.Substring(mc[i].Index);
                            }
                        }
                        bool handled = false;
                        foreach (String request in requests)
                        {
                            // Every piece receives the whole lcache, not only its own bytes.
                            Handle_RTSP_Request(client, netstream, request, lcache.ToArray());
                            handled = true;
                        }
                        // The raw payload is passed on only when no method line matched and only
                        // on the metadata port; unmatched data on any other port gets no reply.
                        if (!handled)
                        {
                            if (localPort.Equals(m_metaDataPort.ToString()))
                            {
                                Handle_RTSP_Data(client, netstream, lcache.ToArray());
                            }
                        }
                    }

                    // nbytes holds the count from the last read, including a body read. Zero means
                    // the stream ended, so the loop in Nested_Handle_RTSP stops.
                    if (nbytes != 0)
                    {
                        return true;
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        return false;
    }

    /// <summary>
    /// Answers by prefix of the trimmed request text, and the first matching branch wins. Most
    /// methods show the notInDemo notice at level 2 and get a service-unavailable reply. /fp-setup
    /// shows fpsetupError at level 1 and gets OK. /auth-setup and any unlisted method, such as
    /// RECORD or PAUSE, get no reply.
    /// </summary>
    private void Handle_RTSP_Request(TcpClient client, NetworkStream netstream, String request, byte[] read_byte)
    {
        request = request.Trim();
        // OPTIONS must be followed by exactly one space, an asterisk and RTSP/1.0; any other
        // OPTIONS target gets no reply.
        if (request.StartsWith("OPTIONS * RTSP/1.0"))
        {
            String opt_resp = m_rm.GetString("notInDemo");
            // ShowNotice blocks this connection thread until the UI thread has shown the message,
            // so the reply goes out only after that.
            UiDispatch.ShowNotice(opt_resp, 2);
            NetworkHelper.SendServiceUnavailable(netstream);
            return;
        }
        else if (request.StartsWith("POST /fp-setup"))
        {
            // FAIRPLAY
            String fmtp1_resp = m_rm.GetString("fpsetupError");
            UiDispatch.ShowNotice(fmtp1_resp, 1);
            NetworkHelper.SendOkResponse(netstream);
            return;
        }
        else if (request.StartsWith("POST /auth-setup"))
        {
            return;
        }
        else if (request.StartsWith("ANNOUNCE"))
        {
            String ann_resp = m_rm.GetString("notInDemo");
            UiDispatch.ShowNotice(ann_resp, 2);
            NetworkHelper.SendServiceUnavailable(netstream);
            return;
        }
        else if (request.StartsWith("SETUP"))
        {
            String set_resp = m_rm.GetString("notInDemo");
            UiDispatch.ShowNotice(set_resp, 2);
            NetworkHelper.SendServiceUnavailable(netstream);
            return;
        }
        else if (request.StartsWith("SET_PARAMETER"))
        {
            String set_resp = m_rm.GetString("notInDemo");
            UiDispatch.ShowNotice(set_resp, 2);
            NetworkHelper.SendServiceUnavailable(netstream);
            return;
        }
        else if (request.StartsWith("FLUSH"))
        {
            String flush_resp = m_rm.GetString("notInDemo");
            UiDispatch.ShowNotice(flush_resp, 2);
            NetworkHelper.SendServiceUnavailable(netstream);
            return;
        }
        else if (request.StartsWith("TEARDOWN"))
        {
            String tear_resp = m_rm.GetString("notInDemo");
            UiDispatch.ShowNotice(tear_resp, 2);
            NetworkHelper.SendServiceUnavailable(netstream);
            return;
        }
        else if (request.StartsWith("GET_PARAMETER"))
        {
            String par_resp = m_rm.GetString("notInDemo");
            UiDispatch.ShowNotice(par_resp, 2);
            NetworkHelper.SendServiceUnavailable(netstream);
            return;
        }
        else if (request.StartsWith("GET /stream.xml HTTP/1.1"))
        {
            String photion_resp = m_rm.GetString("notInDemo");
            UiDispatch.ShowNotice(photion_resp, 2);
            NetworkHelper.SendServiceUnavailable(netstream);
            return;
        }
        else if (request.StartsWith("POST /stream HTTP/1.1"))
        {
            String photo_resp = m_rm.GetString("notInDemo");
            UiDispatch.ShowNotice(photo_resp, 2);
            NetworkHelper.SendServiceUnavailable(netstream);
            return;
        }
    }


    /// <summary>
    /// Answers OK to any non-empty payload; an empty array gets no reply, and the payload content
    /// itself is not examined.
    /// </summary>
    private void Handle_RTSP_Data(TcpClient client, NetworkStream netstream, byte[] input)
    {
        if (input.Length > 0)
        {
            NetworkHelper.SendOkResponse(netstream);
        }
    }

    /// <summary>
    /// Reached through Dispatcher.Invoke from the listener threads, so it runs on the UI thread.
    /// </summary>
    private static void FireAppShutdown()
    {
        Application.Current.Shutdown();
    }
}
