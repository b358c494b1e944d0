// Stand-in for Unity's Quaternion (UnityEngine math types).
using System;
using System.Globalization;

namespace UnityEngine
{
  public struct Quaternion : IEquatable<Quaternion>, IFormattable
  {
    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w)
    {
      this.x = x;
      this.y = y;
      this.z = z;
      this.w = w;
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
          case 3: return w;
          default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
        }
      }
      set
      {
        switch (index)
        {
          case 0: x = value; break;
          case 1: y = value; break;
          case 2: z = value; break;
          case 3: w = value; break;
          default: throw new IndexOutOfRangeException("Invalid Quaternion index!");
        }
      }
    }

    public static Quaternion identity { get { return new Quaternion(0F, 0F, 0F, 1F); } }

    // Unity's convention: rotate around Z, then X, then Y (q = qy * qx * qz), angles in degrees.
    public static Quaternion Euler(float x, float y, float z)
    {
      double hx = x * Mathf.Deg2Rad * 0.5;
      double hy = y * Mathf.Deg2Rad * 0.5;
      double hz = z * Mathf.Deg2Rad * 0.5;
      double cx = Math.Cos(hx), sx = Math.Sin(hx);
      double cy = Math.Cos(hy), sy = Math.Sin(hy);
      double cz = Math.Cos(hz), sz = Math.Sin(hz);
      return new Quaternion(
        (float)(cy * sx * cz + sy * cx * sz),
        (float)(sy * cx * cz - cy * sx * sz),
        (float)(cy * cx * sz - sy * sx * cz),
        (float)(cy * cx * cz + sy * sx * sz));
    }

    public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

    public Vector3 eulerAngles
    {
      get { return MakePositive(ToEulerRad(this) * Mathf.Rad2Deg); }
      set { this = Euler(value.x, value.y, value.z); }
    }

    static Vector3 ToEulerRad(Quaternion q)
    {
      double qx = q.x, qy = q.y, qz = q.z, qw = q.w;
      double m00 = 1 - 2 * (qy * qy + qz * qz);
      double m02 = 2 * (qx * qz + qw * qy);
      double m10 = 2 * (qx * qy + qw * qz);
      double m11 = 1 - 2 * (qx * qx + qz * qz);
      double m12 = 2 * (qy * qz - qw * qx);
      double m20 = 2 * (qx * qz - qw * qy);
      double m22 = 1 - 2 * (qx * qx + qy * qy);

      // atan2 keeps x accurate near +-90 degrees, where asin(-m12) loses precision.
      double cosX = Math.Sqrt(m10 * m10 + m11 * m11);
      double ex = Math.Atan2(-m12, cosX);
      if (cosX > 0.0005)
      {
        return new Vector3((float)ex, (float)Math.Atan2(m02, m22), (float)Math.Atan2(m10, m11));
      }

      // Gimbal lock: only y +- z is defined, put it all in y like Unity.
      return new Vector3((float)ex, (float)Math.Atan2(-m20, m00), 0F);
    }

    static Vector3 MakePositive(Vector3 euler)
    {
      float negativeFlip = -0.0001F * Mathf.Rad2Deg;
      float positiveFlip = 360.0F + negativeFlip;

      for (int i = 0; i < 3; i++)
      {
        if (euler[i] < negativeFlip)
        {
          euler[i] += 360.0F;
        }
        else if (euler[i] > positiveFlip)
        {
          euler[i] -= 360.0F;
        }
      }

      return euler;
    }

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
      float mag = axis.magnitude;
      if (mag > 0.000001F)
      {
        double half = angle * Mathf.Deg2Rad * 0.5;
        float s = (float)Math.Sin(half) / mag;
        return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
      }

      return identity;
    }

    public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

    // Left-handed like Unity: +Z is forward, the result's +Y is as close to upwards as possible.
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
      float mag = forward.magnitude;
      // A forward shorter than kEpsilon silently gives identity in this stub, whereas Unity also
      // logs that the look rotation viewing vector is zero.
      if (mag < Vector3.kEpsilon)
      {
        return identity;
      }

      Vector3 zAxis = forward / mag;
      Vector3 xAxis = Vector3.Cross(upwards, zAxis);
      float xMag = xAxis.magnitude;
      if (xMag < Vector3.kEpsilon)
      {
        return FromToRotation(Vector3.forward, zAxis);
      }

      xAxis /= xMag;
      Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
      return FromRotationMatrix(
        xAxis.x, yAxis.x, zAxis.x,
        xAxis.y, yAxis.y, zAxis.y,
        xAxis.z, yAxis.z, zAxis.z);
    }

    // Same algorithm as Unity (Moller-Hughes from-to rotation matrix, then to quaternion).
    public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
    {
      float fromMag = fromDirection.magnitude;
      float toMag = toDirection.magnitude;
      if (fromMag < Vector3.kEpsilon || toMag < Vector3.kEpsilon)
      {
        return identity;
      }

      Vector3 from = fromDirection / fromMag;
      Vector3 to = toDirection / toMag;
      float e = Vector3.Dot(from, to);
      float f = Math.Abs(e);
      float[,] m = new float[3, 3];
      if (f > 1.0F - 0.000001F)
      {
        Vector3 xv = new Vector3(Math.Abs(from.x), Math.Abs(from.y), Math.Abs(from.z));
        if (xv.x < xv.y)
        {
          xv = xv.x < xv.z ? new Vector3(1F, 0F, 0F) : new Vector3(0F, 0F, 1F);
        }
        else
        {
          xv = xv.y < xv.z ? new Vector3(0F, 1F, 0F) : new Vector3(0F, 0F, 1F);
        }

        Vector3 u = xv - from;
        Vector3 v = xv - to;
        float c1 = 2.0F / Vector3.Dot(u, u);
        float c2 = 2.0F / Vector3.Dot(v, v);
        float c3 = c1 * c2 * Vector3.Dot(u, v);
        for (int i = 0; i < 3; i++)
        {
          for (int j = 0; j < 3; j++)
          {
            m[i, j] = -c1 * u[i] * u[j] - c2 * v[i] * v[j] + c3 * v[i] * u[j];
          }

          m[i, i] += 1.0F;
        }
      }
      else
      {
        Vector3 v = Vector3.Cross(from, to);
        float h = 1.0F / (1.0F + e);
        float hvx = h * v.x;
        float hvz = h * v.z;
        float hvxy = hvx * v.y;
        float hvxz = hvx * v.z;
        float hvyz = hvz * v.y;
        m[0, 0] = e + hvx * v.x;
        m[0, 1] = hvxy - v.z;
        m[0, 2] = hvxz + v.y;
        m[1, 0] = hvxy + v.z;
        m[1, 1] = e + h * v.y * v.y;
        m[1, 2] = hvyz - v.x;
        m[2, 0] = hvxz - v.y;
        m[2, 1] = hvyz + v.x;
        m[2, 2] = e + hvz * v.z;
      }

      return FromRotationMatrix(m[0, 0], m[0, 1], m[0, 2], m[1, 0], m[1, 1], m[1, 2], m[2, 0], m[2, 1], m[2, 2]);
    }

    // Shoemake's matrix-to-quaternion conversion, as in Unity. Arguments are the 3x3 rotation by [row, column].
    internal static Quaternion FromRotationMatrix(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
    {
      float[,] m = { { m00, m01, m02 }, { m10, m11, m12 }, { m20, m21, m22 } };
      float trace = m00 + m11 + m22;
      Quaternion q = new Quaternion();
      if (trace > 0.0F)
      {
        float root = (float)Math.Sqrt(trace + 1.0F);
        q.w = 0.5F * root;
        root = 0.5F / root;
        q.x = (m21 - m12) * root;
        q.y = (m02 - m20) * root;
        q.z = (m10 - m01) * root;
      }
      else
      {
        int[] next = { 1, 2, 0 };
        int i = 0;
        if (m11 > m00)
        {
          i = 1;
        }

        if (m22 > m[i, i])
        {
          i = 2;
        }

        int j = next[i];
        int k = next[j];
        float root = (float)Math.Sqrt(m[i, i] - m[j, j] - m[k, k] + 1.0F);
        q[i] = 0.5F * root;
        root = 0.5F / root;
        q.w = (m[k, j] - m[j, k]) * root;
        q[j] = (m[j, i] + m[i, j]) * root;
        q[k] = (m[k, i] + m[i, k]) * root;
      }

      return Normalize(q);
    }

    public static Quaternion Inverse(Quaternion rotation) { return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w); }

    public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

    public static Quaternion Normalize(Quaternion q)
    {
      float mag = (float)Math.Sqrt(Dot(q, q));
      if (mag < Mathf.Epsilon)
      {
        return identity;
      }

      return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
    }

    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) { return SlerpUnclamped(a, b, Mathf.Clamp01(t)); }

    public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
    {
      float dot = Dot(a, b);
      if (dot < 0.0F)
      {
        dot = -dot;
        b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
      }

      if (dot < 0.95F)
      {
        float angle = (float)Math.Acos(dot);
        float sinDiv = 1.0F / (float)Math.Sin(angle);
        float sinAt = (float)Math.Sin(angle * t);
        float sinAomt = (float)Math.Sin(angle * (1.0F - t));
        return new Quaternion(
          (a.x * sinAomt + b.x * sinAt) * sinDiv,
          (a.y * sinAomt + b.y * sinAt) * sinDiv,
          (a.z * sinAomt + b.z * sinAt) * sinDiv,
          (a.w * sinAomt + b.w * sinAt) * sinDiv);
      }

      return LerpUnclamped(a, b, t);
    }

    public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
    {
      Quaternion r;
      if (Dot(a, b) < 0.0F)
      {
        r = new Quaternion(a.x + t * (-b.x - a.x), a.y + t * (-b.y - a.y), a.z + t * (-b.z - a.z), a.w + t * (-b.w - a.w));
      }
      else
      {
        r = new Quaternion(a.x + t * (b.x - a.x), a.y + t * (b.y - a.y), a.z + t * (b.z - a.z), a.w + t * (b.w - a.w));
      }

      return Normalize(r);
    }

    public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
    {
      return new Quaternion(
        lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
        lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
        lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
        lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
    }

    public static Vector3 operator *(Quaternion rotation, Vector3 point)
    {
      float x = rotation.x * 2F;
      float y = rotation.y * 2F;
      float z = rotation.z * 2F;
      float xx = rotation.x * x;
      float yy = rotation.y * y;
      float zz = rotation.z * z;
      float xy = rotation.x * y;
      float xz = rotation.x * z;
      float yz = rotation.y * z;
      float wx = rotation.w * x;
      float wy = rotation.w * y;
      float wz = rotation.w * z;

      Vector3 res;
      res.x = (1F - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z;
      res.y = (xy + wz) * point.x + (1F - (xx + zz)) * point.y + (yz - wx) * point.z;
      res.z = (xz - wy) * point.x + (yz + wx) * point.y + (1F - (xx + yy)) * point.z;
      return res;
    }

    public override bool Equals(object other)
    {
      if (!(other is Quaternion))
      {
        return false;
      }

      return Equals((Quaternion)other);
    }

    public bool Equals(Quaternion other) { return x == other.x && y == other.y && z == other.z && w == other.w; }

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
