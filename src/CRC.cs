/// <summary>
/// CRC-16/CCITT (polynomial 0x1021, start 0xffff) over a range of bytes.
/// </summary>
public static class CRC
{
  public static ushort CRC16(byte[] data, int offset, int length)
  {
    ushort crc = 0xffff;

    for (int i = offset; i < offset + length; i++)
    {
      crc ^= (ushort)(data[i] << 8);
      for (int bit = 0; bit < 8; bit++)
      {
        crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
      }
    }

    return crc;
  }
}
