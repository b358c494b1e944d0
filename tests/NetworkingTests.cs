/*
 * Exercises a UDP game-networking layer over loopback: two peers exchange reliable and unreliable
 * messages, ping and close, a relay thread drops and corrupts datagrams to force resends, and a
 * writer/reader pair round-trips values at a buffer offset. The helpers pick a free port, poll
 * with WaitFor (calling an optional tick such as Flush before each try), and build a connected
 * server/client pair for the tests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

public class NetworkingTests
{
  /// <summary>
  /// Binding to port 0 lets the OS pick an unused port; the probe socket is disposed before the
  /// port is returned, so GameSocket can bind it.
  /// </summary>
  static int FreePort()
  {
    using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
      return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
  }

  /// <summary>
  /// Up to 500 polls with 10 ms sleeps, about five seconds; the class constraint lets null mean
  /// "not yet", so callers waiting on a bool return "" or null.
  /// </summary>
  static T WaitFor<T>(Func<T> poll, Action tick = null) where T : class
  {
    for (int i = 0; i < 500; i++)
    {
      tick?.Invoke();
      T v = poll();
      if (v != null) return v;
      Thread.Sleep(10);
    }
    throw new TimeoutException();
  }

  static string Receive(GameConnection conn, out bool reliable, Action tick = null)
  {
    var buf = new byte[2048];
    bool rel = false;
    // The result goes through rel because an out parameter cannot be captured inside a lambda.
    string s = WaitFor(() =>
    {
      int n = conn.QueryMessage(buf, out rel);
      return n > 0 ? Encoding.UTF8.GetString(buf, 0, n) : null;
    }, tick);
    reliable = rel;
    return s;
  }

  static void Send(GameConnection conn, string text, bool reliable)
  {
    conn.SendMessage(Encoding.UTF8.GetBytes(text), reliable);
  }

  // Two peers: the server listens, the client connects and flushes until the CON is accepted.
  static (GameSocket server, GameConnection serverConn, GameSocket client, GameConnection clientConn) Connect(int serverPort, int connectPort)
  {
    var server = new GameSocket(serverPort);
    var client = new GameSocket();
    var clientConn = client.ConnectTo("127.0.0.1", connectPort);
    // Flush(true) runs before each poll, so the client keeps sending until the server reports the
    // new connection.
    var serverConn = WaitFor(server.QueryForNewConnection, () => clientConn.Flush(true));
    return (server, serverConn, client, clientConn);
  }

  [Fact]
  public void PeersExchangeMessagesPingAndClose()
  {
    int port = FreePort();
    var (server, serverConn, client, clientConn) = Connect(port, port);

    Send(clientConn, "hello reliable", true);
    Send(clientConn, "hello unreliable", false);
    clientConn.Flush();
    bool reliable;
    Assert.Equal("hello reliable", Receive(serverConn, out reliable));
    Assert.True(reliable);
    Assert.Equal("hello unreliable", Receive(serverConn, out reliable));
    Assert.False(reliable);

    Send(serverConn, "one", true);
    Send(serverConn, "two", true);
    serverConn.Flush();
    Assert.Equal("one", Receive(clientConn, out reliable));
    Assert.Equal("two", Receive(clientConn, out reliable));
    Assert.True(clientConn.IsConnected);

    var serverEnd = new IPEndPoint(IPAddress.Loopback, port);
    client.Ping(serverEnd);
    WaitFor(() => client.GetPingRTT(serverEnd) >= 0 ? "" : null);

    clientConn.Close();
    // The close reaches the server as the same connection object it handed out.
    Assert.Same(serverConn, WaitFor(server.QueryForClosedConnections));
    Assert.True(serverConn.IsClosed);
  }

  // Forwards datagrams between a client and a server port; the filter may drop (null) or change one.
  class Relay
  {
    /// <summary>
    /// Read once per datagram, so a filter assigned by the test applies from the next datagram on.
    /// </summary>
    public Func<byte[], byte[]> toServer = d => d;
    public readonly int Port;
    readonly UdpClient mUdp;

    public Relay(int serverPort)
    {
      mUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
      Port = ((IPEndPoint)mUdp.Client.LocalEndPoint).Port;
      var server = new IPEndPoint(IPAddress.Loopback, serverPort);
      IPEndPoint client = null;
      var t = new Thread(() =>
      {
        while (true)
        {
          var from = new IPEndPoint(IPAddress.Any, 0);
          byte[] d = mUdp.Receive(ref from);
          // Datagrams from the server go back to the last client seen; any that arrive before a
          // client has sent are dropped.
          if (from.Port == serverPort) { if (client != null) mUdp.Send(d, d.Length, client); continue; }
          client = from;
          d = toServer(d);
          if (d != null) mUdp.Send(d, d.Length, server);
        }
      });
      // Background, because the receive loop never ends and must not keep the test process alive.
      t.IsBackground = true;
      t.Start();
    }
  }

  [Fact]
  public void ReliableMessageArrivesAfterLostAndCorruptedDatagrams()
  {
    int port = FreePort();
    var relay = new Relay(port);
    var (server, serverConn, client, clientConn) = Connect(port, relay.Port);
    // The server's flush answers the connection, which the client needs before IsConnected turns
    // true.
    serverConn.Flush(true);
    WaitFor(() => clientConn.IsConnected ? "" : null);

    int seen = 0;
    relay.toServer = d =>
    {
      seen++;
      if (seen == 1) return null;            // lost
      if (seen == 2) { d[d.Length - 1] ^= 0xff; return d; }  // payload corrupted: CRC mismatch
      return d;
    };
    Send(clientConn, "first", true);
    Send(clientConn, "second", true);
    clientConn.Flush();
    // The filter drops the first datagram and corrupts the second, so after these two flushes the
    // server holds nothing.
    clientConn.Flush();
    var buf = new byte[64];
    bool rel;
    Thread.Sleep(100);
    Assert.Equal(0, serverConn.QueryMessage(buf, out rel));

    // The third datagram passes unchanged and carries both messages, which arrive in order.
    clientConn.Flush();
    Assert.Equal("first", Receive(serverConn, out rel));
    Assert.Equal("second", Receive(serverConn, out rel));

    // resent on each flush until the server acknowledges; no duplicate is delivered
    clientConn.Flush();
    Thread.Sleep(100);
    Assert.Equal(0, serverConn.QueryMessage(buf, out rel));
    // The client's ACK stays 0 until the server flushes; it then reaches 2, one for each reliable
    // message.
    Assert.Equal(0u, clientConn.ACK);
    serverConn.Flush(true);
    WaitFor(() => clientConn.ACK == 2 ? "" : null);
  }

  // The server only reads, so every flush resends the delivered messages ahead of the new one.
  [Fact]
  public void ReliableMessagesReachAReaderThatSendsNothing()
  {
    int port = FreePort();
    var (server, serverConn, client, clientConn) = Connect(port, port);
    bool rel;
    foreach (var text in new[] { "one", "two", "three" })
    {
      Send(clientConn, text, true);
      Assert.Equal(text, Receive(serverConn, out rel, () => clientConn.Flush()));
    }
  }

  [Fact]
  public void WriterAndReaderRoundTripAtAnOffset()
  {
    var buf = new byte[64];
    var w = new MessageWriter();
    w.SetBuffer(buf);
    w.Offset = 5;
    w.WriteInt16(-2);
    w.WriteInt32(123456789);
    w.WriteFloat(1.5f);
    w.WriteVarint32(300);
    w.WriteVarint32(-1);
    w.WriteString("Grüße");
    int end = w.Offset;

    var r = new MessageReader(buf, 5, end - 5);
    Assert.Equal(-2, r.ReadInt16());
    Assert.Equal(123456789, r.ReadInt32());
    Assert.Equal(1.5f, r.ReadFloat());
    Assert.Equal(300, r.ReadVarint32());
    Assert.Equal(-1, r.ReadVarint32());
    Assert.Equal("Grüße", r.ReadString());
    // The reader is limited to end - 5 bytes, all consumed by now, so one more read throws.
    Assert.Throws<System.IO.EndOfStreamException>(() => r.ReadInt16());
    // Offsets: 5 + 2 (int16) + 4 (int32) + 4 (float) = 15; 300 is 0b100101100, so the low seven
    // bits 0x2C with the continuation bit give 0xAC, then 300 >> 7 = 2.
    Assert.Equal(new byte[] { 0xAC, 0x02 }, new[] { buf[15], buf[16] });
  }
}
