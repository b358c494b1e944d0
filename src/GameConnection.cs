/*
 * Holds one peer's side of a UDP session. Outgoing reliable messages wait in mMsgBuf and
 * unreliable ones are packed into mBuffer until Flush builds one datagram with a 26-byte header
 * and hands it to the owning GameSocket. The socket's receive thread feeds payloads back through
 * the internal _Queue methods, acknowledgements through _DropAckMessages and timing replies
 * through _PerformQoS, and the application drains messages with QueryMessage. Reliable messages
 * are resent on every Flush until an acknowledgement drops them. State is guarded by this object's
 * monitor, which GameSocket also takes with lock(conn) while parsing a packet.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;


public class GameConnection
{
  private GameSocket mSocket;
  private IPEndPoint mEndPoint;
  private ushort mSessionId;
  private bool mIsConnected = false;
  private bool mIsClosed = false;

  /// <summary>
  /// mTSEQ is the next packet number expected from the peer and goes out as tseq_ack; mTSEQ_OUT
  /// numbers outgoing packets, one per Flush.
  /// </summary>
  private uint mTSEQ = 0;
  private uint mTSEQ_ACK = 0;
  /// <summary>
  /// mSEQ counts reliable messages accepted from the peer and goes out in the seq field. mACK is
  /// the number of the oldest unacknowledged message in mMsgBuf. Example: with mACK 5 and three
  /// buffered messages, a peer packet carrying seq 8 drops all three and leaves mACK at 8.
  /// </summary>
  private uint mSEQ = 0;
  private uint mACK = 0;
  private uint mTSEQ_OUT = 0;
  /// <summary>
  /// Write position in mBuffer, where unreliable messages collect as a 2-byte length plus body
  /// until Flush copies them and resets it to 0.
  /// </summary>
  private int mBufPos = 0;

  /// <summary>
  /// Start time in ticks and packet number of the one packet being timed; a start of 0 means no
  /// measurement is running.
  /// </summary>
  private long mQoSTestStart = 0;
  private uint mQoSTestTSEQ = 0;

  private byte[] mSendBuffer = new byte[SEND_BUFFER_SIZE];
  private byte[] mBuffer = new byte[BUFFER_SIZE];

  private MessageBuffer mMsgBuf = new MessageBuffer();
  private int mQoSMeasuredRTT = -1;

  // incoming message queues
  private MessageBuffer mMsgInReliable = new MessageBuffer();
  private MessageBuffer mMsgInUnreliable = new MessageBuffer();


  /// <summary>
  /// When true, each arriving packet's first unreliable message discards unreliable messages not
  /// yet read, so only the newest packet's are kept.
  /// </summary>
  public static readonly bool CLEAR_OLD_UNRELIABLES = true;

  public static readonly int BUFFER_SIZE = 1500;
  public static readonly int SEND_BUFFER_SIZE = 1500;

  public GameConnection(
      GameSocket socket,
      IPEndPoint endPoint,
      ushort sessionId)
  {
    mSocket = socket;
    mEndPoint = endPoint;
    mSessionId = sessionId;
  }

  /*
   * sending a message
   */

  public void SendMessage(byte[] msg, int offset, int msgLen,
                          bool isReliable)
  {
    if (mIsClosed)
    {
      mSocket.raiseError("cannot send message on closed connection");
      return;
    }

    // The 16-bit length prefix uses its top bit as the reliable flag, so bodies must fit in 15
    // bits.
    if (msgLen >= 0x8000)
    {
      mSocket.raiseError("cannot send message: message size exceeds limit");
      return;
    }

    lock (this)
    {
      if (isReliable)
      {
        mMsgBuf.AddMessage(msg, offset, msgLen);
      }
      else
      {
        // A message that does not fit is dropped, not queued: with mBufPos 1400, a 98-byte message
        // needs 1500 and is dropped.
        if (mBufPos + 2 + msgLen < BUFFER_SIZE)
        {
          BinaryUtils.WriteUInt16(mBuffer, msgLen, mBufPos);
          mBufPos += 2;
          Buffer.BlockCopy(msg, offset, mBuffer, mBufPos, msgLen);
          mBufPos += msgLen;
        }
        else
        {
          mSocket.raiseWarning("dropping unreliable message due to buffer overflow");
        }
      }
    }
  }

  public void SendMessage(byte[] msg, bool isReliable)
  {
    SendMessage(msg, 0, msg.Length, isReliable);
  }

  /// <summary>
  /// The flag set inside the lock makes the forced Flush add FLAG_END.
  /// </summary>
  public void Close(bool closedByOtherEnd = false)
  {
    if (mIsClosed) return;

    lock (this)
    {
      mIsClosed = true;

      // When the peer ended the session nothing is sent back; otherwise a final forced Flush tells
      // the peer and carries pending data.
      if (!closedByOtherEnd)
      {
        Flush(/*force=*/true);
      }
    }

    // Removal from the socket also queues this connection for QueryForClosedConnections.
    mSocket._RemoveConnection(mEndPoint);
  }

  public void Flush(bool force = false)
  {
    if (mIsClosed && !force)
      return;

    lock (this)
    {
      // Empty packets are skipped only once connected; before that every Flush sends a CON packet,
      // repeating the handshake until a valid reply arrives.
      if (mMsgBuf.Count == 0 && mBufPos == 0 && mIsConnected && !force)
        return;

      byte[] buf = mSendBuffer;
      ushort header = 0;
      ushort sessionId = mSessionId;
      // Every datagram uses a new packet number, so the peer can discard older or repeated ones.
      uint tseq = mTSEQ_OUT++;
      uint tseq_ack = mTSEQ;
      // mACK fills the ack field at offset 14 and mSEQ the seq field at offset 18; the receiver
      // compares ack with its SEQ and passes seq to _DropAckMessages.
      uint ack = mACK;
      uint seq = mSEQ;
      ushort chksum = 0;
      int bufLen = 0;

      if (mIsClosed)
      {
        header |= GameSocket.FLAG_END;
      }
      else if (!mIsConnected)
      {
        header |= GameSocket.FLAG_CON;
      }

      //
      // write header
      //
      buf[0] = GameSocket.PROTOCOL_MAGIC;
      buf[1] = GameSocket.PROTOCOL_VERSION;
      BinaryUtils.WriteUInt16(buf, header, 2);
      BinaryUtils.WriteUInt16(buf, sessionId, 4);
      BinaryUtils.WriteUInt32(buf, tseq, 6);
      BinaryUtils.WriteUInt32(buf, tseq_ack, 10);
      BinaryUtils.WriteUInt32(buf, ack, 14);
      BinaryUtils.WriteUInt32(buf, seq, 18);
      // The checksum field stays zero while the CRC is computed, matching the receiver, which
      // zeroes these bytes before recomputing.
      BinaryUtils.WriteUInt16(buf, chksum, 22);
      bufLen = GameSocket.HEADER_SIZE;

      //
      // write reliable messages
      //
      byte[] msgBufBytes = mMsgBuf.Bytes;
      int msgBufOffset = mMsgBuf.ByteOffset;
      int mbufMsgCount = mMsgBuf.Count;

      // Reliable messages are copied from the start of mMsgBuf every time and not removed; the
      // loop stops at the first that does not fit, keeping the numbering contiguous.
      for (int i = 0; i < mbufMsgCount; i++)
      {
        int msgSize = mMsgBuf.GetMessageSize(i);

        // check for enough space (2 bytes for header)
        if (bufLen + msgSize + 2 < SEND_BUFFER_SIZE)
        {
          // write header (bit 16 mean reliable message)
          BinaryUtils.WriteUInt16(buf, msgSize | 0x8000, bufLen);
          bufLen += 2;

          Buffer.BlockCopy(msgBufBytes, msgBufOffset, buf, bufLen, msgSize);
          bufLen += msgSize;

          msgBufOffset += msgSize;
        }
        else break;
      }

      //
      // write unreliable message buffer (there could be multiple
      // unreliable messages!)
      //
      if (mBufPos > 0)
      {
        // check for enough space
        if (bufLen + mBufPos < SEND_BUFFER_SIZE)
        {
          // All buffered unreliable messages go out together or are dropped together; either way
          // mBufPos is reset, so they never wait for a later packet.
          Buffer.BlockCopy(mBuffer, 0, buf, bufLen, mBufPos);
          bufLen += mBufPos;
        }
        else
        {
          mSocket.raiseWarning("dropping unreliable messages " +
                               "due to buffer overflow during flush");
        }
        mBufPos = 0;
      }

      //
      // write length field
      //
      BinaryUtils.WriteUInt16(buf, bufLen, 24);

      //
      // write checksum, 0 before
      //
      chksum = CRC.CRC16(buf, 0, bufLen);
      // The length field was written first, so the checksum covers it.
      BinaryUtils.WriteUInt16(buf, chksum, 22);

      //
      // QoS
      //
      if (mQoSTestStart == 0)
      {
        // Only one packet is timed at a time; the next measurement starts with the first Flush
        // after _PerformQoS ends this one.
        mQoSTestStart = DateTime.UtcNow.Ticks;
        mQoSTestTSEQ = tseq;
      }

      //
      // send data, finally!
      //
      mSocket._SendBytes(buf, bufLen, mEndPoint);
    }
  }

  /*
   * accessors
   */

  public IPEndPoint EndPoint
  {
    get { return mEndPoint; }
  }

  public ushort SessionId
  {
    get { return mSessionId; }
  }

  public uint SEQ
  {
    get { return mSEQ; }
  }

  public uint TSEQ
  {
    get { return mTSEQ; }
  }

  public uint ACK
  {
    get { return mACK; }
  }

  public uint TSEQ_ACK
  {
    get { return mTSEQ_ACK; }
  }

  public bool IsConnected
  {
    // False after Close even if the handshake had completed.
    get { return mIsConnected && !mIsClosed; }
  }

  public bool IsClosed
  {
    get { return mIsClosed; }
  }

  /*
   * polling for incoming messages
   */

  public int QueryMessage(byte[] buffer, out bool isReliable)
  {
    // Reliable messages come before unreliable ones. The result is the byte count copied,
    // truncated to the buffer, or 0 with isReliable false when both queues are empty.
    lock (this)
    {
      if (mMsgInReliable.Count != 0)
      {
        isReliable = true;
        return mMsgInReliable.ShiftMessage(buffer);
      }
      else if (mMsgInUnreliable.Count != 0)
      {
        isReliable = false;
        return mMsgInUnreliable.ShiftMessage(buffer);
      }
    }

    isReliable = false;
    return 0;
  }

  /*
   * local functions
   */

  // internal, used by Socket
  internal void _QueueMessageReliable(byte[] data, int offset, int length)
  {
    lock (this)
    {
      mMsgInReliable.AddMessage(data, offset, length);
    }
  }

  internal void _QueueMessageUnreliable(
      byte[] data, int offset, int length, bool isFirst)
  {
    lock (this)
    {
      if (CLEAR_OLD_UNRELIABLES && isFirst)
      {
        mMsgInUnreliable.Clear();
      }
      mMsgInUnreliable.AddMessage(data, offset, length);
    }
  }

  internal void _DropAckMessages(uint ack)
  {
    lock (this)
    {
      // Each shifted message advances mACK, so it ends equal to the peer's seq unless the buffer
      // empties first; an older or equal value changes nothing.
      while (ack > mACK && mMsgBuf.Count != 0)
      {
        mMsgBuf.ShiftMessage();
        mACK++;
      }
    }
  }

  internal void _SetIsConnected(bool v)
  {
    mIsConnected = v;
  }

  internal void _SetSEQ(uint v)
  {
    mSEQ = v;
  }

  internal void _SetTSEQ(uint v)
  {
    mTSEQ = v;
  }

  internal void _PerformQoS(uint tseq_ack)
  {
    // The peer's tseq_ack is the next packet number it expects; once it reaches the timed number
    // the elapsed ticks, 100 ns each, become milliseconds: 400,000 ticks give 40 ms.
    if (mQoSTestStart != 0 && tseq_ack >= mQoSTestTSEQ)
    {
      long t = DateTime.UtcNow.Ticks;

      if (t > mQoSTestStart)
      {
        mQoSMeasuredRTT = (int)((t - mQoSTestStart) / 10000);
        Console.WriteLine("RTT: {0}", mQoSMeasuredRTT);
      }

      mQoSTestStart = 0;
    }
  }
}
