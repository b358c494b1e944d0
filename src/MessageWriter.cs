/*
 * Writes values in sequence into a caller-supplied array up to Length, throwing
 * EndOfStreamException when space runs out. The encoding mirrors MessageReader, with strings as a
 * varint byte count followed by UTF-8.
 */
using System;
using System.Text;
using System.IO;

public class MessageWriter
{
  byte[] mBuffer;
  int mOffset;
  int mLength;

  public MessageWriter() { }

  public void SetBuffer(byte[] buffer) { SetBuffer(buffer, buffer != null ? buffer.Length : 0); }

  public void SetBuffer(byte[] buffer, int length)
  {
    mBuffer = buffer;
    // Length is the writable limit, and the offset restarts at 0.
    mLength = length;
    mOffset = 0;
  }

  public void SetOffset(int offset)
  {
    if (offset < 0) offset = 0;
    // Offsets are clamped into 0..Length.
    if (offset > mLength) offset = mLength;
    mOffset = offset;
  }

  private int _MoveAlong(int size)
  {
    int start = mOffset;
    mOffset = (mOffset + size);

    if (mBuffer == null || mOffset > mLength)
    {
      throw new System.IO.EndOfStreamException();
    }

    return start;
  }

  public int Offset
  {
    get { return mOffset; }
    set { SetOffset(value); }
  }

  public int Length { get { return mLength; } }
  public byte[] Buffer { get { return mBuffer; } }

  public void WriteInt16(Int16 value)
  {
    BinaryUtils.WriteUInt16(mBuffer, (UInt16)value, _MoveAlong(2));
  }

  public void WriteInt32(Int32 value)
  {
    BinaryUtils.WriteUInt32(mBuffer, value, _MoveAlong(4));
  }

  public void WriteFloat(float value)
  {
    BinaryUtils.WriteFloat(mBuffer, value, _MoveAlong(4));
  }
  public void WriteVarint32(Int32 value)
  {

    if (mBuffer == null)
    {
      throw new System.IO.EndOfStreamException();
    }

    // Negative values are cast to unsigned and always take 5 bytes; 300 becomes AC 02.
    UInt32 x = (UInt32)value;
    while (x > 0x7F)
    {
      // Space is checked per byte, so a failed write can leave a partial varint.
      if (mOffset >= mLength)
      {
        throw new System.IO.EndOfStreamException();
      }

      mBuffer[mOffset++] = (byte)((x & 0x7F) | 0x80);
      x >>= 7;
    }

    if (mOffset >= mLength)
    {
      throw new System.IO.EndOfStreamException();
    }
    mBuffer[mOffset++] = (byte)(x & 0x7F);
  }

  public void WriteString(string value)
  {
    if (value == null)
    {
      throw new System.ArgumentNullException();
    }

    // An empty string is a single zero byte.
    if (value.Length == 0)
    {
      WriteVarint32(0);
    }
    else
    {
      byte[] bytes = Encoding.UTF8.GetBytes(value);
      int bytesLen = bytes.Length;
      // The prefix counts encoded bytes, not characters.
      WriteVarint32(bytesLen);

      int offset = _MoveAlong(bytesLen);
      System.Buffer.BlockCopy(bytes, 0, mBuffer, offset, bytesLen);
    }
  }
}
