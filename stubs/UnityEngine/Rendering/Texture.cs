// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and Sprite: sizes and pixels kept, nothing drawn.
using System;

namespace UnityEngine
{
  public class Texture : Object
  {
    [SerializeField] internal int mWidth;
    [SerializeField] internal int mHeight;

    public virtual int width { get { return mWidth; } }
    public virtual int height { get { return mHeight; } }
  }

  public sealed class Texture2D : Texture
  {
    // rows bottom to top, as Unity numbers them; made on first pixel access
    Color[] mPixels;
    // the bytes given to LoadImage (kept as they came)
    byte[] mImageBytes;

    public Texture2D(int width, int height)
    {
      if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative.");
      mWidth = width;
      mHeight = height;
      name = "";
    }

    /// <summary>
    /// Reads the size from a PNG or JPEG header and keeps the bytes; the pixels are not decoded
    /// (they start blank). False, and the texture unchanged, for data that is neither.
    /// </summary>
    public bool LoadImage(byte[] data)
    {
      int w, h;
      if (data == null || !(PngSize(data, out w, out h) || JpegSize(data, out w, out h))) return false;
      mWidth = w;
      mHeight = h;
      mImageBytes = (byte[])data.Clone();
      mPixels = null;
      return true;
    }

    /// <summary>The pixels as a PNG; the loaded PNG itself while no pixel was changed since LoadImage.</summary>
    public byte[] EncodeToPNG()
    {
      if (mPixels == null && mImageBytes != null && IsPng(mImageBytes)) return (byte[])mImageBytes.Clone();
      Color[] px = Pixels();
      var rgba = new byte[mWidth * mHeight * 4];
      for (int y = 0; y < mHeight; y++)
      {
        int src = (mHeight - 1 - y) * mWidth;
        for (int x = 0; x < mWidth; x++)
        {
          Color32 c = px[src + x];
          int o = (y * mWidth + x) * 4;
          rgba[o] = c.r; rgba[o + 1] = c.g; rgba[o + 2] = c.b; rgba[o + 3] = c.a;
        }
      }
      return Png.Encode(mWidth, mHeight, rgba);
    }

    Color[] Pixels()
    {
      if (mPixels == null || mPixels.Length != mWidth * mHeight) mPixels = new Color[mWidth * mHeight];
      return mPixels;
    }

    static bool IsPng(byte[] d)
    {
      return d.Length >= 24 && d[0] == 137 && d[1] == 80 && d[2] == 78 && d[3] == 71 && d[4] == 13 && d[5] == 10 && d[6] == 26 && d[7] == 10;
    }

    static int BigEndian32(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }

    static bool PngSize(byte[] d, out int w, out int h)
    {
      w = h = 0;
      if (!IsPng(d) || d[12] != 'I' || d[13] != 'H' || d[14] != 'D' || d[15] != 'R') return false;
      w = BigEndian32(d, 16);
      h = BigEndian32(d, 20);
      return w > 0 && h > 0;
    }

    // The size is in the first start-of-frame segment (markers C0..CF other than C4, C8 and CC).
    static bool JpegSize(byte[] d, out int w, out int h)
    {
      w = h = 0;
      if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
      int i = 2;
      while (i + 3 < d.Length)
      {
        if (d[i] != 0xFF) return false;
        byte marker = d[i + 1];
        if (marker == 0xFF) { i++; continue; }
        if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
        int len = (d[i + 2] << 8) | d[i + 3];
        if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
        {
          if (i + 8 >= d.Length) return false;
          h = (d[i + 5] << 8) | d[i + 6];
          w = (d[i + 7] << 8) | d[i + 8];
          return w > 0 && h > 0;
        }
        if (marker == 0xD9 || marker == 0xDA) return false;
        i += 2 + len;
      }
      return false;
    }
  }

  public class RenderTexture : Texture
  {
  }

  public sealed class Sprite : Object
  {
    Texture2D mTexture;

    Sprite() { }

    /// <summary>A sprite of the texture; the rectangle and pivot are not kept.</summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
    {
      return new Sprite { name = "", mTexture = texture };
    }

    public Texture2D texture { get { return mTexture; } }
  }
}
