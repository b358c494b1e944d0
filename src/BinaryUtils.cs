using System;

/// <summary>
/// Little-endian writers, the counterpart of the BitConverter reads in GameSocket and MessageReader.
/// </summary>
public static class BinaryUtils
{
  public static void WriteUInt16(byte[] buffer, int value, int offset)
  {
    buffer[offset] = (byte)value;
    buffer[offset + 1] = (byte)(value >> 8);
  }

  public static void WriteUInt32(byte[] buffer, long value, int offset)
  {
    buffer[offset] = (byte)value;
    buffer[offset + 1] = (byte)(value >> 8);
    buffer[offset + 2] = (byte)(value >> 16);
    buffer[offset + 3] = (byte)(value >> 24);
  }

  public static void WriteFloat(byte[] buffer, float value, int offset)
  {
    WriteUInt32(buffer, BitConverter.SingleToUInt32Bits(value), offset);
  }
}
