/*
 * Reads values in sequence from a window of a byte array, throwing EndOfStreamException when a
 * read would pass its end. Strings are a varint byte count followed by UTF-8 bytes, matching
 * MessageWriter.
 */
using System;
using System.Text;
using System.IO;


public class MessageReader
{
  byte[] mBuffer;
  int mOffset;
  /// <summary>
  /// mLength holds the window's end index, not its size.
  /// </summary>
  int mLength;

  public MessageReader() { }
  public MessageReader(byte[] buffer, int offset, int length) { SetBuffer(buffer, offset, length); }

  private int _MoveAlong(int size)
  {
    int start = mOffset;
    // The cursor has already moved when the read then throws.
    mOffset = (mOffset + size);

    if (mBuffer == null || mOffset > mLength)
    {
      throw new System.IO.EndOfStreamException();
    }

    return start;
  }

  public void SetBuffer(byte[] buffer, int offset, int length)
  {
    mBuffer = buffer;

    if (buffer == null)
    {
      mOffset = 0;
      mLength = 0;
    }
    else
    {
      int bufLen = buffer.Length;

      // Offset and length are clamped to the array.
      if (offset > bufLen)
      {
        offset = bufLen;
      }

      if (offset + length > buffer.Length)
      {
        length = buffer.Length - offset;
      }

      mOffset = offset;
      mLength = offset + length;
    }
  }

  public void SetBuffer(byte[] buffer, int offset = 0)
  {
    SetBuffer(buffer, offset, buffer != null ? buffer.Length : 0);
  }

  public Int16 ReadInt16()
  {
    return BitConverter.ToInt16(mBuffer, _MoveAlong(2));
  }

  public Int32 ReadInt32()
  {
    return BitConverter.ToInt32(mBuffer, _MoveAlong(4));
  }

  public float ReadFloat()
  {
    return BitConverter.ToSingle(mBuffer, _MoveAlong(4));
  }

  public int ReadVarint32()
  {
    if (mBuffer == null)
    {
      throw new System.IO.EndOfStreamException();
    }

    UInt32 value = 0;
    int idx = 0;
    UInt32 b;
    do
    {
      if (mOffset >= mLength)
      {
        throw new System.IO.EndOfStreamException();
      }

      if (idx == 5)
      {
        throw new ArgumentOutOfRangeException("varint exceeded range");
      }

      b = mBuffer[mOffset++];
      // Each byte adds 7 bits, lowest first, while bit 7 marks continuation: bytes AC 02 give 44 +
      // 2 × 128 = 300. A sixth byte is refused.
      value |= ((b & 0x7fu) << (7 * idx));
      idx++;
    } while ((b & 0x80) != 0);

    return ((int)(value));
  }

  public string ReadString()
  {
    int bytes = ReadVarint32();
    // A count of zero or less reads as an empty string.
    if (bytes <= 0)
    {
      return System.String.Empty;
    }

    int offset = _MoveAlong(bytes);
    return Encoding.UTF8.GetString(mBuffer, offset, bytes);
  }
}
