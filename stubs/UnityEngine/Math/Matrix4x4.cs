// Stand-in for Unity's Matrix4x4 (UnityEngine math types).
using System;
using System.Globalization;

namespace UnityEngine
{
  // Column-major storage like Unity: mRC is row R, column C; this[i] walks the columns.
  public struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
  {
    public float m00;
    public float m10;
    public float m20;
    public float m30;

    public float m01;
    public float m11;
    public float m21;
    public float m31;

    public float m02;
    public float m12;
    public float m22;
    public float m32;

    public float m03;
    public float m13;
    public float m23;
    public float m33;

    public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
    {
      m00 = column0.x; m01 = column1.x; m02 = column2.x; m03 = column3.x;
      m10 = column0.y; m11 = column1.y; m12 = column2.y; m13 = column3.y;
      m20 = column0.z; m21 = column1.z; m22 = column2.z; m23 = column3.z;
      m30 = column0.w; m31 = column1.w; m32 = column2.w; m33 = column3.w;
    }

    public float this[int row, int column]
    {
      get { return this[row + column * 4]; }
      set { this[row + column * 4] = value; }
    }

    public float this[int index]
    {
      get
      {
        switch (index)
        {
          case 0: return m00;
          case 1: return m10;
          case 2: return m20;
          case 3: return m30;
          case 4: return m01;
          case 5: return m11;
          case 6: return m21;
          case 7: return m31;
          case 8: return m02;
          case 9: return m12;
          case 10: return m22;
          case 11: return m32;
          case 12: return m03;
          case 13: return m13;
          case 14: return m23;
          case 15: return m33;
          default: throw new IndexOutOfRangeException("Invalid matrix index!");
        }
      }
      set
      {
        switch (index)
        {
          case 0: m00 = value; break;
          case 1: m10 = value; break;
          case 2: m20 = value; break;
          case 3: m30 = value; break;
          case 4: m01 = value; break;
          case 5: m11 = value; break;
          case 6: m21 = value; break;
          case 7: m31 = value; break;
          case 8: m02 = value; break;
          case 9: m12 = value; break;
          case 10: m22 = value; break;
          case 11: m32 = value; break;
          case 12: m03 = value; break;
          case 13: m13 = value; break;
          case 14: m23 = value; break;
          case 15: m33 = value; break;
          default: throw new IndexOutOfRangeException("Invalid matrix index!");
        }
      }
    }

    public static Matrix4x4 zero { get { return new Matrix4x4(); } }

    public static Matrix4x4 identity
    {
      get { return new Matrix4x4(new Vector4(1F, 0F, 0F, 0F), new Vector4(0F, 1F, 0F, 0F), new Vector4(0F, 0F, 1F, 0F), new Vector4(0F, 0F, 0F, 1F)); }
    }

    public Vector4 GetColumn(int index)
    {
      switch (index)
      {
        case 0: return new Vector4(m00, m10, m20, m30);
        case 1: return new Vector4(m01, m11, m21, m31);
        case 2: return new Vector4(m02, m12, m22, m32);
        case 3: return new Vector4(m03, m13, m23, m33);
        default: throw new IndexOutOfRangeException("Invalid column index!");
      }
    }

    public Vector4 GetRow(int index)
    {
      switch (index)
      {
        case 0: return new Vector4(m00, m01, m02, m03);
        case 1: return new Vector4(m10, m11, m12, m13);
        case 2: return new Vector4(m20, m21, m22, m23);
        case 3: return new Vector4(m30, m31, m32, m33);
        default: throw new IndexOutOfRangeException("Invalid row index!");
      }
    }

    public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
    {
      Matrix4x4 res;
      res.m00 = lhs.m00 * rhs.m00 + lhs.m01 * rhs.m10 + lhs.m02 * rhs.m20 + lhs.m03 * rhs.m30;
      res.m01 = lhs.m00 * rhs.m01 + lhs.m01 * rhs.m11 + lhs.m02 * rhs.m21 + lhs.m03 * rhs.m31;
      res.m02 = lhs.m00 * rhs.m02 + lhs.m01 * rhs.m12 + lhs.m02 * rhs.m22 + lhs.m03 * rhs.m32;
      res.m03 = lhs.m00 * rhs.m03 + lhs.m01 * rhs.m13 + lhs.m02 * rhs.m23 + lhs.m03 * rhs.m33;

      res.m10 = lhs.m10 * rhs.m00 + lhs.m11 * rhs.m10 + lhs.m12 * rhs.m20 + lhs.m13 * rhs.m30;
      res.m11 = lhs.m10 * rhs.m01 + lhs.m11 * rhs.m11 + lhs.m12 * rhs.m21 + lhs.m13 * rhs.m31;
      res.m12 = lhs.m10 * rhs.m02 + lhs.m11 * rhs.m12 + lhs.m12 * rhs.m22 + lhs.m13 * rhs.m32;
      res.m13 = lhs.m10 * rhs.m03 + lhs.m11 * rhs.m13 + lhs.m12 * rhs.m23 + lhs.m13 * rhs.m33;

      res.m20 = lhs.m20 * rhs.m00 + lhs.m21 * rhs.m10 + lhs.m22 * rhs.m20 + lhs.m23 * rhs.m30;
      res.m21 = lhs.m20 * rhs.m01 + lhs.m21 * rhs.m11 + lhs.m22 * rhs.m21 + lhs.m23 * rhs.m31;
      res.m22 = lhs.m20 * rhs.m02 + lhs.m21 * rhs.m12 + lhs.m22 * rhs.m22 + lhs.m23 * rhs.m32;
      res.m23 = lhs.m20 * rhs.m03 + lhs.m21 * rhs.m13 + lhs.m22 * rhs.m23 + lhs.m23 * rhs.m33;

      res.m30 = lhs.m30 * rhs.m00 + lhs.m31 * rhs.m10 + lhs.m32 * rhs.m20 + lhs.m33 * rhs.m30;
      res.m31 = lhs.m30 * rhs.m01 + lhs.m31 * rhs.m11 + lhs.m32 * rhs.m21 + lhs.m33 * rhs.m31;
      res.m32 = lhs.m30 * rhs.m02 + lhs.m31 * rhs.m12 + lhs.m32 * rhs.m22 + lhs.m33 * rhs.m32;
      res.m33 = lhs.m30 * rhs.m03 + lhs.m31 * rhs.m13 + lhs.m32 * rhs.m23 + lhs.m33 * rhs.m33;
      return res;
    }

    public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
    {
      Vector4 res;
      res.x = lhs.m00 * vector.x + lhs.m01 * vector.y + lhs.m02 * vector.z + lhs.m03 * vector.w;
      res.y = lhs.m10 * vector.x + lhs.m11 * vector.y + lhs.m12 * vector.z + lhs.m13 * vector.w;
      res.z = lhs.m20 * vector.x + lhs.m21 * vector.y + lhs.m22 * vector.z + lhs.m23 * vector.w;
      res.w = lhs.m30 * vector.x + lhs.m31 * vector.y + lhs.m32 * vector.z + lhs.m33 * vector.w;
      return res;
    }

    public Vector3 MultiplyPoint(Vector3 point)
    {
      Vector3 res;
      res.x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
      res.y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
      res.z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
      float w = m30 * point.x + m31 * point.y + m32 * point.z + m33;
      w = 1F / w;
      res.x *= w;
      res.y *= w;
      res.z *= w;
      return res;
    }

    public Vector3 MultiplyPoint3x4(Vector3 point)
    {
      Vector3 res;
      res.x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
      res.y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
      res.z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
      return res;
    }

    public Vector3 MultiplyVector(Vector3 vector)
    {
      Vector3 res;
      res.x = m00 * vector.x + m01 * vector.y + m02 * vector.z;
      res.y = m10 * vector.x + m11 * vector.y + m12 * vector.z;
      res.z = m20 * vector.x + m21 * vector.y + m22 * vector.z;
      return res;
    }

    public static Matrix4x4 Scale(Vector3 vector)
    {
      Matrix4x4 m = zero;
      m.m00 = vector.x;
      m.m11 = vector.y;
      m.m22 = vector.z;
      m.m33 = 1F;
      return m;
    }

    public static Matrix4x4 Rotate(Quaternion q)
    {
      float x = q.x * 2.0F;
      float y = q.y * 2.0F;
      float z = q.z * 2.0F;
      float xx = q.x * x;
      float yy = q.y * y;
      float zz = q.z * z;
      float xy = q.x * y;
      float xz = q.x * z;
      float yz = q.y * z;
      float wx = q.w * x;
      float wy = q.w * y;
      float wz = q.w * z;

      Matrix4x4 m;
      m.m00 = 1.0F - (yy + zz); m.m10 = xy + wz; m.m20 = xz - wy; m.m30 = 0.0F;
      m.m01 = xy - wz; m.m11 = 1.0F - (xx + zz); m.m21 = yz + wx; m.m31 = 0.0F;
      m.m02 = xz + wy; m.m12 = yz - wx; m.m22 = 1.0F - (xx + yy); m.m32 = 0.0F;
      m.m03 = 0.0F; m.m13 = 0.0F; m.m23 = 0.0F; m.m33 = 1.0F;
      return m;
    }

    // Translation * Rotation * Scale.
    public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
    {
      Matrix4x4 m = Rotate(q);
      m.m00 *= s.x; m.m10 *= s.x; m.m20 *= s.x;
      m.m01 *= s.y; m.m11 *= s.y; m.m21 *= s.y;
      m.m02 *= s.z; m.m12 *= s.z; m.m22 *= s.z;
      m.m03 = pos.x;
      m.m13 = pos.y;
      m.m23 = pos.z;
      return m;
    }

    public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
    {
      Matrix4x4 m = identity;
      float deltaX = right - left;
      float deltaY = top - bottom;
      float deltaZ = zFar - zNear;
      m.m00 = 2.0F / deltaX;
      m.m03 = -(right + left) / deltaX;
      m.m11 = 2.0F / deltaY;
      m.m13 = -(top + bottom) / deltaY;
      m.m22 = -2.0F / deltaZ;
      m.m23 = -(zFar + zNear) / deltaZ;
      return m;
    }

    public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
    {
      float cotangent = 1.0F / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5);
      float deltaZ = zNear - zFar;
      Matrix4x4 m = zero;
      m.m00 = cotangent / aspect;
      m.m11 = cotangent;
      m.m22 = (zFar + zNear) / deltaZ;
      m.m23 = 2.0F * zNear * zFar / deltaZ;
      m.m32 = -1.0F;
      return m;
    }

