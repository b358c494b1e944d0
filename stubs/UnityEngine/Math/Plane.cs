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

    public Plane(Vector3 inNormal, Vector3 inPoint)
    {
      mNormal = Vector3.Normalize(inNormal);
      mDistance = -Vector3.Dot(mNormal, inPoint);
    }

    public Plane(Vector3 inNormal, float d)
    {
      mNormal = Vector3.Normalize(inNormal);
      mDistance = d;
    }

    public Plane(Vector3 a, Vector3 b, Vector3 c)
    {
      mNormal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
      mDistance = -Vector3.Dot(mNormal, a);
    }

    public Vector3 normal { get { return mNormal; } set { mNormal = value; } }
    public float distance { get { return mDistance; } set { mDistance = value; } }

    public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
    {
      mNormal = Vector3.Normalize(inNormal);
      mDistance = -Vector3.Dot(mNormal, inPoint);
    }

    public void Set3Points(Vector3 a, Vector3 b, Vector3 c)
    {
      mNormal = Vector3.Normalize(Vector3.Cross(b - a, c - a));
      mDistance = -Vector3.Dot(mNormal, a);
    }

    public void Flip()
    {
      mNormal = -mNormal;
      mDistance = -mDistance;
    }

    public Plane flipped { get { return new Plane(-mNormal, -mDistance); } }

    public void Translate(Vector3 translation) { mDistance += Vector3.Dot(mNormal, translation); }

    public static Plane Translate(Plane plane, Vector3 translation) { return new Plane(plane.mNormal, plane.mDistance + Vector3.Dot(plane.mNormal, translation)); }

    public Vector3 ClosestPointOnPlane(Vector3 point)
    {
      float pointToPlaneDistance = Vector3.Dot(mNormal, point) + mDistance;
      return point - (mNormal * pointToPlaneDistance);
    }

    public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(mNormal, point) + mDistance; }

    public bool GetSide(Vector3 point) { return Vector3.Dot(mNormal, point) + mDistance > 0.0F; }

    public bool SameSide(Vector3 inPt0, Vector3 inPt1)
    {
      float d0 = GetDistanceToPoint(inPt0);
      float d1 = GetDistanceToPoint(inPt1);
      return (d0 > 0.0F && d1 > 0.0F) || (d0 <= 0.0F && d1 <= 0.0F);
    }

    public bool Raycast(Ray ray, out float enter)
    {
      float vdot = Vector3.Dot(ray.direction, mNormal);
      float ndot = -Vector3.Dot(ray.origin, mNormal) - mDistance;

      if (Mathf.Approximately(vdot, 0.0F))
      {
        enter = 0.0F;
        return false;
      }

      enter = ndot / vdot;
      return enter > 0.0F;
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

      return string.Format("(normal:{0}, distance:{1})", mNormal.ToString(format, formatProvider), mDistance.ToString(format, formatProvider));
    }
  }
}
