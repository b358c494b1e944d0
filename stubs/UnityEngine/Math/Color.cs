// Stand-in for Unity's Color (UnityEngine math types).
using System;
using System.Globalization;

namespace UnityEngine
{
  public struct Color : IEquatable<Color>, IFormattable
  {
    public float r;
    public float g;
    public float b;
    public float a;

    /// <summary>
    /// Unity also has Color(r, g, b), which sets alpha to 1.
    /// </summary>
    public Color(float r, float g, float b, float a)
    {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public static Color red { get { return new Color(1F, 0F, 0F, 1F); } }
    public static Color green { get { return new Color(0F, 1F, 0F, 1F); } }
    public static Color white { get { return new Color(1F, 1F, 1F, 1F); } }
    public static Color black { get { return new Color(0F, 0F, 0F, 1F); } }
    public static Color yellow { get { return new Color(1F, 235F / 255F, 4F / 255F, 1F); } }

    public static Color Lerp(Color a, Color b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }

    public static Color LerpUnclamped(Color a, Color b, float t)
    {
      return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    /// <summary>
    /// Only scaling by a float is defined here, while Unity also has +, -, /, Color times Color, ==
    /// and !=.
    /// </summary>
    public static Color operator *(Color a, float b) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
    public static Color operator *(float b, Color a) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }

    public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }

    public override bool Equals(object other)
    {
      if (!(other is Color))
      {
        return false;
      }

      return Equals((Color)other);
    }

    public bool Equals(Color other) { return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a); }

    public override int GetHashCode() { return ((Vector4)this).GetHashCode(); }

    public override string ToString() { return ToString(null, null); }
    public string ToString(string format) { return ToString(format, null); }

    public string ToString(string format, IFormatProvider formatProvider)
    {
      if (string.IsNullOrEmpty(format))
      {
        format = "F3";
      }

      if (formatProvider == null)
      {
        formatProvider = CultureInfo.InvariantCulture.NumberFormat;
      }

      return string.Format("RGBA({0}, {1}, {2}, {3})", r.ToString(format, formatProvider), g.ToString(format, formatProvider),
        b.ToString(format, formatProvider), a.ToString(format, formatProvider));
    }
  }
}
