// Part of the engine stand-in: writes PNG files (a screen capture is a blank image of the asked size).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
  internal static class Png
  {
    public static byte[] Blank(int width, int height) { return Encode(width, height, new byte[width * height * 4]); }

    /// <summary>RGBA rows, top row first.</summary>
    public static byte[] Encode(int width, int height, byte[] rgba)
    {
      var raw = new MemoryStream();
      for (int y = 0; y < height; y++)
      {
        raw.WriteByte(0);
        raw.Write(rgba, y * width * 4, width * 4);
      }
      var z = new MemoryStream();
      using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) { raw.Position = 0; raw.CopyTo(zs); }
      var png = new MemoryStream();
      png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
      var ihdr = new byte[13];
      WriteInt(ihdr, 0, width); WriteInt(ihdr, 4, height);
      ihdr[8] = 8; ihdr[9] = 6;
      Chunk(png, "IHDR", ihdr);
      Chunk(png, "IDAT", z.ToArray());
      Chunk(png, "IEND", new byte[0]);
      return png.ToArray();
    }

    static void WriteInt(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

    static void Chunk(Stream s, string type, byte[] data)
    {
      var head = new byte[8];
      WriteInt(head, 0, data.Length);
      Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
      s.Write(head, 0, 8);
      s.Write(data, 0, data.Length);
      uint crc = Crc(head, 4, 4, 0xffffffffu);
      crc = Crc(data, 0, data.Length, crc) ^ 0xffffffffu;
      var c = new byte[4];
      WriteInt(c, 0, (int)crc);
      s.Write(c, 0, 4);
    }

    static uint Crc(byte[] b, int o, int n, uint crc)
    {
      for (int i = o; i < o + n; i++)
      {
        crc ^= b[i];
        for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320u ^ (crc >> 1) : crc >> 1;
      }
      return crc;
    }
  }
}