    public Matrix4x4 inverse { get { return Inverse(this); } }

    // General inverse by cofactors; a singular matrix gives the zero matrix.
    public static Matrix4x4 Inverse(Matrix4x4 m)
    {
      double s0 = (double)m.m00 * m.m11 - (double)m.m10 * m.m01;
      double s1 = (double)m.m00 * m.m12 - (double)m.m10 * m.m02;
      double s2 = (double)m.m00 * m.m13 - (double)m.m10 * m.m03;
      double s3 = (double)m.m01 * m.m12 - (double)m.m11 * m.m02;
      double s4 = (double)m.m01 * m.m13 - (double)m.m11 * m.m03;
      double s5 = (double)m.m02 * m.m13 - (double)m.m12 * m.m03;
      double c5 = (double)m.m22 * m.m33 - (double)m.m32 * m.m23;
      double c4 = (double)m.m21 * m.m33 - (double)m.m31 * m.m23;
      double c3 = (double)m.m21 * m.m32 - (double)m.m31 * m.m22;
      double c2 = (double)m.m20 * m.m33 - (double)m.m30 * m.m23;
      double c1 = (double)m.m20 * m.m32 - (double)m.m30 * m.m22;
      double c0 = (double)m.m20 * m.m31 - (double)m.m30 * m.m21;

      double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
      if (det == 0.0 || double.IsNaN(det) || double.IsInfinity(det))
      {
        return zero;
      }

      double inv = 1.0 / det;
      Matrix4x4 r;
      r.m00 = (float)((m.m11 * c5 - m.m12 * c4 + m.m13 * c3) * inv);
      r.m01 = (float)((-m.m01 * c5 + m.m02 * c4 - m.m03 * c3) * inv);
      r.m02 = (float)((m.m31 * s5 - m.m32 * s4 + m.m33 * s3) * inv);
      r.m03 = (float)((-m.m21 * s5 + m.m22 * s4 - m.m23 * s3) * inv);

      r.m10 = (float)((-m.m10 * c5 + m.m12 * c2 - m.m13 * c1) * inv);
      r.m11 = (float)((m.m00 * c5 - m.m02 * c2 + m.m03 * c1) * inv);
      r.m12 = (float)((-m.m30 * s5 + m.m32 * s2 - m.m33 * s1) * inv);
      r.m13 = (float)((m.m20 * s5 - m.m22 * s2 + m.m23 * s1) * inv);

      r.m20 = (float)((m.m10 * c4 - m.m11 * c2 + m.m13 * c0) * inv);
      r.m21 = (float)((-m.m00 * c4 + m.m01 * c2 - m.m03 * c0) * inv);
      r.m22 = (float)((m.m30 * s4 - m.m31 * s2 + m.m33 * s0) * inv);
      r.m23 = (float)((-m.m20 * s4 + m.m21 * s2 - m.m23 * s0) * inv);

      r.m30 = (float)((-m.m10 * c3 + m.m11 * c1 - m.m12 * c0) * inv);
      r.m31 = (float)((m.m00 * c3 - m.m01 * c1 + m.m02 * c0) * inv);
      r.m32 = (float)((-m.m30 * s3 + m.m31 * s1 - m.m32 * s0) * inv);
      r.m33 = (float)((m.m20 * s3 - m.m21 * s1 + m.m22 * s0) * inv);
      return r;
    }

