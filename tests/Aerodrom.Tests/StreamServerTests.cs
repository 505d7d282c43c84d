/*
 * Tests that start a fresh StreamServer for each test on a free loopback port and talk to it over
 * raw TCP, writing HTTP-style requests by hand and reading the replies one byte at a time. The
 * constructor picks the port and starts the server, and Dispose stops its listeners. Send and
 * Receive frame each message by its Content-Length, so several messages can follow one another on
 * one connection. The tests check the reverse-connection upgrade followed by pushed player events,
 * requests handled in turn on a single connection, and the server-info and slideshow-features
 * plists.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

/// <summary>
/// The _airplay._tcp answers that need no window, over loopback.
/// </summary>
public class StreamServerTests : IDisposable
{
    private readonly StreamServer m_server;
    private readonly int m_port;

    public StreamServerTests()
    {
        // Port 0 lets the system pick a free port. The probe is stopped so that StreamServer can
        // bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        m_port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // StreamServer adds 83 to the port it is handed; no adapter, so IPv4 only
        m_server = new StreamServer(m_port - 83, null, null, false, null, "test");
        m_server.StartApp();
    }

    public void Dispose()
    {
        m_server.StopListeners();
    }

    private NetworkStream Connect()
    {
        TcpClient client = new TcpClient();
        client.Connect(IPAddress.Loopback, m_port);
        // A five-second read timeout makes a missing reply fail the test instead of hanging it.
        client.ReceiveTimeout = 5000;
        return client.GetStream();
    }

    private static void Send(NetworkStream stream, string head, byte[] body)
    {
        // Content-Length is always sent, as 0 for an empty body, so the server knows where each
        // body ends.
        byte[] bytes = Encoding.ASCII.GetBytes(head + "Content-Length: " + body.Length + "\r\n\r\n");
        stream.Write(bytes, 0, bytes.Length);
        stream.Write(body, 0, body.Length);
    }

    /// <summary>
    /// One message: its head, then as many body bytes as its Content-Length says.
    /// </summary>
    private static string Receive(NetworkStream stream)
    {
        StringBuilder message = new StringBuilder();
        // Reading one byte at a time stops right at the blank line, so no bytes of the next
        // message are taken. Each byte becomes a char of the same value.
        while (!message.ToString().EndsWith("\r\n\r\n"))
            message.Append((char)stream.ReadByte());
        string head = message.ToString();
        // 16 is the length of "Content-Length: ", so start points at the digits. For
        // "Content-Length: 0\r\n", length is 0.
        int start = head.IndexOf("Content-Length: ") + 16;
        int length = int.Parse(head.Substring(start, head.IndexOf("\r\n", start) - start));
        for (int i = 0; i < length; i++)
            message.Append((char)stream.ReadByte());
        return message.ToString();
    }

    [Fact]
    public void AReverseConnectionGets101AndThenThePlayerEvents()
    {
        NetworkStream stream = Connect();
        // After the 101 reply the connection turns around and carries POST /event messages from
        // the server.
        Send(stream, "POST /reverse HTTP/1.1\r\nUpgrade: PTTH/1.0\r\nConnection: Upgrade\r\n", new byte[0]);
        string upgrade = Receive(stream);

        // Each call pushes one event onto the reverse connection, and the events are read back in
        // the same order.
        m_server.VideoLoading();
        m_server.VideoStopped();
        m_server.VideoPlaying();
        m_server.VideoPaused();

        Assert.StartsWith("HTTP/1.1 101 Switching Protocols\r\n", upgrade);
        Assert.Contains("Upgrade: PTTH/1.0\r\n", upgrade);
        foreach (string state in new[] { "loading", "stopped", "playing", "paused" })
        {
            string message = Receive(stream);
            Assert.StartsWith("POST /event HTTP/1.1\r\n", message);
            Assert.Contains("<key>category</key><string>video</string>", message);
            Assert.Contains("<key>state</key><string>" + state + "</string>", message);
        }
    }

    [Fact]
    public void RequestsFollowOneAnotherOnAConnection()
    {
        NetworkStream stream = Connect();

        // The photo bodies contain CR LF bytes, which shows the server reads a body by its length
        // and not by line. An asset key that was never cached gets 412 for displayCached.
        Send(stream, "PUT /photo HTTP/1.1\r\nX-Apple-AssetKey: missing\r\nX-Apple-AssetAction: displayCached\r\n", new byte[] { 0xFF, 0xD8, 0x0D, 0x0A });
        string displayCached = Receive(stream);
        Send(stream, "PUT /photo HTTP/1.1\r\nX-Apple-AssetKey: kept\r\nX-Apple-AssetAction: cacheOnly\r\n", new byte[] { 0xFF, 0xD8, 0x0D, 0x0A, 0x0D, 0x0A });
        string cacheOnly = Receive(stream);
        // An unknown path, sent on the same connection, gets 404 with an empty body.
        Send(stream, "GET /unknown HTTP/1.1\r\n", new byte[0]);
        string unknown = Receive(stream);

        Assert.StartsWith("HTTP/1.1 412 Precondition Failed\r\n", displayCached);
        Assert.StartsWith("HTTP/1.1 200 OK\r\n", cacheOnly);
        Assert.StartsWith("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n", unknown);
    }

    [Fact]
    public void ServerInfoAndSlideshowFeaturesArePlists()
    {
        NetworkStream stream = Connect();

        Send(stream, "GET /server-info HTTP/1.1\r\n", new byte[0]);
        string info = Receive(stream);
        Send(stream, "GET /slideshow-features HTTP/1.1\r\n", new byte[0]);
        string features = Receive(stream);

        Assert.StartsWith("HTTP/1.1 200 OK\r\nContent-Type: text/x-apple-plist+xml\r\n", info);
        Assert.Contains("<key>features</key><integer>119</integer>", info);
        Assert.Contains("<key>model</key><string>Aerodrom,1</string>", info);
        // The server was given no adapter, so deviceid is expected to be empty.
        Assert.Contains("<key>deviceid</key><string></string>", info);
        Assert.Contains("<key>key</key><string>Dissolve</string>", features);
    }
}
