/*
 * Runs a UDP endpoint on a background thread that creates and binds the socket, retries after
 * failures and passes each datagram to HandleMessage. HandleMessage answers pings, records pong
 * round trips, checks the 26-byte header and CRC, creates a GameConnection for an accepted CON
 * request, and splits the payload into that connection's reliable and unreliable queues before
 * applying acknowledgements and END. Callers open connections with ConnectTo, poll
 * QueryForNewConnection and QueryForClosedConnections, and send through GameConnection, which
 * calls back into _SendBytes and _RemoveConnection. The connection list and both queues are
 * guarded by lock(this), shared by the receive thread and callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Threading;
using UnityEngine;


public class GameSocket
{
  private Socket mSocket = null;
  private Thread mReceiveThread = null;
  private int mPort = 0;
  /// <summary>
  /// Only a socket given a nonzero port accepts incoming CON requests; port 0 binds to any free
  /// port and can only connect out.
  /// </summary>
  private bool mAcceptConnections = false;

  private System.Random mRandom = new System.Random();
  /// <summary>
  /// Six bytes: magic, version, the ping flag and a 16-bit ping id.
  /// </summary>
  private byte[] mPingBuffer = new byte[2 + 2 + 2];

  private List<GameConnection> mConnections = new List<GameConnection>();
  /// <summary>
  /// Latest ping per endpoint; a new Ping replaces the previous entry.
  /// </summary>
  private Dictionary<IPEndPoint, PingData> mPings = new Dictionary<IPEndPoint, PingData>();
  /// <summary>
  /// Connections created by incoming CON requests wait here until QueryForNewConnection; removed
  /// connections wait in mClosedConnections.
  /// </summary>
  private Queue<GameConnection> mNewConnections = new Queue<GameConnection>();
  private Queue<GameConnection> mClosedConnections = new Queue<GameConnection>();

  /// <summary>
  /// 26 bytes: magic and version, flags, session id, tseq, tseq_ack, ack, seq, the checksum at
  /// offset 22 and the total length at offset 24.
  /// </summary>
  public static readonly int HEADER_SIZE = 2 + 2 + 2 + 4 + 4 + 4 + 4 + 2 + 2;

  public static readonly byte PROTOCOL_MAGIC = 0x58;
  public static readonly byte PROTOCOL_VERSION = 0;

  public static readonly ushort FLAG_CON = (1 << 0);
  public static readonly ushort FLAG_END = (1 << 15);
  /// <summary>
  /// Ping and pong fill the whole flags field and are only recognised in datagrams shorter than
  /// HEADER_SIZE.
  /// </summary>
  public static readonly ushort FLAG_PING = 0xfffe;
  public static readonly ushort FLAG_PONG = 0xffff;

  public static readonly int RETRY_INTERVAL_CREATE = 5 * 1000;
  public static readonly int RETRY_INTERVAL_BIND = 1 * 1000;

  /// <summary>
  /// A struct, so an updated copy must be stored back into mPings.
  /// </summary>
  public struct PingData
  {
    public IPEndPoint endPoint;
    public ushort pingId;
    public long queryTime;
    public long responseTime;
    public int rtt; // -1 unknown
  }

  /*
   * public constructor
   */

  public GameSocket()
  {
    Init(0);
  }

  public GameSocket(int port)
  {
    Init(port);
  }

  /*
   * initialization
   */

  private void Init(int port)
  {
    if (mSocket != null) return;

    mPort = port;
    if (port != 0)
    {
      mAcceptConnections = true;
    }

    // The socket is created on this thread, so sends made before it exists only log an error; as a
    // background thread it does not keep the process alive.
    mReceiveThread = new Thread(ReceiverThread);
    mReceiveThread.IsBackground = true;
    mReceiveThread.Start();
  }

  private void ReceiverThread()
  {
    // Each retry flag is set before an attempt and cleared after success, so only a failed attempt
    // makes the next pass sleep first (5 s for creation, 1 s for binding).
    bool shouldRetryConstructSock = false;
    bool shouldRetryBind = false;
    bool isBinded = false;

    // 65536 bytes holds any UDP datagram.
    byte[] buffer = new byte[65536];

    while (true)
    {
      try
      {
        try
        {
          if (mSocket == null)
          {
            if (shouldRetryConstructSock)
            {
              Thread.Sleep(RETRY_INTERVAL_CREATE);
            }
            shouldRetryConstructSock = true;

            mSocket = new Socket(AddressFamily.InterNetwork,
                             SocketType.Dgram, ProtocolType.Udp);
            shouldRetryConstructSock = false;

            isBinded = false;
            raiseInfo("socket successfully created");
          }

          if (!isBinded)
          {
            if (shouldRetryBind)
            {
              Thread.Sleep(RETRY_INTERVAL_BIND);
            }
            shouldRetryBind = true;

            // A send before this point has already bound a client socket to an ephemeral port.
            if (!mSocket.IsBound) mSocket.Bind(new IPEndPoint(IPAddress.Any, mPort));
            shouldRetryBind = false;

            isBinded = true;
            raiseInfo("socket successfully bound");
          }

          // ReceiveFrom fills endPoint with the sender's address, which identifies the connection.
          EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
          int msgLen = mSocket.ReceiveFrom(buffer, ref endPoint);
          HandleMessage(buffer, msgLen, endPoint as IPEndPoint);
        }
        catch (ObjectDisposedException)
        {
          // A disposed socket is treated as an end from the peer, so no END packets are attempted;
          // clearing mSocket makes the next pass create a new one.
          CloseAllConnections(/*closedByOtherEnd=*/true);
          mSocket = null;
          raiseError("socket disposed exception catched. closing all connections.");
        }
        catch (SocketException)
        {
          // Before binding completes the exception only leads to another attempt; afterwards the
          // socket is closed and every connection dropped.
          if (isBinded)
          {
            CloseAllConnections(/*closedByOtherEnd=*/true);
            mSocket.Close();
            mSocket = null;

            raiseError("socket exception catched. closing all connections.");
          }
        }
      }
      catch (Exception e)
      {
        // Other exceptions are logged and the loop continues with the same socket.
        Console.WriteLine("Error on receiver thread: " + e.Message);
      }
    }
  }

  /*
   * handling messages
   */
  static AutoResetEvent mThreadHandle = new AutoResetEvent(false);
  static void SocketEventArg_Completed(object sender, SocketAsyncEventArgs e)
  {
    SocketAsyncOperation lastOp = e.LastOperation;
    switch (lastOp)
    {
      case SocketAsyncOperation.ReceiveFrom:
        mThreadHandle.Set();
        break;

      default:
        throw new Exception("Invalid operation completed");
    }
  }

  static ushort ReadUInt16(byte[] data, int offset)
  {
    return BitConverter.ToUInt16(data, offset);
  }

  static uint ReadUInt32(byte[] data, int offset)
  {
    return BitConverter.ToUInt32(data, offset);
  }

  /*
   * connection handling 
   */

  internal bool _RemoveConnection(IPEndPoint endPoint)
  {
    // Removes the first connection with this endpoint, queues it as closed and reports whether one
    // was found.
    if (endPoint == null) return false;

    lock (this)
    {
      for (int i = mConnections.Count, j = 0; j < i; j++)
      {
        GameConnection conn = mConnections[j];

        if (endPoint.Equals(conn.EndPoint))
        {
          mConnections.RemoveAt(j);
          mClosedConnections.Enqueue(conn);
          return true;
        }
      }
    }

    return false;
  }

  private void AddConnection(GameConnection conn, bool mustBeUnique)
  {
    if (conn == null) return;

    lock (this)
    {
      // A unique add throws if the endpoint is taken; otherwise an existing connection there is
      // replaced and reported through the closed queue.
      if (mustBeUnique)
      {
        if (GetConnection(conn.EndPoint) != null)
        {
          throw new ArgumentException(
              "Address already in use by other connection");
        }
      }
      else
      {
        _RemoveConnection(conn.EndPoint);
      }

      mConnections.Add(conn);
    }
  }

  public GameConnection GetConnection(IPEndPoint endPoint)
  {
    if (endPoint == null) return null;

    lock (this)
    {
      for (int i = mConnections.Count, j = 0; j < i; j++)
      {
        GameConnection conn = mConnections[j];

        if (endPoint.Equals(conn.EndPoint))
        {
          return conn;
        }
      }
    }

    return null;
  }

  private void HandleMessage(byte[] msg, int msgLen, IPEndPoint endPoint)
  {
    //
    // check length
    //
    if (msgLen < 4)
    {
      // Four bytes are the least that holds magic, version and flags.
      raiseError("dropping malformed message: no header found");
      return;
    }

    //
    // get magics and version
    //
    byte magic = msg[0];
    byte version = msg[1];
    ushort header = ReadUInt16(msg, 2);

    //
    // check magic
    //
    if (magic != PROTOCOL_MAGIC)
    {
      raiseError("dropping malformed message: invalid protocol");
      return;
    }

    //
    // check version
    //
    if (version != PROTOCOL_VERSION)
    {
      raiseError("dropping malformed message: invalid protocol version");
      return;
    }

    //
    // check rest of the header
    //
    if (msgLen < HEADER_SIZE)
    {
      // A ping is answered by rewriting its flags to FLAG_PONG in place and echoing the datagram,
      // id included, to the sender.
      if (header == FLAG_PING)
      {
        // send pong

        BinaryUtils.WriteUInt16(msg, FLAG_PONG, 2);
        _SendBytes(msg, msgLen, endPoint);
      }
      else if (header == FLAG_PONG && msgLen >= 6)
      {
        // The id sits at offset 4, where Ping wrote it.
        ushort pingId = ReadUInt16(msg, 4);
        _HandlePing(endPoint, pingId);
      }
      else
      {
        raiseError("dropping malformed message: no header found");
      }
      return;
    }

    //
    // get remaining header values
    //
    ushort sessionId = ReadUInt16(msg, 4);
    uint tseq = ReadUInt32(msg, 6);
    uint tseq_ack = ReadUInt32(msg, 10);
    uint ack = ReadUInt32(msg, 14);
    uint seq = ReadUInt32(msg, 18);
    ushort checkSum = ReadUInt16(msg, 22);
    ushort length = ReadUInt16(msg, 24);

    //
    // find corresponding connection
    //
    GameConnection conn = GetConnection(endPoint);

    //
    // check length
    //
    if (msgLen < length || length < HEADER_SIZE)
    {
      // The declared length must fit in the datagram and cover the header; bytes past it are
      // ignored.
      raiseError("dropping malformed message: size missmatch");
      return;
    }

    //
    // check checksum
    //
    if (checkSum != 0)
    {
      // The sender computed the CRC with this field zeroed, so it is cleared before recomputing
      // over the declared length; a checksum of 0 skips the check.
      msg[22] = msg[23] = 0;
      ushort computed = CRC.CRC16(msg, 0, length);

      if (checkSum != computed)
      {
        raiseError("dropping malformed message: check sum missmatch");
        return;
      }
    }

    //
    // check CON, possibly create new connection
    //
    if ((header & FLAG_CON) != 0)
    {
      // Connection requests are only honoured by a socket given a port.
      if (!mAcceptConnections)
      {
        raiseError("ignoring connection request due to client policy");
        return;
      }

      // A new peer has neither sent nor acknowledged a reliable message, so both counters must be
      // 0.
      if (seq != 0 || ack != 0)
      {
        raiseError("dropping malformed message: CON requires SEQ and ACK of zero");
        return;
      }

      // check for duplicate CON
      if (conn != null)
      {
        // A new session id from a known endpoint closes the old connection, which sends END there
        // and queues it as closed, then starts over; the same id is a repeated handshake.
        if (conn.SessionId != sessionId)
        {
          conn.Close(false);
          conn = null;
        }
        else
        {
          raiseWarning("dropping duplicate CON message");
        }
      }

      // start a new connection
      if (conn == null)
      {
        // The connection is connected at once and takes the packet's tseq, so the TSEQ check below
        // accepts this packet.
        conn = new GameConnection(this, endPoint, sessionId);
        conn._SetIsConnected(true);
        conn._SetTSEQ(tseq);

        lock (this)
        {
          AddConnection(conn, /*mustBeUnique=*/false);
          mNewConnections.Enqueue(conn);
        }
      }
    }

    //
    // check that connection exists
    //
    if (conn == null)
    {
      // Non-CON packets from unknown endpoints are dropped without a log. Any packet passing the
      // session check marks the connection connected, which stops its Flush from sending CON.
      return;
    }

    // check session id
    if (sessionId != conn.SessionId)
    {
      raiseWarning("ignoring message due to non-matching session id");
      return;
    }

    // connection has proven that it works!
    conn._SetIsConnected(true);

    // check TSEQ
    if (tseq < conn.TSEQ)
    {
      raiseWarning("ignoring message due to lower TSEQ number");
      return;
    }
    // Older packets are dropped; equal or higher ones pass and gaps are allowed: with TSEQ 7 a
    // packet numbered 5 is ignored and one numbered 9 sets TSEQ to 10.
    conn._SetTSEQ(tseq + 1);

    //
    // parse it and store for retrival
    //

    lock (conn)
    {
      // perform QoS
      conn._PerformQoS(tseq_ack);

      // Only the packet's first unreliable message clears the old unreliable queue.
      bool firstUnrel = true;
      int pos = HEADER_SIZE;

      while (pos < length)
      {
        if (length - pos < 2)
        {
          raiseError("dropping malformed message: message out of bounds");
          return;
        }

        // Each sub-message has a 2-byte prefix: top bit set for reliable, the lower 15 bits the
        // body length.
        int sublen = ReadUInt16(msg, pos);
        pos += 2;

        bool reliable = ((sublen & 0x8000) != 0);
        sublen &= 0x7fff;

        if (length - pos < sublen)
        {
          // Returning here keeps sub-messages already queued but skips acknowledgement and END
          // handling for this packet.
          raiseError("dropping malformed message: message out of bounds");
          return;
        }

        // Empty sub-messages are skipped; MessageBuffer ignores empty messages, so they never use
        // a reliable number.
        if (sublen > 0)
        {
          if (reliable)
          {
            // ack starts at the number of the packet's first reliable message and rises with each
            // one, so only the next expected message is queued. Example: SEQ 6, ack 5 and two
            // reliables skips 5, queues 6 and leaves SEQ 7.
            if (ack == conn.SEQ)
            {
              conn._SetSEQ(ack + 1);
              conn._QueueMessageReliable(msg, pos, sublen);
            }
            else
            {
              raiseWarning("ignoring message due to non-matching SEQ number");
            }
            ack++;
          }
          else
          {
            conn._QueueMessageUnreliable(msg, pos, sublen, firstUnrel);
            firstUnrel = false;
          }

          pos += sublen;
        }
      } // while(pos < size)


      // 
      // Drop ack'ed messages
      //
      conn._DropAckMessages(seq);

      // end connection
      if ((header & FLAG_END) != 0)
      {
        // END closes without replying, after this packet's payload was queued, so its messages can
        // still be read.
        conn.Close(/*closedByOtherEnd=*/true);
      }
    }
  }

  /*
   * external functions
   */

  public GameConnection ConnectTo(IPEndPoint endPoint)
  {
    lock (this)
    {
      GameConnection conn = GetConnection(endPoint);
      if (conn != null) return conn;

      // Random session id in 0..65534; the peer uses it to tell a repeated CON from a new session.
      ushort sessionId = (ushort)mRandom.Next(0, (int)ushort.MaxValue);
      conn = new GameConnection(this, endPoint, sessionId);

      // The connection starts unconnected, so nothing goes out until its Flush, which carries the
      // CON flag.
      AddConnection(conn, /*mustBeUnique=*/true);

      return conn;
    }
  }

  public GameConnection ConnectTo(string ip, int port)
  {
    IPAddress addr;
    if (!IPAddress.TryParse(ip, out addr))
    {
      throw new FormatException("Invalid IP address");
    }

    return ConnectTo(new IPEndPoint(addr, port));
  }

  public void Ping(IPEndPoint endPoint)
  {
    if (endPoint == null) return;

    lock (this)
    {
      PingData pd;

      pd = new PingData();
      pd.endPoint = endPoint;
      pd.responseTime = 0;
      pd.rtt = -1;
      // The id lets _HandlePing ignore pongs to an earlier ping.
      pd.pingId = (ushort)mRandom.Next(0, 0xffff);
      pd.queryTime = DateTime.UtcNow.Ticks;
      mPings[endPoint] = pd;

      mPingBuffer[0] = PROTOCOL_MAGIC;
      mPingBuffer[1] = PROTOCOL_VERSION;
      BinaryUtils.WriteUInt16(mPingBuffer, FLAG_PING, 2);
      BinaryUtils.WriteUInt16(mPingBuffer, pd.pingId, 4);
      // The shared ping buffer is only written under the lock.
      _SendBytes(mPingBuffer, mPingBuffer.Length, endPoint);
    }
  }

  public int GetPingRTT(IPEndPoint endPoint)
  {
    if (endPoint == null) return -1;

    lock (this)
    {
      PingData pd;
      if (mPings.TryGetValue(endPoint, out pd))
      {
        // Stays -1 until a matching pong arrives.
        return pd.rtt;
      }
    }

    return -1;
  }

  private void _HandlePing(IPEndPoint endPoint, ushort pingId)
  {
    if (endPoint == null) return;

    lock (this)
    {
      PingData pd;
      if (mPings.TryGetValue(endPoint, out pd))
      {
        if (pd.pingId == pingId && pd.responseTime == 0)
        {
          long now = DateTime.UtcNow.Ticks;
          if (now > pd.queryTime)
          {
            // Ticks are 100 ns, so dividing by 10000 gives milliseconds: 250,000 ticks become 25
            // ms.
            pd.rtt = (int)((now - pd.queryTime) / 10000);
            mPings[endPoint] = pd;
          }
        }
      }
    }
  }

  public GameConnection QueryForNewConnection()
  {
    lock (this)
    {
      // Returns null when the queue is empty; each connection is handed out once.
      if (mNewConnections.Count == 0)
      {
        return null;
      }
      return mNewConnections.Dequeue();
    }
  }

  public GameConnection QueryForClosedConnections()
  {
    lock (this)
    {
      if (mClosedConnections.Count == 0)
      {
        return null;
      }
      return mClosedConnections.Dequeue();
    }
  }

  public void ClearQueues()
  {
    lock (this)
    {
      mClosedConnections.Clear();
      mNewConnections.Clear();
    }
  }

  public void CloseAllConnections(bool closedByOtherEnd = false)
  {
    lock (this)
    {
      // Queued new connections are also in mConnections; a second Close on a closed connection
      // returns at once.
      while (mNewConnections.Count != 0)
      {
        GameConnection conn = mNewConnections.Dequeue();
        conn.Close(closedByOtherEnd);
      }

      int count = mConnections.Count;
      // Iterates backwards because each Close removes its entry through _RemoveConnection and adds
      // it to the closed queue.
      for (int i = count - 1; i >= 0; i--)
      {
        mConnections[i].Close(closedByOtherEnd);
      }
      mConnections.Clear();
    }
  }

  // for internal use only
  internal void _SendBytes(byte[] bytes, int length, IPEndPoint endPoint)
  {
    // mSocket is read once, since the receive thread may reset it to null; send errors are logged,
    // not thrown.
    Socket sock = mSocket;
    if (sock == null)
    {
      raiseError("send failed. socket not created yet.");
      return;
    }

    try
    {
      sock.SendTo(bytes, length, SocketFlags.None, endPoint);
    }
    catch (Exception e)
    {
      raiseError(e.ToString());
    }
  }

  /// <summary>
  /// Messages go to Unity's Debug console.
  /// </summary>
  internal void raiseInfo(string err)
  {
    Debug.Log("Socket info: " + err);
  }
  internal void raiseError(string err)
  {
    Debug.LogError("Socket error: " + err);
  }
  internal void raiseWarning(string err)
  {
    Debug.LogWarning("Socket warning: " + err);
  }
}