    public override bool Equals(object other)
    {
      if (!(other is Matrix4x4))
      {
        return false;
      }

      return Equals((Matrix4x4)other);
    }

    public bool Equals(Matrix4x4 other)
    {
      return GetColumn(0).Equals(other.GetColumn(0))
        && GetColumn(1).Equals(other.GetColumn(1))
        && GetColumn(2).Equals(other.GetColumn(2))
        && GetColumn(3).Equals(other.GetColumn(3));
    }

    public override int GetHashCode()
    {
      return GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2) ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);
    }

    public override string ToString() { return ToString(null, null); }
    public string ToString(string format) { return ToString(format, null); }

    public string ToString(string format, IFormatProvider formatProvider)
    {
      if (string.IsNullOrEmpty(format))
      {
        format = "F5";
      }

      if (formatProvider == null)
      {
        formatProvider = CultureInfo.InvariantCulture.NumberFormat;
      }

      string text = "";
      for (int row = 0; row < 4; row++)
      {
        text += string.Format("{0}\t{1}\t{2}\t{3}\n", this[row, 0].ToString(format, formatProvider), this[row, 1].ToString(format, formatProvider),
          this[row, 2].ToString(format, formatProvider), this[row, 3].ToString(format, formatProvider));
      }

      return text;
    }
  }
}
