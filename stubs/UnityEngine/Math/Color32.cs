// Stand-in for Unity's Color32 (UnityEngine math types).
using System;
using System.Globalization;

namespace UnityEngine
{
  /// <summary>
  /// Unity's Color32 also has Lerp and LerpUnclamped, while only the conversions to and from Color
  /// exist here.
  /// </summary>
  public struct Color32 : IFormattable
  {
    public byte r;
    public byte g;
    public byte b;
    public byte a;

    public Color32(byte r, byte g, byte b, byte a)
    {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public static implicit operator Color32(Color c)
    {
      return new Color32(
        (byte)Math.Round(Mathf.Clamp01(c.r) * 255F),
        (byte)Math.Round(Mathf.Clamp01(c.g) * 255F),
        (byte)Math.Round(Mathf.Clamp01(c.b) * 255F),
        (byte)Math.Round(Mathf.Clamp01(c.a) * 255F));
    }

    public static implicit operator Color(Color32 c) { return new Color(c.r / 255F, c.g / 255F, c.b / 255F, c.a / 255F); }

    public override string ToString() { return ToString(null, null); }
    public string ToString(string format) { return ToString(format, null); }

    public string ToString(string format, IFormatProvider formatProvider)
    {
      if (formatProvider == null)
      {
        formatProvider = CultureInfo.InvariantCulture.NumberFormat;
      }

      return string.Format("RGBA({0}, {1}, {2}, {3})", r.ToString(format, formatProvider), g.ToString(format, formatProvider),
        b.ToString(format, formatProvider), a.ToString(format, formatProvider));
    }
  }
}
