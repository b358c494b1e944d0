/*
 * Keeps a first-in first-out queue of variable-length byte messages in one array: live bytes start
 * at mOffset and run mLength bytes, and mSizes holds each message's length in order. AddMessage
 * appends, moving data to the front or doubling the array when the tail is full, and ShiftMessage
 * removes the oldest. Bytes, ByteOffset and GetMessageSize let a reader walk the messages in place
 * without removing them.
 */
using System.Collections.Generic;
using System;

public class MessageBuffer
{
  private int mBufferSize;
  private byte[] mBuffer;
  private int mOffset;
  private int mLength;

  private List<int> mSizes = new List<int>();

  private int DEFAULT_SIZE = 65536;

  public MessageBuffer()
  {
    mBufferSize = DEFAULT_SIZE;
    mBuffer = new byte[mBufferSize];
  }

  private void GrowBuffer(int minSize)
  {
    if (mBufferSize >= minSize) return;

    int newSize = mBufferSize;
    if (newSize <= 0) newSize = DEFAULT_SIZE;
    // Doubles until large enough: 65536 with 70000 needed becomes 131072.
    for (; newSize < minSize; newSize *= 2) ;

    byte[] newBuffer = new byte[newSize];
    Buffer.BlockCopy(mBuffer, mOffset, newBuffer, 0, mLength);

    mBuffer = newBuffer;
    mOffset = 0;
    mBufferSize = newSize;
  }

  public void AddMessage(byte[] msg, int offset, int length)
  {
    if (length == 0) return;

    // When the tail lacks room but the total fits, live bytes move to the front instead of
    // growing.
    if (mOffset + mLength + length > mBufferSize)
    {
      if (mLength + length <= mBufferSize)
      {
        Buffer.BlockCopy(mBuffer, mOffset, mBuffer, 0, mLength);
        mOffset = 0;
      }
      else
      {
        GrowBuffer(mLength + length);
      }
    }

    Buffer.BlockCopy(msg, offset, mBuffer, mOffset + mLength, length);
    mLength += length;
    mSizes.Add(length);
  }

  public void AddMessage(byte[] msg)
  {
    AddMessage(msg, 0, msg.Length);
  }

  /// <summary>
  /// Copies at most what fits in dst and returns that count, but always removes the whole message;
  /// with no dst it only discards.
  /// </summary>
  public int ShiftMessage(byte[] dst = null, int dstOffset = 0)
  {
    if (mSizes.Count == 0) return 0;

    int len = mSizes[0];
    int srcLen = len;

    if (dst != null)
    {
      if (dstOffset + len > dst.Length)
      {
        srcLen = dst.Length - dstOffset;
      }

      Buffer.BlockCopy(mBuffer, mOffset, dst, dstOffset, srcLen);
    }

    // Otherwise this was the last message, and clearing resets the offset to 0.
    if (mLength > len)
    {
      mOffset += len;
      mLength -= len;
      mSizes.RemoveAt(0);
    }
    else
    {
      // clear
      Clear();
    }

    return srcLen;
  }

  public void Clear()
  {
    mSizes.Clear();
    mLength = 0;
    mOffset = 0;
  }

  public byte[] Bytes { get { return mBuffer; } }
  public int ByteOffset { get { return mOffset; } }
  public int ByteLength { get { return mLength; } }
  public int Count { get { return mSizes.Count; } }

  public int GetMessageSize(int idx)
  {
    if (idx < 0 || idx >= mSizes.Count) return 0;
    return mSizes[idx];
  }
}
