// Stand-in for Unity's Ray (UnityEngine math types).
using System;

namespace UnityEngine
{
  public struct Ray : IFormattable
  {
    Vector3 mOrigin;
    Vector3 mDirection;

    public Ray(Vector3 origin, Vector3 direction)
    {
      mOrigin = origin;
      mDirection = direction.normalized;
    }

    public Vector3 origin { get { return mOrigin; } set { mOrigin = value; } }
    public Vector3 direction { get { return mDirection; } set { mDirection = value.normalized; } }

    public Vector3 GetPoint(float distance) { return mOrigin + mDirection * distance; }

    public override string ToString() { return ToString(null, null); }
    public string ToString(string format) { return ToString(format, null); }

    public string ToString(string format, IFormatProvider formatProvider)
    {
      return string.Format("Origin: {0}, Dir: {1}", mOrigin.ToString(format, formatProvider), mDirection.ToString(format, formatProvider));
    }
  }
}
