// Stand-in for Unity's Plane (UnityEngine math types).
using System;
using System.Globalization;

namespace UnityEngine
{
  // The plane holds the points p with Dot(normal, p) + distance == 0.
  public struct Plane : IFormattable
  {
    Vector3 mNormal;
    float mDistance;

    public Vector3 normal { get { return mNormal; } set { mNormal = value; } }
    public float distance { get { return mDistance; } set { mDistance = value; } }

    public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(mNormal, point) + mDistance; }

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

      return string.Format("(normal:{0}, distance:{1})", mNormal.ToString(format, formatProvider), mDistance.ToString(format, formatProvider));
    }
  }
}
