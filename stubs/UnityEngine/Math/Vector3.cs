// Stand-in for Unity's Vector3 (UnityEngine math types).
using System;
using System.Globalization;

namespace UnityEngine
{
  /// <summary>
  /// Unlike Unity's Vector3, this stub defines no == or != operator and no epsilon-tolerant
  /// comparison, so values are compared only through the exact Equals.
  /// </summary>
  public struct Vector3 : IEquatable<Vector3>, IFormattable
  {
    public const float kEpsilon = 0.00001F;

    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z)
    {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public float this[int index]
    {
      get
      {
        switch (index)
        {
          case 0: return x;
          case 1: return y;
          case 2: return z;
          default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
        }
      }
      set
      {
        switch (index)
        {
          case 0: x = value; break;
          case 1: y = value; break;
          case 2: z = value; break;
          default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
        }
      }
    }

    public static Vector3 zero { get { return new Vector3(0F, 0F, 0F); } }
    public static Vector3 one { get { return new Vector3(1F, 1F, 1F); } }
    public static Vector3 up { get { return new Vector3(0F, 1F, 0F); } }
    public static Vector3 down { get { return new Vector3(0F, -1F, 0F); } }
    public static Vector3 left { get { return new Vector3(-1F, 0F, 0F); } }
    public static Vector3 right { get { return new Vector3(1F, 0F, 0F); } }
    public static Vector3 forward { get { return new Vector3(0F, 0F, 1F); } }
    public static Vector3 back { get { return new Vector3(0F, 0F, -1F); } }

    public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
    public float sqrMagnitude { get { return x * x + y * y + z * z; } }
    public Vector3 normalized { get { return Normalize(this); } }

    public static Vector3 Normalize(Vector3 value)
    {
      float mag = value.magnitude;
      if (mag > kEpsilon)
      {
        return value / mag;
      }

      return zero;
    }

    public void Normalize() { this = Normalize(this); }

    public static float Dot(Vector3 lhs, Vector3 rhs) { return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z; }

    public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
    {
      return new Vector3(
        lhs.y * rhs.z - lhs.z * rhs.y,
        lhs.z * rhs.x - lhs.x * rhs.z,
        lhs.x * rhs.y - lhs.y * rhs.x);
    }

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
      t = Mathf.Clamp01(t);
      return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

    public static Vector3 ClampMagnitude(Vector3 vector, float maxLength)
    {
      float sqrMag = vector.sqrMagnitude;
      if (sqrMag > maxLength * maxLength)
      {
        float mag = (float)Math.Sqrt(sqrMag);
        return new Vector3(vector.x / mag * maxLength, vector.y / mag * maxLength, vector.z / mag * maxLength);
      }

      return vector;
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

    public override bool Equals(object other)
    {
      if (!(other is Vector3))
      {
        return false;
      }

      return Equals((Vector3)other);
    }

    public bool Equals(Vector3 other) { return x == other.x && y == other.y && z == other.z; }

    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }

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

      return string.Format("({0}, {1}, {2})", x.ToString(format, formatProvider), y.ToString(format, formatProvider), z.ToString(format, formatProvider));
    }
  }
}
