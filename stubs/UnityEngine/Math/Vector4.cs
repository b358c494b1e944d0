// Stand-in for Unity's Vector4 (UnityEngine math types).
using System;
using System.Globalization;

namespace UnityEngine
{
  /// <summary>
  /// Unlike Unity's Vector4, this stub has no ==, != or scalar * and / operators, and converts only
  /// to Vector2, not to or from Vector3 or from Vector2.
  /// </summary>
  public struct Vector4 : IEquatable<Vector4>, IFormattable
  {
    public float x;
    public float y;
    public float z;
    public float w;

    public Vector4(float x, float y, float z, float w)
    {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
    }

    public static Vector4 operator +(Vector4 a, Vector4 b) { return new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
    public static Vector4 operator -(Vector4 a, Vector4 b) { return new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w); }

    public static implicit operator Vector2(Vector4 v) { return new Vector2(v.x, v.y); }

    public override bool Equals(object other)
    {
      if (!(other is Vector4))
      {
        return false;
      }

      return Equals((Vector4)other);
    }

    public bool Equals(Vector4 other) { return x == other.x && y == other.y && z == other.z && w == other.w; }

    public override int GetHashCode()
    {
      return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
    }

    public override string ToString() { return ToString(null, null); }
    public string ToString(string format) { return ToString(format, null); }

    public string ToString(string format, IFormatProvider formatProvider)
    {
      if (string.IsNullOrEmpty(format))
      {
        format = "F1";
      }

      if (formatProvider == null)
      {
        formatProvider = CultureInfo.InvariantCulture.NumberFormat;
      }

      return string.Format("({0}, {1}, {2}, {3})", x.ToString(format, formatProvider), y.ToString(format, formatProvider),
        z.ToString(format, formatProvider), w.ToString(format, formatProvider));
    }
  }
}
